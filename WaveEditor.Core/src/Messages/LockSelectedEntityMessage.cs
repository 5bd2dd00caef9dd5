/*
 * Message carrying one boolean, IsLocked, set by the constructor.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class LockSelectedEntityMessage : IMessage
    {
        public bool IsLocked;

        public LockSelectedEntityMessage(bool isLocked)
        {
            this.IsLocked = isLocked;
        }
    }
}
