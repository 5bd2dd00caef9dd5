/*
 * Reply with id 8 to a replay job, carrying the screenshots taken during playback and the outcome.
 */
using System.Collections.Generic;
using WaveTestCore.Messages.Base;
using WaveTestCore.Messages.Interfaces;
using WaveTestCore.Model;

namespace WaveTestCore.Messages
{
    public class RunResultMessage : BaseMessage, IMessage
    {
        public int MessageId()
        {
            return 8;
        }

        public List<Model.ScreenShot> Screenshots { get; set; }

        public ResultState ResultState { get; set; }
    }
}
