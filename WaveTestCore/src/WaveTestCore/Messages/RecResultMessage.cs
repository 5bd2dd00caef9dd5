/*
 * Reply with id 4 to a recording job, carrying the captured screenshots, the recorded timeline as
 * a string and the success state.
 */
using System.Collections.Generic;
using WaveTestCore.Messages.Base;
using WaveTestCore.Messages.Interfaces;
using WaveTestCore.Model;

namespace WaveTestCore.Messages
{
    public class RecResultMessage : BaseMessage, IMessage
    {
        public int MessageId()
        {
            return 4;
        }

        public List<Model.ScreenShot> ScreenShots { get; set; }
        
        public string Timeline { get; set; }
        
        public ResultState ResultState { get; set; }
    }
}
