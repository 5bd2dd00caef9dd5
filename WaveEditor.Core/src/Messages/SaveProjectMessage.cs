/*
 * Messenger message with no payload; its arrival is the whole signal.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class SaveProjectMessage : IMessage
    {
        public SaveProjectMessage()
        {
        }
    }
}
