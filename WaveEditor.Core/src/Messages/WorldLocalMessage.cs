/*
 * Messenger message carrying one IsLocal flag, set by the constructor and readable by receivers.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class WorldLocalMessage : IMessage
    {
        public bool IsLocal;

        public WorldLocalMessage(bool isLocal)
        {
            this.IsLocal = isLocal;
        }
    }
}
