using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Mensaje de cambiar el modo de proyección de la cámara
    /// </summary>
    public class ProjectionChangedMessage : IMessage
    {
        /// <summary>
        /// Only two projections are offered; receivers switch on this value.
        /// </summary>
        public enum CameraProjection
        {
            Perpective,
            Orthogonal
        }

        /// <summary>
        /// The projection
        /// </summary>
        public CameraProjection Projection;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectionChangedMessage" /> class.
        /// </summary>
        /// <param name="projection">The projection.</param>
        public ProjectionChangedMessage(CameraProjection projection)
        {
            this.Projection = projection;
        }
    }
}
