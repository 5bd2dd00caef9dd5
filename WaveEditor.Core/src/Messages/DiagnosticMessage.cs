using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Mensaje de mostrar/ocultar diagnóstico de la escena
    /// </summary>
    public class DiagnosticMessage : IMessage
    {
        /// <summary>
        /// The is enable
        /// </summary>
        public bool IsEnable;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosticMessage" /> class.
        /// </summary>
        /// <param name="isEnable">if set to <c>true</c> [is enable].</param>
        public DiagnosticMessage(bool isEnable)
        {
            this.IsEnable = isEnable;
        }
    }
}
