/*
 * Message with no fields; the type itself carries the meaning.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class PreferencesChangedMessage : IMessage
    {
    }
}
