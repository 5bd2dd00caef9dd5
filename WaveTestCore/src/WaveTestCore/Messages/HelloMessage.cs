/*
 * Greeting message with id 1, carrying a text and the sender's platform.
 */
using WaveTestCore.Messages.Interfaces;
using WaveTestCore.Model;

namespace WaveTestCore.Messages
{
    public class HelloMessage : IMessage
    {
        public int MessageId()
        {
            return 1;
        }

        public string HelloMsg { get; set; }

        public Platform Platform { get; set; }
    }
}
