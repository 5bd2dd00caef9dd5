namespace WaveEngine.Framework.Services
{
    using System;
    using WaveEngine.Common.Media;

    /// <summary>
    /// Camera capture service: updates the camera capture of the platform on each frame.
    /// </summary>
    public sealed class CameraCapture : UpdatableService
    {
        /// <summary>
        /// The camera capture of the platform.
        /// </summary>
        private ICameraCapture cameraCapture;

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraCapture"/> class.
        /// </summary>
        /// <param name="cameraCapture">The camera capture of the platform; null when the platform has none.</param>
        internal CameraCapture(ICameraCapture cameraCapture)
        {
            this.cameraCapture = cameraCapture;
        }

        /// <summary>
        /// Updates the camera capture of the platform.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public override void Update(TimeSpan gameTime)
        {
            this.cameraCapture?.Update(gameTime);
        }
    }
}
