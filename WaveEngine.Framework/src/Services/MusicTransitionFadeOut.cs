/*
 * Fades the music out over the transition length and runs the given action once the time is used
 * up, from within the completion check.
 */
using System;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Services
{
    internal class MusicTransitionFadeOut : MusicTransition
    {
        private readonly Action action;

        internal MusicTransitionFadeOut(MusicPlayer musicPlayer, TimeSpan transitionLength, Action action)
            : base(musicPlayer, transitionLength)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            this.action = action;
        }

        protected internal override bool IsCompleted()
        {
            // The action runs inside this check on every call that finds the remaining time at or
            // below zero.
            bool isCompleted = remainingTime <= TimeSpan.Zero;

            // Invoke action when the transition is completed
            if (isCompleted)
            {
                action.Invoke();
            }

            return isCompleted;
        }

        protected override void Update(TimeSpan elapsedTime)
        {
            var lambda = 1f - (float)(this.remainingTime.TotalMilliseconds / this.totalTime.TotalMilliseconds);
            // Each update moves the current volume toward zero by the fraction lambda, so the
            // steps compound: with 1000 ms total, 750 ms left and volume 0.8, lambda is 0.25 and
            // the volume becomes 0.6. At the end lambda is 1 and the volume is 0.
            this.musicPlayer.Volume = MathHelper.Lerp(this.musicPlayer.Volume, 0, MathHelper.Clamp(lambda, 0.0f, 1.0f));
        }
    }
}
