/*
 * Messenger message with no data; sending it is the whole signal.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class NewProjectMessage : IMessage
    {
        public NewProjectMessage()
        {
        }
    }
}
