namespace WaveEngine.Framework.Services
{
    using System;
    using System.Collections.Generic;
    using WaveEngine.Common;
    using WaveEngine.Common.Math;
    using WaveEngine.Common.Media;
    using WaveEngine.Framework.Sound;

    /// <summary>
    /// Represent the sound player system.
    /// </summary>        
    public sealed class SoundPlayer : UpdatableService, IDisposable
    {
        /// <summary>
        /// The banks
        /// </summary>
        private Dictionary<int, SoundBank> banks = new Dictionary<int, SoundBank>();

        /// <summary>
        /// The sounds playing
        /// </summary>
        private List<SoundInstance> soundsPlaying = new List<SoundInstance>();

        /// <summary>
        /// SoundBanks by scene
        /// </summary>
        private Dictionary<Scene, SoundBank> sceneSoundBanks = new Dictionary<Scene, SoundBank>();

        /// <summary>
        /// SoundListeners3D by scene
        /// </summary>
        private Dictionary<Scene, List<SoundListener3D>> sceneListeners3D = new Dictionary<Scene, List<SoundListener3D>>();

        /// <summary>
        /// Active SoundListeners3D by scene
        /// </summary>
        private Dictionary<Scene, SoundListener3D> activeSceneListeners3D = new Dictionary<Scene, SoundListener3D>();

        /// <summary>
        /// Paused state.
        /// </summary>
        /// <value>The is paused.</value>
        private bool isPaused;

        /// <summary>
        /// Disposed state.
        /// </summary>
        private bool disposed;
        
        /// <summary>
        /// Gets or sets if the sound player is paused
        /// </summary>
        public bool IsPaused
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("SoundPlayer");
                }

