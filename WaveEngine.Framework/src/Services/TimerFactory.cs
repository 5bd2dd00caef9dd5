namespace WaveEngine.Framework.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using WaveEngine.Common;
    using WaveEngine.Common.Input;

    /// <summary>
    /// TimerFactory is a service that manages timers.
    /// </summary>
    public sealed class TimerFactory : UpdatableService, IDisposable
    {
        /// <summary>
        /// The instance count.
        /// </summary>
        private static int instances = 0;

        /// <summary>
        /// The active timers.
        /// </summary>
        private Dictionary<string, Timer> activeTimers;

        /// <summary>
        /// The scoped scene timers.
        /// </summary>
        private Dictionary<Scene, List<Timer>> scopedSceneTimer;

        /// <summary>
        /// The disposed attribute.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// The deleted timers.
        /// </summary>
        private List<Timer> deletedTimers;

        /// <summary>
        /// The timers to add.
        /// </summary>
        private List<Timer> addTimers;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimerFactory" /> class.
        /// </summary>
        internal TimerFactory()
        {
            // activeTimers is what Update ticks, keyed by timer name. New timers wait in addTimers
            // and removed ones wait in deletedTimers until the end of the next Update, so the
            // dictionary is never changed while it is being enumerated.
            this.activeTimers = new Dictionary<string, Timer>();
            // Maps each scene to its timers so the scene's pause, resume and deactivation can
            // reach them. Timers without a scene never appear here.
            this.scopedSceneTimer = new Dictionary<Scene, List<Timer>>();
            this.deletedTimers = new List<Timer>();
            this.addTimers = new List<Timer>();
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="TimerFactory" /> class.
        /// </summary>
        ~TimerFactory()
        {
            this.Dispose(false);
        }

        #region Service Methods

        /// <summary>
        /// Initializes the service.
        /// </summary>
        protected override void Initialize()
        {
            // Scene activation and deactivation drive the pause, resume and removal of scene-bound
            // timers. Without these handlers, such timers would keep running after their scene is
            // gone.
            WaveServices.ScreenContextManager.OnActivatingScene += this.OnActivatingScene;
            WaveServices.ScreenContextManager.OnDesactivatingScene += this.OnDesactivatingScene;
        }

        /// <summary>
        /// Terminates the service.
        /// </summary>
        protected override void Terminate()
        {
            WaveServices.ScreenContextManager.OnActivatingScene -= this.OnActivatingScene;
            WaveServices.ScreenContextManager.OnDesactivatingScene -= this.OnDesactivatingScene;
        }
        #endregion

        #region Timer management
        /// <summary>
        /// Creates a new timer.
        /// </summary>
        /// <param name="interval">Timer Interval.</param>
        /// <param name="action">Timer Action.</param>
        /// <returns>The timer.</returns>
        [Obsolete("It will be deprecated, use the version version with looped default set to true")]
        public Timer CreateTimer(TimeSpan interval, Action action)
        {
            // The counter is static and shared by all factories. Generated names are "timer_0",
            // "timer_1" and so on, and stay unique per process.
            return this.CreateTimer("timer_" + instances++, interval, action, true);
        }

        /// <summary>
        /// Creates a new timer for a scene.
        /// </summary>
        /// <param name="interval">Timer Interval.</param>
        /// <param name="action">Timer Action.</param>
        /// <param name="looped">Timer looped.</param>
        /// <param name="scene">Scene Associated to this timer.</param>
        /// <returns>The timer.</returns>
        public Timer CreateTimer(TimeSpan interval, Action action, bool looped, Scene scene = null)
        {
            // Generated names never repeat, so this overload always queues a new timer. It never
            // reuses an existing one.
            return this.CreateTimer("timer_" + instances++, interval, action, looped, scene);
        }

        /// <summary>
        /// Creates a new timer.
        /// </summary>
        /// <param name="name">Timer name</param>
        /// <param name="interval">Timer Interval.</param>
        /// <param name="action">Timer Action.</param>
        /// <returns>The timer.</returns>
        [Obsolete("It will be deprecated, use the version version with looped default set to true")]
        public Timer CreateTimer(string name, TimeSpan interval, Action action)
        {
            return this.CreateTimer(name, interval, action, true);
        }

        /// <summary>
        /// Creates a new timer for a scene.
        /// </summary>
        /// <param name="name">Timer name</param>
        /// <param name="interval">Timer Interval.</param>
        /// <param name="action">Timer Action.</param>
        /// <param name="looped">Timer looped.</param>
        /// <param name="scene">Scene Associated to this timer.</param>
        /// <returns>The timer.</returns>
        public Timer CreateTimer(string name, TimeSpan interval, Action action, bool looped, Scene scene = null)
        {
            // Every public management method checks disposal first and throws
            // ObjectDisposedException.
            if (this.disposed)
            {
                throw new ObjectDisposedException("TimerFactory");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            Timer timer;
            bool changeScene = false;
            // An active or queued timer with the same name that is not pending deletion is reused
            // in place. Its countdown restarts from the new interval. A timer already marked for
            // deletion is not revived; a fresh one is queued instead. Update removes the old entry
            // by name before adding the queue, so that swap does not throw within one frame.
            if ((this.activeTimers.TryGetValue(name, out timer) && !timer.MarkedToDelete)
                || (timer = this.addTimers.Find(t => t.Name == name)) != null)
            {
                // Moving a reused timer to a different scene, or from or to no scene, removes it
                // from the old scene list first. It is re-added to the new list below.
                if (timer.Scene != scene)
                {
                    this.RemoveTimerFromScene(timer);
                    changeScene = true;
                }

                timer.Name = name;
                timer.InitialInterval = interval;
                timer.Interval = interval;
                timer.Looped = looped;
                timer.Action = action;
                timer.Scene = scene;
            }
            else
            {
                timer = new Timer
                {
                    Name = name,
                    InitialInterval = interval,
                    Interval = interval,
                    Looped = looped,
                    Action = action,
                    Scene = scene
                };

                // New timers are not ticked until the end of the next Update moves them into
                // activeTimers. The first countdown step therefore happens one Update later.
                this.addTimers.Add(timer);
                changeScene = true;
            }

            if (changeScene)
            {
                // Only a timer with a scene is listed. AddTimerToSceneList ignores timers whose
                // Scene is null.
                this.AddTimerToSceneList(timer);
            }

            return timer;
        }

        /// <summary>
        /// Removes the timer.
        /// </summary>
        /// <param name="timer">The timer.</param>
        /// <returns>True if the timer has been removed.</returns>
        public bool RemoveTimer(Timer timer)
        {
            if (timer == null)
            {
                // The string passed becomes the exception's parameter name.
                throw new ArgumentNullException("Timer cannot be null.");
            }

            // Removal goes by name. Any timer currently registered under that name is removed,
            // even if it is a different instance from the one passed.
            return this.RemoveTimer(timer.Name);
        }

        /// <summary>
        /// Removes the timer.
        /// </summary>
        /// <param name="name">The timer name.</param>
        /// <returns>True if the timer has been removed.</returns>
        public bool RemoveTimer(string name)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("TimerFactory");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            bool removedTimer = false;
            Timer timer;

            if (this.activeTimers.TryGetValue(name, out timer))
            {
                // The timer is only marked and queued here. It leaves activeTimers at the end of
                // the next Update, and the mark stops it from firing in the meantime.
                lock (this.deletedTimers)
                {
                    timer.MarkedToDelete = true;
                    this.deletedTimers.Add(timer);
                    removedTimer = true;
                }
            }
            else
            {
                // A timer that has not yet become active is dropped from the queue directly, so it
                // never runs.
                timer = this.addTimers.Find(t => t.Name == name);
                if (timer != null)
                {
                    lock (this.addTimers)
                    {
                        this.addTimers.Remove(timer);
                        removedTimer = true;
                    }
                }
            }

            // The timer may be null when the name was not found. RemoveTimerFromScene accepts
            // null, in which case the method returns false.
            this.RemoveTimerFromScene(timer);

            return removedTimer;
        }

        /// <summary>
        /// Removes all timers.
        /// </summary>
        public void RemoveAllTimers()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("TimerFactory");
            }

            // Marks every active timer for removal. Timers still waiting in addTimers are not
            // touched and become active at the next Update.
            lock (this.deletedTimers)
            {
                foreach (var timer in this.activeTimers.Values)
                {
                    timer.MarkedToDelete = true;
                    this.deletedTimers.Add(timer);
                }
            }

            // Scene lists are dropped at once, so later scene pause or resume events affect none
            // of the old timers.
            this.scopedSceneTimer.Clear();
        }

        /// <summary>
        /// Pauses the scene timers.
        /// </summary>
        /// <param name="scene">The scene.</param>
        public void PauseSceneTimers(Scene scene)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("TimerFactory");
            }

            if (scene == null)
            {
                throw new ArgumentNullException("scene");
            }

            List<Timer> timers;
            if (this.scopedSceneTimer.TryGetValue(scene, out timers))
            {
                foreach (Timer item in timers)
                {
                    // The Scene check skips timers whose scene has been changed since they were
                    // listed.
                    if (item.Scene == scene)
                    {
                        item.Pause();
                    }
                }
            }
        }

        /// <summary>
        /// Resumes the scene timers.
        /// </summary>
        /// <param name="scene">The scene.</param>
        public void ResumeSceneTimers(Scene scene)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("TimerFactory");
            }

            if (scene == null)
            {
                throw new ArgumentNullException("scene");
            }

            List<Timer> timers;
            if (this.scopedSceneTimer.TryGetValue(scene, out timers))
            {
                foreach (Timer timer in timers)
                {
                    if (timer.Scene == scene)
                    {
                        timer.Resume();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the scene timers.
        /// </summary>
        /// <param name="scene">The scene.</param>
        public void RemoveSceneTimers(Scene scene)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("TimerFactory");
            }

            if (scene == null)
            {
                throw new ArgumentNullException("scene");
            }

            // Only the timers listed for this scene are marked, or dropped from the queue if not
            // yet active. The scene entry is then removed,
            // so repeated calls or a later deactivation find nothing.
            lock (this.deletedTimers)
            {
                List<Timer> timers;
                if (this.scopedSceneTimer.TryGetValue(scene, out timers))
                {
                    foreach (Timer item in timers)
                    {
                        if (item.Scene == scene && !this.addTimers.Remove(item))
                        {
                            item.MarkedToDelete = true;
                            this.deletedTimers.Add(item);
                        }
                    }

                    timers.Clear();
                    this.scopedSceneTimer.Remove(scene);
                }
            }
        }

        /// <summary>
        /// Updates a timer
        /// </summary>
        /// <param name="name">The timer name.</param>
        /// <param name="interval">The new interval.</param>
        public void UpdateTimer(string name, TimeSpan interval)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("TimerFactory");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            Timer timer;
            // Only active timers are updated. A name that is still waiting in addTimers, or that
            // is unknown, is silently ignored.
            if (this.activeTimers.TryGetValue(name, out timer))
            {
                // Only the reload value changes. The countdown in progress keeps its current
                // Interval, so the new value takes effect after the next firing of a looped timer.
                // A one-shot timer never uses it.
                timer.InitialInterval = interval;
            }
        }

        /// <summary>
        /// Updates a timer
        /// </summary>
        /// <param name="name">The timer name.</param>
        /// <param name="interval">The new interval.</param>
        /// <param name="action">The new action.</param>
        public void UpdateTimer(string name, TimeSpan interval, Action action)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("TimerFactory");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            Timer timer;
            if (this.activeTimers.TryGetValue(name, out timer))
            {
                // As in the other overload, the running countdown is unchanged. The new action is
                // used at the next firing.
                timer.InitialInterval = interval;
                timer.Action = action;
            }
        }
        #endregion

        /// <summary>
        /// Updates this instance.
        /// </summary>
        /// <param name="gameTime">The game time</param>
        public override void Update(TimeSpan gameTime)
        {
            foreach (var timer in this.activeTimers.Values)
            {
                lock (timer)
                {
                    // A paused timer keeps its remaining Interval, so it continues from where it
                    // stopped when resumed.
                    if (timer.IsPaused)
                    {
                        continue;
                    }

                    // Worked example: with a 1 s interval and 0.4 s frames, the values are 0.6,
                    // 0.2 and then -0.2, and the timer fires on the third frame. Because the test
                    // is strictly below zero, a value of exactly zero waits one more frame.
                    timer.Interval -= gameTime;
                    if (timer.Interval < TimeSpan.Zero && !timer.MarkedToDelete)
                    {
                        if (timer.Looped)
                        {
                            // The reload discards the overshoot. In the example above, the next
                            // countdown starts from 1 s, not 0.8 s, so looped timers fire slightly
                            // later than a fixed period.
                            timer.Interval = timer.InitialInterval;
                        }
                        else
                        {
                            // The timer is queued rather than removed now, because activeTimers is
                            // being enumerated.
                            timer.MarkedToDelete = true;
                            this.deletedTimers.Add(timer);
                        }

                        // The action runs after the bookkeeping, so it sees the timer already
                        // reloaded or marked. Calls from the action to CreateTimer or RemoveTimer
                        // only touch the queues or the timer itself, not the dictionary being
                        // enumerated.
                        timer.Action();
                    }
                }
            }

            // Removal happens after the tick loop, because changing a Dictionary while enumerating
            // it throws InvalidOperationException.
            if (this.deletedTimers.Count > 0)
            {
                foreach (Timer timer in this.deletedTimers)
                {
                    this.activeTimers.Remove(timer.Name);
                }

                this.deletedTimers.Clear();
            }

            if (this.addTimers.Count > 0)
            {
                lock (this.addTimers)
                {
                    for (int i = 0; i < this.addTimers.Count; i++)
                    {
                        var timer = this.addTimers[i];
                        // A name that is already active when its queued timer is added throws
                        // ArgumentException out of Update. The queue is then left uncleared.
                        if (this.activeTimers.ContainsKey(timer.Name))
                        {
                            throw new ArgumentException(string.Format("A timer called \"{0}\" is already defined.", timer.Name));
                        }

                        this.activeTimers.Add(timer.Name, timer);
                    }

                    this.addTimers.Clear();
                }
            }
        }

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Adds the timer to scene list.
        /// </summary>
        /// <param name="timer">The timer to add.</param>
        private void AddTimerToSceneList(Timer timer)
        {
            // Timers without a scene are global. They are never paused or removed by scene events.
            if (timer.Scene != null)
            {
                List<Timer> timers;
                if (!this.scopedSceneTimer.TryGetValue(timer.Scene, out timers))
                {
                    timers = new List<Timer>();
                    this.scopedSceneTimer.Add(timer.Scene, timers);
                }

                timers.Add(timer);
            }
        }

        /// <summary>
        /// Removes the timer from scene.
        /// </summary>
        /// <param name="timer">The timer.</param>
        private void RemoveTimerFromScene(Timer timer)
        {
            List<Timer> timers;
            if (timer != null && timer.Scene != null && this.scopedSceneTimer.TryGetValue(timer.Scene, out timers))
            {
                timers.Remove(timer);
                // An empty list is removed, so scopedSceneTimer only holds scenes that still have
                // timers.
                if (timers.Count == 0)
                {
                    this.scopedSceneTimer.Remove(timer.Scene);
                }
            }
        }

        /// <summary>
        /// Called when an activating scene.
        /// </summary>
        /// <param name="scene">The scene.</param>
        private void OnActivatingScene(Scene scene)
        {
            // Pause and resume are followed only for scenes that are active, and only from the
            // moment they activate.
            scene.Paused += this.OnPausedScene;
            scene.Resumed += this.OnResumedScene;
        }

        /// <summary>
        /// Called when an desactivating scene.
        /// </summary>
        /// <param name="scene">The scene.</param>
        private void OnDesactivatingScene(Scene scene)
        {
            scene.Paused -= this.OnPausedScene;
            scene.Resumed -= this.OnResumedScene;
            // Deactivating a scene marks all its timers for removal. Scene-bound timers therefore
            // do not survive a scene change.
            this.RemoveSceneTimers(scene);
        }

        /// <summary>
        /// Called when the scene is paused.
        /// </summary>
        /// <param name="sender">The scene</param>
        /// <param name="e">The EventArgs.</param>
        private void OnPausedScene(object sender, EventArgs e)
        {
            // A sender that is not a Scene becomes null, and PauseSceneTimers then throws
            // ArgumentNullException.
            Scene scene = sender as Scene;
            this.PauseSceneTimers(scene);
        }

        /// <summary>
        /// Called when the scene is resumed.
        /// </summary>
        /// <param name="sender">The scene.</param>
        /// <param name="e">The EventArgs.</param>
        private void OnResumedScene(object sender, EventArgs e)
        {
            Scene scene = sender as Scene;
            this.ResumeSceneTimers(scene);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="TimerFactory" /> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Only the active timers are cleared. The finalizer path skips this and just sets
                // the flag, since no unmanaged state is held.
                if (disposing)
                {
                    // dispose-only, i.e. non-finalizable logic
                    this.activeTimers.Clear();
                }

                this.disposed = true;
            }
        }
    }
}
