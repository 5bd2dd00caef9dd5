using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Mensaje de cambiar el modo de dibujado de la escena
    /// </summary>
    public class FillModeChangedMessage : IMessage
    {
        /// <summary>
        /// The mode
        /// </summary>
        public FillMode Mode;

        /// <summary>
        /// Only two draw modes exist; a new value needs handling wherever this message is received.
        /// </summary>
        public enum FillMode
        {
            Solid,
            Wireframe
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FillModeChangedMessage" /> class.
        /// </summary>
        /// <param name="newFillMode">New fill mode.</param>
        public FillModeChangedMessage(FillMode newFillMode)
        {
            this.Mode = newFillMode;
        }
    }
}
