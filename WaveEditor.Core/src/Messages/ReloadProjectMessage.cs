using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Mensaje de recarga de un proyecto
    /// </summary>
    public class ReloadProjectMessage : IMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReloadProjectMessage" /> class.
        /// </summary>
        public ReloadProjectMessage()
        {
        }
    }
}
