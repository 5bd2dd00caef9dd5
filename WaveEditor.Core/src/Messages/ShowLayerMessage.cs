/*
 * Messenger message pairing an integer layer id with a boolean IsEnable flag; both are public
 * fields set once by the constructor.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class ShowLayerMessage : IMessage
    {
        public int LayerId;
        public bool IsEnable;
        public ShowLayerMessage(int layerId, bool isEnable)
        {
            this.LayerId = layerId;
            this.IsEnable = isEnable;
        }
    }
}
