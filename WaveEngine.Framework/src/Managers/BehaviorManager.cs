/*
 * Runs a per-frame update over behaviors whose Family shares at least one bit with a mask given at
 * construction. AddBehavior only queues a behavior. Update then merges the queue into the active
 * list, sorts it by Order and calls BaseUpdate on each, so an addition takes effect at the next
 * Update. RemoveBehavior drops a behavior from both lists at once and unsubscribes ITouchable ones
 * from the TouchPanel resolved in Initialize. Dispose does the same unsubscribing for active
 * behaviors, and afterwards add and remove calls throw.
 */
using System;
using System.Collections.Generic;
using WaveEngine.Common;
using WaveEngine.Common.Input;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework.Managers
{
    public class BehaviorManager : Manager, IDisposable
    {
        /// <summary>
        /// Active behaviors, re-sorted by Order whenever queued ones are merged in.
        /// </summary>
        private List<Behavior> updatables;
        /// <summary>
        /// Holds behaviors from AddBehavior until the next Update, so the active list only grows at
        /// the start of an update pass.
        /// </summary>
        private List<Behavior> pendingToAdd;
        private TouchPanel touchManager;
        private bool disposed;
        /// <summary>
        /// Family mask: for example, mask 0b0110 accepts Family 0b0100 but ignores Family 0b0001.
        /// </summary>
        private FamilyType supportedBehaviors;

        internal BehaviorManager(FamilyType supportedBehaviors)
        {
            this.supportedBehaviors = supportedBehaviors;
            this.updatables = new List<Behavior>();
            this.pendingToAdd = new List<Behavior>();
        }

        ~BehaviorManager()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// List.Sort is not stable, so behaviors with equal Order may run in any relative order.
        /// </summary>
        public void SortBehaviors()
        {
            updatables.Sort(
                delegate(Behavior b1, Behavior b2) { return b1.Order.CompareTo(b2.Order); });
        }

        public void Dispose()
        {
            this.Dispose(true);
            // The finalizer is not needed once cleanup has already run.
            GC.SuppressFinalize(this);
        }

        internal void Update(TimeSpan gameTime)
        {
            // Sorting happens only when something was queued, not on every update.
            if (pendingToAdd.Count > 0)
            {
                for (int i = 0; i < this.pendingToAdd.Count; i++)
                {
                    this.updatables.Add(this.pendingToAdd[i]);
                }

                this.SortBehaviors();

                this.pendingToAdd.Clear();
            }

            // Behaviors run in ascending Order.
            for (int i = 0; i < this.updatables.Count; i++)
            {
                updatables[i].BaseUpdate(gameTime);
            }
        }

        internal void AddBehavior(Behavior behavior)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("BehaviorManager");
            }

            if (behavior == null)
            {
                throw new ArgumentNullException("behavior");
            }

            // A behavior of an unsupported family is ignored without an error.
            if ((supportedBehaviors & behavior.Family) == 0)
            {
                return;
            }

            // Duplicates are not checked, so a behavior added twice is queued twice and would get
            // BaseUpdate twice per pass.
            this.pendingToAdd.Add(behavior);
        }

        internal void RemoveBehavior(Behavior behavior)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("BehaviorManager");
            }

            if (behavior == null)
            {
                throw new ArgumentNullException("behavior");
            }

            // Removal uses the same family test as AddBehavior: one overlapping family bit is
            // enough.
            if ((behavior.Family & supportedBehaviors) == 0)
            {
                return;
            }

            // It is necessary cast the behavior as ITouchable to check if a behaviors implements
            // this interface and also removes from the TouchPanel
            ITouchable touchable = behavior as ITouchable;

            if (touchable != null)
            {
                // Depends on touchManager, which Initialize assigns.
                this.touchManager.Unsubscribe(touchable);
            }

            // Removing from both lists covers a behavior that was added but not yet merged.
            // List.Remove takes only the first match and does nothing if the behavior is absent.
            this.pendingToAdd.Remove(behavior);
            this.updatables.Remove(behavior);
        }

        protected override void Initialize()
        {
            // Resolved once here and used later by RemoveBehavior and Dispose to unsubscribe
            // touchables.
            this.touchManager = WaveServices.GetService<TouchPanel>(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Only explicit Dispose touches other managed objects; on the finalizer path they
                // may already be finalized.
                if (disposing)
                {
                    foreach (Behavior behavior in this.updatables)
                    {
                        // It is necessary cast the behavior as ITouchable to check if a behaviors implements
                        // this interface and also removes from the TouchPanel
                        ITouchable touchable = behavior as ITouchable;

                        if (touchable != null)
                        {
                            this.touchManager.Unsubscribe(touchable);
                        }
                    }

                    this.updatables.Clear();
                }

                // This is set on both paths, so AddBehavior and RemoveBehavior throw
                // ObjectDisposedException afterwards.
                this.disposed = true;
            }
        }
    }
}
