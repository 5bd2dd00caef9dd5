using System;
using WaveEngine.Common.Graphics;

namespace WaveEngine.Common.Media
{
    /// <summary>
    /// Allows to capture video using the device's camera.
    /// </summary>
    public interface ICameraCapture : IDisposable
    {
        /// <summary>
        /// Gets the texture used to display the capture preview.
        /// </summary>
        VideoTexture PreviewTexture
        {
            // Read-only; the implementation owns this texture.
            get;
        }

        /// <summary>
        /// Gets the camera capture state.
        /// </summary>
        CameraCaptureState State
        {
            get;
        }

        /// <summary>
        /// Gets a value indicating whether the camera is connected or not.
        /// </summary>
        bool IsConnected
        {
            // Check this before Start when the camera may be missing.
            get;
        }

        /// <summary>
        /// Starts the capture using the given camera.
        /// </summary>
        /// <param name="cameraType">Camera to be used.</param>
        void Start(CameraCaptureType cameraType);

        /// <summary>
        /// Stops the capture.
        /// </summary>
        void Stop();

        /// <summary>
        /// Starts a video recording.
        /// </summary>
        /// <param name="videoFilePath">Output video file path.</param>
        void StartRecording(string videoFilePath);

        /// <summary>
        /// Stops the current video recording.
        /// </summary>
        /// <returns>Path of the video file recorded.</returns>
        string StopRecording();

        /// <summary>
        /// Updates the current captured data.
        /// </summary>
        /// <param name="gameTime">Associated game time.</param>
        void Update(TimeSpan gameTime);
    }
}
