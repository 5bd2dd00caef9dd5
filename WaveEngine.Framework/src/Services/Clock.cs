namespace WaveEngine.Framework.Services
{
    using System;
    using WaveEngine.Common;

    /// <summary>
    /// Clock service: the game times of the frames. The game updates it at the start of each
    /// update, and tells it of each drawn frame.
    /// </summary>
    public sealed class Clock : Service
    {
        /// <summary>
        /// Gets the time elapsed since the previous update.
        /// </summary>
        public TimeSpan ElapsedTime { get; private set; }

        /// <summary>
        /// Gets the total game time of the updates so far; it does not run while the game is
        /// deactivated.
        /// </summary>
        public TimeSpan TotalTime { get; private set; }

        /// <summary>
        /// Gets the number of frames drawn so far.
        /// </summary>
        public long FrameCount { get; private set; }

        /// <summary>
        /// Records the time of an update.
        /// </summary>
        /// <param name="gameTime">The time elapsed since the previous update.</param>
        internal void Update(TimeSpan gameTime)
        {
            this.ElapsedTime = gameTime;
            this.TotalTime += gameTime;
        }

        /// <summary>
        /// Records a drawn frame.
        /// </summary>
        internal void Draw()
        {
            this.FrameCount++;
        }
    }
}
