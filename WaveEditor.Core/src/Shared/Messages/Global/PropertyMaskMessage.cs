/*
 * Messenger message carrying an integer Mask, which the constructor stores unchanged; this class
 * gives its bits no meaning.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Shared.Messages.Global
{
    public class PropertyMaskMessage : IMessage
    {
        public int Mask;
        public PropertyMaskMessage(int mask)
        {
            this.Mask = mask;
        }
    }
}
