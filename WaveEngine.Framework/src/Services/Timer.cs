namespace WaveEngine.Framework.Services
{
    using System;

    /// <summary>
    /// Timing class for using in some logic process.
    /// </summary>
    public class Timer
    {
        /// <summary>
        /// The IsPaused attribute.
        /// </summary>
        private bool isPaused;

        /// <summary>
        /// The lastPaused attribute.
        /// </summary>
        private bool lastPaused;

        /// <summary>
        /// The name of the timer.
        /// </summary>
        public string Name;

        /// <summary>
        /// The initial interval of the timer.
        /// </summary>
        public TimeSpan InitialInterval;

        /// <summary>
        /// The loop interval of the timer.
        /// </summary>
        public TimeSpan Interval;

        /// <summary>
        /// The looped attribute.
        /// </summary>
        public bool Looped;

        /// <summary>
        /// The action to execute.
        /// </summary>
        public Action Action;

        /// <summary>
        /// The remove mark.
        /// </summary>
        public bool MarkedToDelete;

        /// <summary>
        /// The scene of the timer.
        /// </summary>
        internal Scene Scene;

        #region Properties

        /// <summary>
        /// Gets a value indicating whether timer is paused.
        /// </summary>
        /// <value><c>true</c> if this instance is paused; otherwise, <c>false</c>.</value>
        public bool IsPaused
        {
            get
            {
                return this.isPaused;
            }
        }
        #endregion

        /// <summary>
        /// Pause this timer.
        /// </summary>
        public void Pause()
        {
            // Returns early when already paused, so lastPaused is only ever recorded while
            // unpaused. It therefore always holds false.
            if (this.isPaused)
            {
                return;
            }

            // Saves the state that Resume restores. Because of the early return above, that state
            // is always the unpaused one.
            this.lastPaused = this.isPaused;
            this.isPaused = true;
        }

        /// <summary>
        /// Resume this timer.
        /// </summary>
        public void Resume()
        {
            // Resuming a running timer does nothing, so calling it twice is harmless.
            if (!this.isPaused)
            {
                return;
            }

            // Restores the state saved by Pause. Given how Pause records it, this always clears
            // the paused flag.
            this.isPaused = this.lastPaused;
        }
    }
}
