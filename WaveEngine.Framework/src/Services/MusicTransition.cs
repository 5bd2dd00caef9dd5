/*
 * Base for timed changes to a music player's volume. The constructor records the player's current
 * volume as the level to fade toward, and sets both total and remaining time to the given length.
 * BaseUpdate takes the elapsed time off the remaining time before calling the subclass Update, so
 * subclasses work out progress from the already reduced value.
 */
using System;
using System.Diagnostics.Contracts;

namespace WaveEngine.Framework.Services
{
    internal abstract class MusicTransition
    {
        protected MusicPlayer musicPlayer;
        protected TimeSpan remainingTime;
        protected TimeSpan totalTime;
        protected float volume;

        protected MusicTransition(MusicPlayer musicPlayer, TimeSpan transitionLength)
        {
            if (musicPlayer == null)
            {
                throw new ArgumentNullException("musicPlayer");
            }

            // Rejecting zero or negative lengths also keeps the subclasses from dividing by a zero
            // total time.
            if (transitionLength.TotalMilliseconds <= 0.0)
            {
                throw new ArgumentException(
                    string.Format("transitionLength needs to have a positive duration (\"{0}\")", transitionLength.TotalMilliseconds));
            }

            this.volume = musicPlayer.Volume;

            this.remainingTime = this.totalTime = transitionLength;
            this.musicPlayer = musicPlayer;
        }

        internal void BaseUpdate(TimeSpan elapsedTime)
        {
            this.remainingTime -= elapsedTime;

            this.Update(elapsedTime);
        }

        protected internal virtual bool IsCompleted()
        {
            return remainingTime <= TimeSpan.Zero;
        }

        protected abstract void Update(TimeSpan elapsedTime);
    }
}
