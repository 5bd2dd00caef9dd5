/*
 * Fades the music in: the given action runs at once in the constructor, and each update raises the
 * volume from zero toward the level captured before it ran.
 */
using System;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Services
{
    internal class MusicTransitionFadeIn : MusicTransition
    {
        internal MusicTransitionFadeIn(MusicPlayer musicPlayer, TimeSpan transitionLength, Action action)
            : base(musicPlayer, transitionLength)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            // Start immediately
            action.Invoke();
        }

        protected override void Update(TimeSpan elapsedTime)
        {
            // With 1000 ms total and 300 ms left, lambda is 0.7, so the volume is 70% of that
            // level.
            var lambda = 1f - (float)(this.remainingTime.TotalMilliseconds / this.totalTime.TotalMilliseconds);
            this.musicPlayer.Volume = MathHelper.Lerp(0, this.volume, MathHelper.Clamp(lambda, 0.0f, 1.0f));
        }
    }
}
