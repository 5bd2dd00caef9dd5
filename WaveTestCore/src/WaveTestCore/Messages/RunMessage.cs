/*
 * Command with id 5 that starts a replay of the timeline string it carries.
 */
using WaveTestCore.Messages.Base;
using WaveTestCore.Messages.Interfaces;

namespace WaveTestCore.Messages
{
    public class RunMessage : BaseMessage, IMessage
    {
        public string Timeline { get; set; }
        
        public int MessageId()
        {
            return 5;
        }
    }
}
