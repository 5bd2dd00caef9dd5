using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Mensaje de copiar una entidad en el clipboard
    /// </summary>
    public class CopyEntityToClipboardMessage: IMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CopyEntityToClipboardMessage" /> class.
        /// </summary>
        public CopyEntityToClipboardMessage()
        {
        }
    }
}
