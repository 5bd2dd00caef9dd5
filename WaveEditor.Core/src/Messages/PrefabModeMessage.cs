/*
 * Message carrying one flag, Enable, set through its constructor.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class PrefabModeMessage : IMessage
    {
        public bool Enable;

        public PrefabModeMessage(bool enable)
        {
            this.Enable = enable;
        }
    }
}
