using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Mensaje de pegar una entidad del clipboard.
    /// </summary>
    public class PasteEntityToClipboardMessage: IMessage
    {
        /// <summary>
        /// The parent.
        /// </summary>
        public EntityVM Parent;

        /// <summary>
        /// Initializes a new instance of the <see cref="PasteEntityToClipboardMessage" /> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public PasteEntityToClipboardMessage(EntityVM parent)
        {
            // The parent may be null; how that case is handled is up to the receiver.
            this.Parent = parent;
        }
    }
}
