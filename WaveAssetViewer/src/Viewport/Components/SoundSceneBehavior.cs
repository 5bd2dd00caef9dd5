/*
 * Polls the SoundInstance, which is assigned from outside, on each update. When the instance
 * reaches the Stopped state, it tells the owning SoundScene and drops the reference.
 */
using System;
using WaveAssetViewer.Viewport.Scenes;
using WaveEngine.Common.Media;
using WaveEngine.Framework;

namespace WaveAssetViewer.Viewport.Components
{
    /// <summary>
    /// Sound scene behavior.
    /// </summary>
    public class SoundSceneBehavior : SceneBehavior
    {
        private SoundScene soundScene;

        public SoundInstance SoundInstance;

        protected override void ResolveDependencies()
        {
            // Cast once when dependencies are resolved; OnStopped is called on it later.
            this.soundScene = this.Scene as SoundScene;
        }

        protected override void Update(TimeSpan gameTime)
        {
            // Check stop
            if (this.SoundInstance != null && this.SoundInstance.State == SoundState.Stopped)
            {
                this.soundScene.OnStopped();
                // Clearing the reference makes OnStopped fire only once for each stopped instance.
                this.SoundInstance = null;
            }
        }
    }
}
