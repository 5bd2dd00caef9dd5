namespace WaveEngine.Framework.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using WaveEngine.Common;
    using WaveEngine.Common.Input;

    /// <summary>
    /// TouchPanel is a service that manages touch events.
    /// </summary>
    public sealed class TouchPanel : UpdatableService, IDisposable
    {
        /// <summary>
        /// The touchable entities.
        /// </summary>
        private List<ITouchable> touchableEntities;

        /// <summary>
        /// The last state.
        /// </summary>
        private TouchPanelState lastTouchState;

        /// <summary>
        /// The last touches states.
        /// </summary>
        private TouchPanelState currentTouchState;

        /// <summary>
        /// The boolean to determine if there are last touches selected.
        /// </summary>
        private bool lastTouchesSelected;

        /// <summary>
        /// The last touches.
        /// </summary>
        private Dictionary<int, ITouchable> lastTouches0;

        /// <summary>
        /// The last touches.
        /// </summary>
        private Dictionary<int, ITouchable> lastTouches1;

        /// <summary>
        /// The touch comparer.
        /// </summary>
        private readonly Comparison<ITouchable> touchComparison;

        /// <summary>
        /// The input manager.
        /// </summary>
        private Input inputManager;

        /// <summary>
        /// The disposed attribute.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The IsPaused attribute.
        /// </summary>
        private bool isPaused;

        /// <summary>
        /// Gets or sets the maximum touch registered in a single frame
        /// </summary>
        public int MaxTouchPoints
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TouchPanel" /> class.
        /// </summary>
        /// <param name="inputManager">The input manager.</param>
        internal TouchPanel(Input inputManager)
        {
            this.inputManager = inputManager;
            this.touchableEntities = new List<ITouchable>();

            // Sorts by descending TouchOrder, so the element with the highest order is tested
            // first and wins a hit.
            this.touchComparison = (x, y) => y.TouchOrder.CompareTo(x.TouchOrder);

            // Two maps from touch id to owning element take turns. One holds the owners from the
            // previous frame, and the other is filled for the current frame. lastTouchesSelected
            // decides which is which.
            this.lastTouches0 = new Dictionary<int, ITouchable>();
            this.lastTouches1 = new Dictionary<int, ITouchable>();
            this.isPaused = false;
            // int.MaxValue means no limit on how many touches are processed per frame.
            this.MaxTouchPoints = int.MaxValue;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="TouchPanel" /> class.
        /// </summary>
        ~TouchPanel()
        {
            this.Dispose(false);
        }
#region Service Methods

        /// <summary>
        /// Initializes the service.
        /// </summary>
        protected override void Initialize()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("TouchPanel");
            }
            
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

        #region Touch management

        /// <summary>
        /// Subscribes the specified touchable elements.
        /// </summary>
        /// <param name="touchable">The touchable element.</param>
        public void Subscribe(ITouchable touchable)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("TouchPanel");
            }

            if (touchable == null)
            {
                throw new ArgumentNullException("touchable");
            }

            // Duplicate subscriptions are ignored, so the TouchOrderChanged handler is attached
            // only once.
            if (this.touchableEntities.Contains(touchable))
            {
                return;
            }

            touchable.TouchOrderChanged += this.OnTouchOrderChanged;
            this.touchableEntities.Add(touchable);
            // Re-sorts on every subscription, so the list is always in descending TouchOrder
            // before the next Update.
            this.touchableEntities.Sort(this.touchComparison);
        }

        /// <summary>
        /// Unsubscribes the specified touchable elements.
        /// </summary>
        /// <param name="touchable">The touchable element.</param>
        public void Unsubscribe(ITouchable touchable)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("TouchPanel");
            }

            if (touchable == null)
            {
                throw new ArgumentNullException("touchable");
            }

            touchable.TouchOrderChanged -= this.OnTouchOrderChanged;
            this.touchableEntities.Remove(touchable);
            this.touchableEntities.Sort(this.touchComparison);

            // Clears the element from the map that holds the previous frame's owners, which is the
            // one the next Update reads. Its captured touches then go back to hit-testing instead
            // of reaching an unsubscribed element.
            if(!this.lastTouchesSelected)
            {
                foreach (var t in this.lastTouches0.ToList())
                {
                    if (t.Value == touchable)
                    {
                        this.lastTouches0.Remove(t.Key);
                    }
                }
            }
            else
            {
                foreach (var t in this.lastTouches1.ToList())
                {
                    if (t.Value == touchable)
                    {
                        this.lastTouches1.Remove(t.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Perform a sort of the touchable entities
        /// </summary>
        public void SortTouchableEntities()
        {
            // The sort is skipped for an empty list.
            if (this.touchableEntities.Count > 0)
            {
                this.touchableEntities.Sort(this.touchComparison);
            }
        }

        /// <summary>
        /// Pause the update process.
        /// </summary>
        public void Pause()
        {
            this.isPaused = true;
        }

        /// <summary>
        /// Resume the update process.
        /// </summary>
        public void Resume()
        {
            this.isPaused = false;
        }
        #endregion

        /// <summary>
        /// Raises the update event.
        /// </summary>
        /// <param name="gameTime">GameTime object.</param>
        public override void Update(TimeSpan gameTime)
        {
            if (this.isPaused)
            {
                return;
            }

            // Flipping the flag swaps the roles of the two maps. Last frame's current map becomes
            // this frame's previous map.
            this.lastTouchesSelected = !this.lastTouchesSelected;

            // Get state
            this.currentTouchState = this.inputManager.TouchPanelState;
            // With no touches or no elements, nothing is routed. The previous map is still cleared
            // below, so all touch captures end.
            if (this.currentTouchState.Count > 0 && this.touchableEntities.Count > 0)
            {
                // Only the first MaxTouchPoints touches of the state are routed. The rest are
                // ignored for this frame.
                foreach (var t in this.currentTouchState.Take(this.MaxTouchPoints))
                {
                    var p = t;

                    var selectedLastTouches = this.lastTouchesSelected ? this.lastTouches1 : this.lastTouches0;
                    var unselectedLastTouches = this.lastTouchesSelected ? this.lastTouches0 : this.lastTouches1;

                    // Check if an entity already has the touch
                    if (unselectedLastTouches.ContainsKey(p.Id))
                    {
                        var entity = unselectedLastTouches[p.Id];

                        // Determine if touch continues in gui
                        entity.AddTouch(p, false);

                        // Add to current touches
                        selectedLastTouches.Add(p.Id, entity);

                        continue;
                    }

                    // Check the higher priority entity contained in the position
                    for (int i = 0; i < this.touchableEntities.Count; i++)
                    {
                        ITouchable touchableEntity = this.touchableEntities[i];
                        if (touchableEntity.IsActive && touchableEntity.Contains(p.Position))
                        {
                            selectedLastTouches.Add(p.Id, touchableEntity);

                            // firstTouch is true only when the id was absent from the previous
                            // frame. A finger that began on empty space and slid onto an element
                            // therefore arrives with firstTouch false.
                            bool firstTouch = !this.lastTouchState.Contains(p.Id);
                            touchableEntity.AddTouch(p, firstTouch);

                            break;
                        }
                    }
                }
            }

            // Clear last touches
            if (this.lastTouchesSelected)
            {
                if (this.lastTouches0.Count > 0)
                {
                    this.lastTouches0.Clear();
                }
            }
            else
            {
                if (this.lastTouches1.Count > 0)
                {
                    this.lastTouches1.Clear();
                }
            }

            // Save last state
            this.lastTouchState = this.currentTouchState;
        }

        /// <summary>
        /// Dispose this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Subscribes the touchable elements of a scene that are more visible to the service.
        /// </summary>
        /// <param name="scene">The scene.</param>
        internal void SubscribeScene(Scene scene)
        {
            // A null scene is ignored. Subscribe skips components that are already subscribed, so
            // calling this again is harmless.
            if (scene != null)
            {
                foreach (Entity entity in scene.EntityManager.AllEntities)
                {
                    foreach (Component cmp in entity.Components)
                    {
                        // Every ITouchable component of every entity is subscribed, regardless of
                        // whether the entity is visible.
                        if (cmp is ITouchable)
                        {
                            this.Subscribe(cmp as ITouchable);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes the touchable elements of a scene that are more visible to the service.
        /// </summary>
        /// <param name="scene">The scene.</param>
        internal void UnsubscribeScene(Scene scene)
        {
            if (scene != null)
            {
                foreach (Entity entity in scene.EntityManager.AllEntities)
                {
                    foreach (Component cmp in entity.Components)
                    {
                        if (cmp is ITouchable)
                        {
                            this.Unsubscribe(cmp as ITouchable);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when an activating scene.
        /// </summary>
        /// <param name="scene">The scene.</param>
        private void OnActivatingScene(Scene scene)
        {
            // Activation subscribes the scene's touchables and starts following its pause and
            // resume, so a paused scene's elements get no touches.
            scene.Paused += this.OnPausedScene;
            scene.Resumed += this.OnResumedScene;

            this.SubscribeScene(scene);
        }

        /// <summary>
        /// Called when an desactivating scene.
        /// </summary>
        /// <param name="scene">The scene.</param>
        private void OnDesactivatingScene(Scene scene)
        {
            scene.Paused -= this.OnPausedScene;
            scene.Resumed -= this.OnResumedScene;

            // Deactivation detaches the pause handlers first, so a later pause of the scene cannot
            // resubscribe anything.
            this.UnsubscribeScene(scene);
        }

        /// <summary>
        /// Called when the scene is paused.
        /// </summary>
        /// <param name="sender">The scene</param>
        /// <param name="e">The EventArgs.</param>
        private void OnPausedScene(object sender, EventArgs e)
        {
            Scene scene = sender as Scene;
            // Pausing a scene unsubscribes its touchables, which also ends any touches they hold.
            // Resuming subscribes them again.
            this.UnsubscribeScene(scene);
        }

        /// <summary>
        /// Called when the scene is resumed.
        /// </summary>
        /// <param name="sender">The scene.</param>
        /// <param name="e">The EventArgs.</param>
        private void OnResumedScene(object sender, EventArgs e)
        {
            Scene scene = sender as Scene;
            this.SubscribeScene(scene);
        }

        /// <summary>
        /// Called when a touch order has changed.
        /// </summary>
        /// <param name="sender">The touch entity.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnTouchOrderChanged(object sender, EventArgs e)
        {
            // Keeps hit-test priority current when an element's TouchOrder changes after it
            // subscribed.
            this.SortTouchableEntities();
        }

        /// <summary>
        /// Called when the scene is resumed.
        /// </summary>
        /// <param name="sender">The scene</param>
        /// <param name="e">The EventArgs.</param>
        private void OnSceneResumed(object sender, EventArgs e)
        {
            Scene scene = sender as Scene;
            this.SubscribeScene(scene);
        }

        /// <summary>
        /// Called when the scene is paused.
        /// </summary>
        /// <param name="sender">The scene</param>
        /// <param name="e">The EventArgs.</param>
        private void OnScenePaused(object sender, EventArgs e)
        {
            Scene scene = sender as Scene;
            this.UnsubscribeScene(scene);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="TouchPanel" /> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Only the element list is cleared. The element handlers and the scene
                // subscriptions stay attached.
                if (disposing)
                {
                    // dispose-only, i.e. non-finalizable logic
                    this.touchableEntities.Clear();
                }

                this.disposed = true;
            }
        }
    }
}
