/*
 * Messenger message holding one IsPivot flag, set by its constructor and public for receivers to
 * read.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class CenterPivotMessage: IMessage
    {
        public bool IsPivot;
        public CenterPivotMessage(bool isPivot)
        {
            this.IsPivot = isPivot;
        }
    }
}
