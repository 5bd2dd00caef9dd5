/*
 * Keeps one 2D and one 3D physics simulation, both created in the constructor, and sorts incoming
 * behaviors into two lists depending on whether they are RigidBody2D. Each simulation is
 * initialized when the first behavior of its kind arrives while its state is still None. On
 * Update, each simulation whose state is Resumed is stepped, and then its list of behaviors is
 * updated. The isEnabled flag, taken from the supported family flags, gates registration, removal
 * and Update. Dispose releases both simulations and empties the lists.
 */
using System;
using System.Collections.Generic;
using WaveEngine.Bullet;
using WaveEngine.Common;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Physics2D;
using WaveEngine.Common.Physics3D;
using WaveEngine.Framework.Physics2D;
using WaveEngine.Box2D;

namespace WaveEngine.Framework.Managers
{
    /// <summary>
    /// Physics manager class.
    /// </summary>
    public class PhysicsManager : Manager, IDisposable
    {
        internal ISimulation2D PhysicSimulation2D;
        internal ISimulation3D PhysicSimulation3D;
        
        /// <summary>
        /// Behaviors updated by Update after their simulation steps, in the order they were added.
        /// </summary>
        protected List<Behavior> updatables3D;
        protected List<Behavior> updatables2D;

        private bool disposed;
        private bool isEnabled;

        /// <summary>
        /// Gets the simulation.
        /// </summary>
        /// <value>The simulation.</value>
        public ISimulation2D Simulation2D
        {
            get
            {
                return this.PhysicSimulation2D;
            }
        }

        /// <summary>
        /// Gets the simulation.
        /// </summary>
        /// <value>The simulation.</value>
        public ISimulation3D Simulation3D
        {
            get
            {
                return this.PhysicSimulation3D;
            }
        }

        internal PhysicsManager(FamilyType supportedBehaviors)
        {
            // Bitwise test: it is true whenever the PhysicsBehavior bit is set, even if other
            // flags are set too. If only other flags are passed, the manager keeps no behaviors
            // and Update returns at once.
            this.isEnabled = (supportedBehaviors & FamilyType.PhysicsBehavior) == FamilyType.PhysicsBehavior;
            this.updatables3D = new List<Behavior>();
            this.updatables2D = new List<Behavior>();

            PhysicSimulation3D = new BulletSimulation3D();

            PhysicSimulation2D = new Box2DSimulation();
        }

        /// <summary>
        /// Add a new physic behavior.
        /// </summary>
        /// <param name="behavior">Behavior to add.</param>
        public void AddBehavior(Behavior behavior)
        {
            if (behavior == null)
            {
                throw new ArgumentNullException("Behavior cannot be null.");
            }

            if (behavior is RigidBody2D)
            {
                // Initialization comes before the enabled check, so a disabled manager still
                // initializes the simulation but does not keep the behavior.
                if (this.PhysicSimulation2D.State == ExecutionState.None)
                {
                    this.PhysicSimulation2D.Initialize();
                }

                if (!this.isEnabled)
                {
                    return;
                }

                this.updatables2D.Add(behavior);
            }
            else
            {
                // Any behavior that is not a RigidBody2D goes to the 3D side.
                if (this.PhysicSimulation3D.State == ExecutionState.None)
                {
                    this.PhysicSimulation3D.Initialize();
                }

                if (!this.isEnabled)
                {
                    return;
                }

                this.updatables3D.Add(behavior);
            }
        }

        /// <summary>
        /// Remove a physic behavior.
        /// </summary>
        /// <param name="behavior">Behavior to remove.</param>
        public void RemoveBehavior(Behavior behavior)
        {
            // A disabled manager never stored anything, so it returns early; this check comes
            // before the null check, so a null behavior does not throw while disabled.
            if (!this.isEnabled)
            {
                return;
            }

            if (behavior == null)
            {
                throw new ArgumentNullException("Behavior cannot be null.");
            }

            if (behavior is RigidBody2D)
            {
                this.updatables2D.Remove(behavior);
            }
            else
            {
                this.updatables3D.Remove(behavior);
            }
        }

        /// <summary>
        /// Free all used managed resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal void Update(System.TimeSpan gameTime)
        {
            if (!this.isEnabled)
            {
                return;
            }

            // Update physics
            if (this.PhysicSimulation2D.State == ExecutionState.Resumed)
            {
                // The simulation is stepped before the behaviors' BaseUpdate, so in each frame the
                // behaviors run after that frame's step. Any state other than Resumed skips both
                // the step and the behaviors.
                this.PhysicSimulation2D.Step(gameTime);

                for (int i = 0; i < this.updatables2D.Count; i++)
                {
                    this.updatables2D[i].BaseUpdate(gameTime);
                }
            }

            // Simulation3D returns the same object as PhysicSimulation3D.
            if (this.Simulation3D.State == ExecutionState.Resumed)
            {
                this.Simulation3D.Step(gameTime);

                for (int i = 0; i < this.updatables3D.Count; i++)
                {
                    this.updatables3D[i].BaseUpdate(gameTime);
                }
            }
        }

        internal void DrawDebug()
        {
            // Only the 3D simulation is asked to draw debug output.
            this.PhysicSimulation3D.DebugDraw();
        }

        /// <inheritdoc/>
        protected override void Initialize()
        {
        }

        /// <summary>
        /// Free all used managed resources.
        /// </summary>
        /// <param name="disposing">Indicates if it is disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated calls do nothing. The simulations are released only
            // when called with disposing set to true.
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.PhysicSimulation2D.Dispose();
                    this.PhysicSimulation3D.Dispose();

                    this.updatables2D.Clear();
                    this.updatables3D.Clear();
                }

                this.disposed = true;
            }
        }
    }
}
