/*
 * Command with id 3 that tells the engine to start recording.
 */
using WaveTestCore.Messages.Base;
using WaveTestCore.Messages.Interfaces;

namespace WaveTestCore.Messages
{
    public class RecMessage : BaseMessage, IMessage
    {
        public int MessageId()
        {
            return 3;
        }
    }
}
