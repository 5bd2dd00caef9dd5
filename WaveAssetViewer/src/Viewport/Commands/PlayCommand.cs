/*
 * Message carrying a track name, a minimum–maximum range, a loop flag and a frame rate for
 * playback.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveAssetViewer.Viewport.Commands
{
    public class PlayCommand : IMessage
    {
        public string TrackName { get; set; }
        public float Minimum { get; set; }
        public float Maximum { get; set; }
        public bool Loop { get; set; }
        public int FramesPerSecond { get; set; }
    }
}
