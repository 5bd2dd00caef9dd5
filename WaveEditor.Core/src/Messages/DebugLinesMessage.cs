using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Mensaje de mostrar/ocultar lineas de depuración
    /// </summary>
    public class DebugLinesMessage : IMessage
    {
        /// <summary>
        /// The is enable
        /// </summary>
        public bool IsEnable;
        /// <summary>
        /// Initializes a new instance of the <see cref="DebugLinesMessage" /> class.
        /// </summary>
        /// <param name="isEnable">if set to <c>true</c> [is enable].</param>
        public DebugLinesMessage(bool isEnable)
        {
            this.IsEnable = isEnable;
        }
    }
}
