using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.IO;
using WaveEngine.Framework.Managers;
using WaveEngine.Physics;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Joint 3D object.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public abstract class Joint3D : SerializableObject
    {
        /// <summary>
        /// Was initialized?.
        /// </summary>
        protected bool isInitialized;

        /// <summary>
        /// The simulation
        /// </summary>
        protected Simulation3D simulation3D;

        /// <summary>
        /// The entity manager
        /// </summary>
        protected EntityManager entityManager;

        /// <summary>
        /// The entity A
        /// </summary>
        protected RigidBody3D entityARigidBody;

        /// <summary>
        /// The entity A
        /// </summary>
        private Entity entityA;

        /// <summary>
        /// The physicsConstraint
        /// </summary>
        protected PhysicsJoint3D physicsJoint3D;

        /// <summary>
        /// Gets or sets the entity A.
        /// </summary>
        [DontRenderProperty]
        public Entity EntityA
        {
            get
            {
                return this.entityA;
            }

            set
            {
                this.entityA = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Joint3D"/> class.
        /// </summary>
        internal Joint3D()
        {
        }

        /// <summary>
        /// Remove the joint from WaveEngine.
        /// </summary>
        /// <param name="simulation3D">The simulation3D.</param>
        public virtual void RemoveJoint(Simulation3D simulation3D)
        {
            // Guarded so removing a joint that was never created, or already removed, does not
            // reach the simulation.
            if (this.physicsJoint3D != null)
            {
                simulation3D.RemoveJoint(this.physicsJoint3D);
                this.physicsJoint3D = null;
            }

            // Clearing EntityA means a later initialize must have EntityA set again, as
            // CallInitializeMethod in the joint map does.
            this.EntityA = null;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return this.GetType().Name;
        }

        /// <summary>
        /// Called when [initialize].
        /// </summary>
        /// <param name="entityManager">The entity manager.</param>
        /// <param name="simulation3D">The simulation3D.</param>
        internal void BaseInitialize(EntityManager entityManager, Simulation3D simulation3D)
        {
            this.simulation3D = simulation3D;
            this.entityManager = entityManager;

            // Set before scheduling so RefreshJoint calls made during or after initialization
            // rebuild the joint; before this flag, property setters only store values.
            this.isInitialized = true;
            this.ScheduleInitialization();
        }

        /// <summary>
        /// Schedule the initialization.
        /// </summary>
        protected internal virtual void ScheduleInitialization()
        {
            // Subclasses override this to defer Initialize until the other entity is ready.
            this.Initialize();
        }

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        protected virtual void Initialize()
        {
            if (this.EntityA != null)
            {
                // The rigid body is looked up each time, so a refresh picks up a body added after
                // the joint was created.
                this.entityARigidBody = this.EntityA.FindComponent<RigidBody3D>(true);
            }
        }

        /// <summary>
        /// Refresh this instance.
        /// </summary>
        protected virtual void RefreshJoint()
        {
            // Before BaseInitialize there is no simulation, so setters just record values that
            // Initialize reads later.
            if (this.isInitialized)
            {
                if (this.physicsJoint3D != null)
                {
                    // The old joint must be removed before Initialize creates a new one, or both
                    // would remain in the simulation.
                    this.simulation3D.RemoveJoint(this.physicsJoint3D);
                    this.physicsJoint3D = null;
                }

                this.Initialize();
            }
        }
    }
}
