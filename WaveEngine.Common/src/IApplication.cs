using System;

namespace WaveEngine.Common
{
    /// <summary>
    /// Application that hosts the engine: owns the window and the adapter and runs the frame
    /// loop.
    /// </summary>
    public interface IApplication : IDisposable
    {
        /// <summary>
        /// Gets the adapter.
        /// </summary>
        IAdapter Adapter { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the application runs full screen.
        /// </summary>
        bool FullScreen { get; set; }

        /// <summary>
        /// Gets the width of the window.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// Gets the height of the window.
        /// </summary>
        int Height { get; }

        /// <summary>
        /// Gets the frame rate.
        /// </summary>
        double FrameRate { get; }

        /// <summary>
        /// Gets a value indicating whether this application is the editor.
        /// </summary>
        bool IsEditor { get; }

        /// <summary>
        /// Gets the execution mode of the application.
        /// </summary>
        ExecutionMode ExecutionMode { get; }

        /// <summary>
        /// Runs the frame loop.
        /// </summary>
        void Run();

        /// <summary>
        /// Ends the application.
        /// </summary>
        void Exit();

        /// <summary>
        /// Called when the application is activated.
        /// </summary>
        void OnActivated();

        /// <summary>
        /// Called when the application is deactivated.
        /// </summary>
        void OnDeactivate();

        /// <summary>
        /// Initializes the application, once the adapter exists.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Updates one frame.
        /// </summary>
        /// <param name="elapsedTime">The time elapsed since the previous frame.</param>
        void Update(TimeSpan elapsedTime);

        /// <summary>
        /// Draws one frame.
        /// </summary>
        /// <param name="elapsedTime">The time elapsed since the previous frame.</param>
        void Draw(TimeSpan elapsedTime);

        /// <summary>
        /// Resizes the window.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        void ResizeScreen(int width, int height);
    }
}
