using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Mensaje de mostrar/ocultar la opción de pausar la simulación cuando se produzca un error
    /// </summary>
    public class ErrorPauseMessage:IMessage
    {
        /// <summary>
        /// The error pause
        /// </summary>
        public bool ErrorPause;
        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorPauseMessage" /> class.
        /// </summary>
        /// <param name="errorPause">if set to <c>true</c> [error pause].</param>
        public ErrorPauseMessage(bool errorPause)
        {
            this.ErrorPause = errorPause;
        }
    }
}
