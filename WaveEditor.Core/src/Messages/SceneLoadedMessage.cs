using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Framework;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Mensaje de carga de escena
    /// </summary>
    public class SceneLoadedMessage: IMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SceneLoadedMessage" /> class.
        /// </summary>
        public SceneLoadedMessage()
        {
        }
    }
}
