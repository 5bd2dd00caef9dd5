using System;

namespace WaveEngine.Common
{
    /// <summary>
    /// A game that an application hosts: the application initializes it once, then calls its
    /// frame methods.
    /// </summary>
    public interface IGame
    {
        /// <summary>
        /// Gets a value indicating whether the game has exited.
        /// </summary>
        bool HasExited { get; }

        /// <summary>
        /// Initializes the game for the hosting application.
        /// </summary>
        /// <param name="application">The application.</param>
        void Initialize(IApplication application);

        /// <summary>
        /// Updates one frame.
        /// </summary>
        /// <param name="gameTime">The time elapsed since the previous frame.</param>
        void UpdateFrame(TimeSpan gameTime);

        /// <summary>
        /// Draws one frame.
        /// </summary>
        /// <param name="gameTime">The time elapsed since the previous frame.</param>
        void DrawFrame(TimeSpan gameTime);

        /// <summary>
        /// Called when the application is activated.
        /// </summary>
        void OnActivated();

        /// <summary>
        /// Called when the application is deactivated.
        /// </summary>
        void OnDeactivated();
    }
}
