using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Common.Math;
using WaveEngine.Framework;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Mensaje de hacer zoom sobre una entidad
    /// </summary>
    public class ZoomEntityMessage : IMessage
    {
        /// <summary>
        /// The entity position
        /// </summary>
        public Vector3 EntityPosition;
        /// <summary>
        /// Initializes a new instance of the <see cref="ZoomEntityMessage" /> class.
        /// </summary>
        /// <param name="position">The position.</param>
        public ZoomEntityMessage(Vector3 position)
        {
            this.EntityPosition = position;
        }
    }
}
