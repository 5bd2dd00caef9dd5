/*
 * Message with no fields, so its type is the whole signal.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class DuplicateSelectedEntityMessage : IMessage
    {
    }
}
