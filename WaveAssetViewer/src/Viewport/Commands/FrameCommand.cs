/*
 * Message carrying the frame number to show in the viewport.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveAssetViewer.Viewport.Commands
{
    public class FrameCommand: IMessage
    {
        public int Frame { get; set; } //new frame
    }
}
