/*
 * Message carrying two independent flags, IsBusy and IsBlocker, both set by its single
 * constructor.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class BusyMessage : IMessage
    {
        public bool IsBusy;
        public bool IsBlocker;

        public BusyMessage(bool isBusy, bool isBlocker)
        {
            this.IsBusy = isBusy;
            this.IsBlocker = isBlocker;
        }
    }
}