                return this.isPaused;
            }

            set
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("SoundPlayer");
                }

                this.isPaused = value;
            }
        }

        /// <summary>
        /// Gets the sound manager
        /// </summary>
        public SoundManager Sounds
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SoundPlayer" /> class.
        /// </summary>
        /// <param name="soundManager">The sound manager.</param>        
        internal SoundPlayer(ISoundManager soundManager)
        {
            if (soundManager == null)
            {
                throw new ArgumentNullException("soundManager");
            }

            this.Sounds = new SoundManager(soundManager);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="SoundPlayer" /> class.
        /// </summary>
        ~SoundPlayer()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Initializes the internal stuffs.
        /// This code is execute the first time for this service
        /// </summary>
        protected override void Initialize()
        {
            // The ScreenContextManager service must already exist when this service initializes,
            // or the subscription fails.
            WaveServices.ScreenContextManager.OnActivatingScene += this.OnActivatingScene;
            WaveServices.ScreenContextManager.OnDesactivatingScene += this.OnDesactivatingScene;
        }

        /// <summary>
        /// Terminates the internal stuffs.
        /// This code is executed immediately before the service is released.
        /// </summary>
        protected override void Terminate()
        {
            WaveServices.ScreenContextManager.OnActivatingScene -= this.OnActivatingScene;
            WaveServices.ScreenContextManager.OnDesactivatingScene -= this.OnDesactivatingScene;
        }

        /// <summary>
        /// Gets a SoundBank instance of the scene.
        /// Creates a new one if it does not exist.
        /// </summary>
        /// <param name="scene">The scene.</param>
        /// <returns>The scene sound bank instance.</returns>
        public SoundBank GetSceneSoundBank(Scene scene)
        {
            SoundBank soundBank;

            // The bank is created lazily, once per scene, and registered in the same step; a
            // second call for that scene returns the cached bank.
            if (!this.sceneSoundBanks.TryGetValue(scene, out soundBank))
            {
                soundBank = new SoundBank(scene, scene.Assets);
                this.sceneSoundBanks.Add(scene, soundBank);

                this.RegisterSoundBank(soundBank);
            }

            return soundBank;
        }

        /// <summary>
        /// Registers the specified sound.
        /// </summary>
        /// <param name="soundBank">The sound.</param>
        public void RegisterSoundBank(SoundBank soundBank)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("SoundPlayer");
            }

            if (soundBank == null)
            {
                throw new ArgumentNullException("soundBank");
            }

            // Bank ids must be unique; registering a second bank with the same id throws.
            if (banks.ContainsKey(soundBank.BankId))
            {
                throw new InvalidOperationException("This category already exists.");
            }

            banks.Add(soundBank.BankId, soundBank);

            // The bank removes itself from the id map when it raises OnDestroy.
            soundBank.OnDestroy += this.UnregisterSoundBank;
        }

        /// <summary>
        /// Plays the specified sound.
        /// </summary>
        /// <param name="sound">The sound.</param>
        /// <returns>Sound's instance</returns>
        public SoundInstance Play(SoundInfo sound)
        {
            return this.Play(sound, 1f, false);
        }

        /// <summary>
        /// Plays the specified sound.
        /// </summary>
        /// <param name="sound">The sound.</param>
        /// <param name="volume">The volume.</param>
        /// <returns>Sound's instance</returns>
        public SoundInstance Play(SoundInfo sound, float volume)
        {
            return this.Play(sound, volume, false);
        }

        /// <summary>
        /// Plays the specified sound.
        /// </summary>
        /// <param name="sound">The sound.</param>
        /// <param name="volume">The volume.</param>
        /// <param name="loop">if set to <c>true</c> [loop].</param>
        /// <returns>Sound's instance</returns>
        public SoundInstance Play(SoundInfo sound, float volume, bool loop)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("SoundPlayer");
            }

            if (sound == null)
            {
                throw new ArgumentNullException("sound");
            }

            SoundBank soundBank;
            // A sound whose bank is not registered is not played, and null is returned; null is
            // also returned when the bank cannot create an instance.
            if (this.banks.TryGetValue(sound.BankId, out soundBank))
            {
                SoundInstance instance = soundBank.CreateSoundInstance(sound);

                if (instance != null)
                {
                    instance.Volume = volume;
                    instance.Loop = loop;

                    // Volume and loop are set before Play, so the first audible samples already
                    // use them.
                    instance.Play();

                    this.soundsPlaying.Add(instance);
                }

                return instance;
            }

            return null;
        }

        /// <summary>
        /// Update the sound player
        /// </summary>
        /// <param name="gameTime">Time elapsed since last call.</param>
        public override void Update(TimeSpan gameTime)
        {
            // While the player is paused, stopped instances are not collected and bank counts are
            // not lowered.
            if (this.IsPaused)
            {
                return;
            }

            // The list is walked backward so RemoveAt does not skip the next element.
            for (int i = this.soundsPlaying.Count - 1; i >= 0; i--)
            {
                SoundInstance instance = this.soundsPlaying[i];
                if (instance.State == SoundState.Stopped)
                {
                    // An invalid instance is removed from the list without being disposed.
                    if (instance.IsValidInstance)
                    {
                        instance.Dispose();
                    }

                    this.soundsPlaying.RemoveAt(i);

                    SoundBank soundBank;
                    if (this.banks.TryGetValue(instance.BankId, out soundBank))
                    {
                        // This keeps the bank's count of live sounds in step; a sound whose bank
                        // was already removed leaves no count to lower.
                        soundBank.SoundCount--;
                    }
                }
            }
        }

        /// <summary>
        /// Pause all sounds
        /// </summary>
        public void PauseAllSounds()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("SoundPlayer");
            }

            this.isPaused = true;

            for (int i = 0; i < this.soundsPlaying.Count; i++)
            {
                SoundInstance instance = this.soundsPlaying[i];
                instance.Pause();
            }
        }

        /// <summary>
        /// Resume all sounds paused
        /// </summary>
        public void ResumeAllSounds()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("SoundPlayer");
            }

            this.isPaused = false;

            for (int i = 0; i < this.soundsPlaying.Count; i++)
            {
                SoundInstance instance = this.soundsPlaying[i];
                // Every tracked sound is restarted, including sounds that were paused one scene at
                // a time.
                instance.Play();
            }
        }

        /// <summary>
        /// Stop all sounds
        /// </summary>
        public void StopAllSounds()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("SoundPlayer");
            }

            for (int i = this.soundsPlaying.Count - 1; i >= 0; i--)
            {
                SoundInstance instance = this.soundsPlaying[i];
                // Invalid instances are left in the list here and are cleaned up by Update once
                // their state is Stopped.
                if (instance.IsValidInstance)
                {
                    instance.Stop();

                    this.soundsPlaying.RemoveAt(i);

                    SoundBank soundBank;
                    if (this.banks.TryGetValue(instance.BankId, out soundBank))
                    {
                        soundBank.SoundCount--;
                    }
                }
            }
        }

        /// <summary>
        /// Pauses the scene sounds.
        /// </summary>
        /// <param name="scene">The scene.</param>
        public void PauseSceneSounds(Scene scene)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("SoundPlayer");
            }

            if (scene == null)
            {
                throw new ArgumentNullException("scene");
            }

            for (int i = 0; i < this.soundsPlaying.Count; i++)
            {
                SoundInstance instance = this.soundsPlaying[i];
                SoundBank soundBank;
                if (this.banks.TryGetValue(instance.BankId, out soundBank))
                {
                    // Scenes are compared by reference; sounds whose bank is not registered are
                    // skipped.
                    if (soundBank.Scene == scene)
                    {
                        instance.Pause();
                    }
                }
            }
        }

        /// <summary>
        /// Resumes the scene sounds.
        /// </summary>
        /// <param name="scene">The scene.</param>
        public void ResumeSceneSounds(Scene scene)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("SoundPlayer");
            }

            if (scene == null)
            {
                throw new ArgumentNullException("scene");
            }

            for (int i = 0; i < this.soundsPlaying.Count; i++)
            {
                SoundInstance instance = this.soundsPlaying[i];
                SoundBank soundBank;
                if (this.banks.TryGetValue(instance.BankId, out soundBank))
                {
                    if (soundBank.Scene == scene)
                    {
                        instance.Play();
                    }
                }
            }
        }

        /// <summary>
        /// Stops the scene sounds.
        /// </summary>
        /// <param name="scene">The scene.</param>
        public void StopSceneSounds(Scene scene)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("SoundPlayer");
            }

            if (scene == null)
            {
                throw new ArgumentNullException("scene");
            }

            for (int i = this.soundsPlaying.Count - 1; i >= 0; i--)
            {
                SoundInstance instance = this.soundsPlaying[i];
                SoundBank soundBank;
                if (this.banks.TryGetValue(instance.BankId, out soundBank))
                {
                    if (soundBank.Scene == scene)
                    {
                        // The instance is removed before Stop is called, so Update will not lower
                        // the bank count a second time for it.
                        this.soundsPlaying.RemoveAt(i);
                        instance.Stop();
                        soundBank.SoundCount--;
                    }
                }
            }
        }

        /// <summary>
        /// Registers a SoundListener3D.
        /// </summary>
        /// <param name="listener">The listener.</param>
        internal void RegisterListener3D(SoundListener3D listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }

            List<SoundListener3D> soundListeners;

            // The listener's owner must already belong to a scene; the scene is the key for both
            // listener maps.
            Scene scene = listener.Owner.Scene;

            if (!this.sceneListeners3D.TryGetValue(scene, out soundListeners))
            {
                soundListeners = new List<SoundListener3D>();
                sceneListeners3D.Add(scene, soundListeners);
            }

            soundListeners.Add(listener);
            // The active listener is recomputed after every add, so the earliest registered active
            // listener wins.
            this.RefreshActiveSceneListeners3D(scene);
        }

        /// <summary>
        /// Unregisters a SoundListener3D.
        /// </summary>
        /// <param name="listener">The listener.</param>
        internal void UnregisterListener3D(SoundListener3D listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }

            List<SoundListener3D> soundListeners;

            Scene scene = listener.Owner.Scene;
            if (!this.sceneListeners3D.TryGetValue(scene, out soundListeners))
            {
                // Unregistering a listener from a scene with no listener list does nothing.
                return;
            }

            soundListeners.Remove(listener);

            this.RefreshActiveSceneListeners3D(scene);

            // The scene's entry is removed when its last listener leaves; the refresh before this
            // has already cleared the active entry.
            if (soundListeners.Count == 0)
            {
                sceneListeners3D.Remove(scene);
            }
        }

        /// <summary>
        /// Gets the active SoundListener3D of a scene.
        /// </summary>
        /// <param name="scene">The scene.</param>
        /// <returns>The SoundListener component.</returns>
        public SoundListener3D GetSceneSoundListener3D(Scene scene)
        {
            SoundListener3D soundListener;
            this.activeSceneListeners3D.TryGetValue(scene, out soundListener);
            // Returns null when the scene has no active listener.
            return soundListener;
        }

        /// <summary>
        /// Refreshes active SoundListeners of a scene.
        /// </summary>
        /// <param name="scene">The scene.</param>
        internal void RefreshActiveSceneListeners3D(Scene scene)
        {
            List<SoundListener3D> soundListeners;

            if (this.sceneListeners3D.TryGetValue(scene, out soundListeners))
            {
                SoundListener3D lastActiveListener;
                // The old active entry is cleared first, so when no listener is active the scene
                // ends up with no entry at all.
                if (this.activeSceneListeners3D.TryGetValue(scene, out lastActiveListener))
                {
                    this.activeSceneListeners3D.Remove(scene);
                }

                for (int i = 0; i < soundListeners.Count; i++)
                {
                    SoundListener3D soundListener = soundListeners[i];
                    if (soundListener.IsActive)
                    {
                        this.activeSceneListeners3D[scene] = soundListener;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Frees the memory used by this instance
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called when [activating scene].
        /// </summary>
        /// <param name="scene">The scene.</param>
        private void OnActivatingScene(Scene scene)
        {
            // Scene pause and resume are hooked when the scene starts, so its sounds follow the
            // scene's pause state.
            scene.Paused += this.OnPausedScene;
            scene.Resumed += this.OnResumedScene;
        }

        /// <summary>
        /// Called when [desactivating scene].
        /// </summary>
        /// <param name="scene">The scene.</param>
        private void OnDesactivatingScene(Scene scene)
        {
            scene.Paused -= this.OnPausedScene;
            scene.Resumed -= this.OnResumedScene;
            // Deactivating a scene unhooks its events and stops its sounds, so no sound outlives
            // its scene.
            this.StopSceneSounds(scene);
        }

        /// <summary>
        /// Called when [paused scene].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnPausedScene(object sender, EventArgs e)
        {
            // The sender is cast with as, so a sender that is not a Scene becomes null and
            // PauseSceneSounds throws ArgumentNullException.
            Scene scene = sender as Scene;
            this.PauseSceneSounds(scene);
        }

        /// <summary>
        /// Called when [resumed scene].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnResumedScene(object sender, EventArgs e)
        {
            Scene scene = sender as Scene;
            this.ResumeSceneSounds(scene);
        }

        /// <summary>
        /// Releases unmanaged and optionally managed resources
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Only the lookup lists are cleared; tracked sound instances are neither
                    // stopped nor disposed here.
                    banks.Clear();
                    soundsPlaying.Clear();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Event handler for when a sound bank is unregistered
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void UnregisterSoundBank(object sender, EventArgs e)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("SoundPlayer");
            }

            SoundBank soundBank = (SoundBank)sender;
            soundBank.OnDestroy -= this.UnregisterSoundBank;

            // The bank is removed by id. Sounds that are still tracked and use that id are skipped
            // by the per-scene methods afterward.
            this.banks.Remove(soundBank.BankId);
        }

        /// <summary>
        /// Sound manager
        /// </summary>
        public class SoundManager
        {
            /// <summary>
            /// Sound manager
            /// </summary>
            private ISoundManager manager;

            /// <summary>
            /// Initializes a new instance of the <see cref="SoundManager" /> class
            /// </summary>
            /// <param name="manager">Sound manager</param>
            internal SoundManager(ISoundManager manager)
            {
                this.manager = manager;
            }

            /// <summary>
            /// Creates the instance.
            /// </summary>
            /// <param name="sound">The sound.</param>
            /// <returns>The creates instance.</returns>
            public SoundInstance CreateInstance(SoundBase sound)
            {
                return this.manager.CreateInstance(sound);
            }

            /// <summary>
            /// Destroys the sound.
            /// </summary>
            /// <param name="sound">The sound.</param>
            public void DestroySound(SoundBase sound)
            {
                this.manager.DestroySound(sound);
            }

            /// <summary>
            /// Uploads the sound.
            /// </summary>
            /// <param name="sound">The sound.</param>
            public void UploadSound(SoundBase sound)
            {
                this.manager.UploadSound(sound);
            }
        }
    }
}
