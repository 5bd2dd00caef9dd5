using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Mensaje de mostrar/ocultar la grid en la escena
    /// </summary>
    public class ShowHideGridMessage : IMessage
    {
        /// <summary>
        /// The show grid
        /// </summary>
        public bool ShowGrid;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShowHideGridMessage" /> class.
        /// </summary>
        /// <param name="showGrid">if set to <c>true</c> [show grid].</param>
        public ShowHideGridMessage(bool showGrid)
        {
            this.ShowGrid = showGrid;
        }
    }
}
