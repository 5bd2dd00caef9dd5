using System;
using System.Diagnostics.Contracts;
using WaveEngine.Physics2D;

namespace WaveEngine.Framework.Physics2D
{
    /// <summary>
    /// Fixed joints attempt to restrict all relative motion between two bodies.
    /// </summary>
    public class FixedJoint : Joint2D
    {
        /// <summary>
        /// Entity associated with the <see cref="RigidBody2D"/> component of the second join point for this joint.
        /// </summary>
        private Entity connectedEntity;

        /// <summary>
        /// Initializes a new instance of the <see cref="FixedJoint"/> class.
        /// </summary>
        /// <param name="connectedEntity">Entity associated with the <see cref="RigidBody2D"/> component.</param>
        public FixedJoint(Entity connectedEntity)
        {
            if (connectedEntity == null)
            {
                throw new ArgumentNullException("ConnectedEntity cannot be null.");
            }

            this.connectedEntity = connectedEntity;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            // RigidBodyB is set in ResolveDependencies, which has to run before this for the
            // physics joint to get both bodies.
            this.physicsJoint2D = this.Owner.Scene.PhysicsManager.Simulation2D.CreateFixedJoint(this.RigidBodyA.PhysicsBody, this.RigidBodyB.PhysicsBody);

            base.Initialize();
        }

        /// <summary>
        /// Resolves the dependencies.
        /// </summary>
        protected override internal void ResolveDependencies()
        {
            base.ResolveDependencies();

            // Throws if the connected entity has no RigidBody2D, so a joint is never built with
            // one body.
            this.RigidBodyB = this.connectedEntity.FindComponent<RigidBody2D>();
            if (this.RigidBodyB == null)
            {
                throw new InvalidOperationException("ConnectedEntity doesn't have a Rigidbody component.");
            }

            // Registering body B as a dependency ties this joint's lifetime to it as well as to
            // the owner's body.
            this.Dependencies.Add(this.RigidBodyB);
        }

        /// <summary>
        /// Deletes the dependencies.
        /// </summary>
        protected override internal void DeleteDependencies()
        {
            base.DeleteDependencies();

            this.connectedEntity = null;
            this.RigidBodyB = null;

            this.connectedEntity = null;
            // The physics joint exists only after Initialize, so removal is skipped when
            // Initialize never ran.
            if (this.physicsJoint2D != null)
            {
                this.Owner.Scene.PhysicsManager.Simulation2D.RemoveJoint(this.physicsJoint2D);
                this.physicsJoint2D = null;
            }
        }
    }
}
