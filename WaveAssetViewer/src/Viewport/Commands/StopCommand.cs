/*
 * Message with no data; its type alone signals a stop.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveAssetViewer.Viewport.Commands
{
    public class StopCommand : IMessage
    {
    }
}
