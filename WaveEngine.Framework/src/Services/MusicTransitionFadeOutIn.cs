/*
 * Fades the music out, runs an action at the midpoint, then fades back in to the volume captured
 * at construction. The length passed in is half the transition, and the constructor doubles it for
 * the total and remaining time while keeping the original length as the midpoint.
 */
using System;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Services
{
    internal class MusicTransitionFadeOutIn : MusicTransition
    {
        private readonly Action action;
        private TimeSpan halfTime;
        private bool hasReachedHalfLength;

        public MusicTransitionFadeOutIn(MusicPlayer musicPlayer, TimeSpan halfTransitionLength, Action action)
            : base(musicPlayer, halfTransitionLength)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            if (halfTransitionLength.TotalMilliseconds <= 0.0)
            {
                throw new ArgumentException(
                    string.Format("halfTransitionLength needs to have a positive duration (\"{0}\")", halfTransitionLength.Milliseconds));
            }

            this.action = action;
            // Replaces the base values: with a half length of 500 ms, the whole transition lasts
            // 1000 ms.
            this.remainingTime = this.totalTime = TimeSpan.FromTicks(halfTransitionLength.Ticks * 2);
            this.halfTime = halfTransitionLength;
            this.hasReachedHalfLength = false;
        }

        protected override void Update(TimeSpan elapsedTime)
        {
            float lambda;
            // At exactly the midpoint this branch runs with lambda 1, so the volume is already
            // zero before the action runs.
            if (this.remainingTime >= this.halfTime)
            {
                // Fade out between (\"total\", \"half\")
                lambda = 1f - (float)((this.remainingTime.TotalMilliseconds - this.halfTime.TotalMilliseconds) / (this.totalTime.TotalMilliseconds - this.halfTime.TotalMilliseconds));
                // With a 500 ms half and 700 ms left, lambda is 1 - 200/500 = 0.6, and the current
                // volume moves that fraction of the way to zero.
                this.musicPlayer.Volume = MathHelper.Lerp(this.musicPlayer.Volume, 0, MathHelper.Clamp(lambda, 0.0f, 1.0f));
            }
            else
            {
                // The flag makes the action run only on the first update that falls in the second
                // half.
                if (!this.hasReachedHalfLength)
                {
                    this.hasReachedHalfLength = true;
                    this.action.Invoke();
                }

                // Starts fade in between (\"half\", \"0\")
                lambda = 1f - (float)(this.remainingTime.TotalMilliseconds / this.halfTime.TotalMilliseconds);
                // With 250 ms of the 500 ms half left, lambda is 0.5 and the volume is half the
                // captured level.
                this.musicPlayer.Volume = MathHelper.Lerp(0, this.volume, MathHelper.Clamp(lambda, 0.0f, 1.0f));
            }
        }
    }
}
