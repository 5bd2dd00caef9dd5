/*
 * Message without fields; its type alone is the signal.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class PasteAssetsToClipboardMessage : IMessage
    {
    }
}
