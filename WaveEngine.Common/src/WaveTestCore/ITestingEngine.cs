using System;
using System.Threading.Tasks;

namespace WaveTestCore
{
    /// <summary>
    /// Hooks the engine calls to record or replay visual tests. InRec and InRun report recording
    /// and playback. VisualTestUpdate and VisualTestDraw take the elapsed time of the update and
    /// draw steps. SendResponse reports the test outcome as an exception and returns the sending
    /// task.
    /// </summary>
    public interface ITestingEngine
    {
        /// <summary>
        /// Return if It is recording.
        /// </summary>
        bool InRec { get; }
        /// <summary>
        /// Return if It is playing.
        /// </summary>
        bool InRun { get; }
        /// <summary>
        /// Return if engine is in test mode.
        /// </summary>
        bool IsInTestMode { get; }
        /// <summary>
        /// Initializes the testing engine.
        /// </summary>
        void Initialize();
        /// <summary>
        /// Updates the visual test.
        /// </summary>
        /// <param name="elapsedTime">The elapsed time.</param>
        void VisualTestUpdate(TimeSpan elapsedTime);
        /// <summary>
        /// Draws the visual test.
        /// </summary>
        /// <param name="elapsedTime">The elapsed time.</param>
        void VisualTestDraw(TimeSpan elapsedTime);
        /// <summary>
        /// Sends the test response.
        /// </summary>
        /// <param name="exceptionResult">The exception result.</param>
        /// <returns>The sending task.</returns>
        Task SendResponse(Exception exceptionResult);
    }
}
