/*
 * Message carrying an arbitrary instance, typed as object and set by the constructor.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class RefreshPropertyInstanceMessage : IMessage
    {
        public object Instance;

        public RefreshPropertyInstanceMessage(object instance)
        {
            this.Instance = instance;
        }
    }
}
