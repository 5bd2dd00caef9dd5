/*
 * Message with no fields; its type alone carries the meaning.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class CopyFolderToClipboardMessage : IMessage
    {
    }
}
