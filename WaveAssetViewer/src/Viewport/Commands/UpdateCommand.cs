/*
 * Message carrying the same track, range, loop and frame-rate settings as PlayCommand, used for an
 * update.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveAssetViewer.Viewport.Commands
{
    public class UpdateCommand : IMessage
    {
        public string TrackName { get; set; }
        public float Minimum { get; set; }
        public float Maximum { get; set; }
        public bool Loop { get; set; }
        public int FramesPerSecond { get; set; }
    }
}
