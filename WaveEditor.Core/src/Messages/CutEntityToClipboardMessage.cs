using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Mensaje de cortar una entidad del clipboard
    /// </summary>
    public class CutEntityToClipboardMessage: IMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CutEntityToClipboardMessage" /> class.
        /// </summary>
        public CutEntityToClipboardMessage()
        {
        }
    }
}
