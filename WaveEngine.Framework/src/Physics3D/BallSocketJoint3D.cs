using System;
using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Managers;
using WaveEngine.Physics;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Ball socket joint contraint.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class BallSocketJoint3D : PairEntityJoint3D
    {
        /// <summary>
        /// The anchor
        /// </summary>
        [DataMember]
        private Vector3 anchor;

        /// <summary>
        /// Gets or sets the anchor.
        /// </summary>
        /// <value>The anchor.</value>
        public Vector3 Anchor
        {
            get
            {
                return this.anchor;
            }

            set
            {
                this.anchor = value;
                // Changing the anchor tears down and recreates the physics joint once initialized,
                // because the anchor is only passed at creation time.
                this.RefreshJoint();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BallSocketJoint3D" /> class.
        /// </summary>
        public BallSocketJoint3D()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BallSocketJoint3D" /> class.
        /// </summary>
        /// <param name="connectedEntity">The connected entity.</param>
        /// <param name="anchor">The anchor.</param>
        public BallSocketJoint3D(Entity connectedEntity, Vector3 anchor)
        {
            if (connectedEntity == null)
            {
                // Only the body-taking constructor validates; the parameterless one leaves EntityB
                // unset until EntityB or EntityPathB is assigned.
                throw new ArgumentNullException("ConnectedEntity cannot be null.");
            }

            this.EntityB = connectedEntity;
            this.anchor = anchor;
        }

        /// <summary>
        /// The joint's default values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            // A zero anchor is the default; the anchor is used as given by CreateBallSocketJoint.
            this.anchor = Vector3.Zero;
        }

        /// <summary>
        /// Initialize the constraint.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            // The physics joint is created only when both entities carry a RigidBody3D; otherwise
            // physicsJoint3D stays null and the joint has no effect.
            if (this.entityARigidBody != null && this.entityBRigidBody != null)
            {
                this.physicsJoint3D = this.simulation3D.CreateBallSocketJoint(this.entityARigidBody.PhysicsBody, this.entityBRigidBody.PhysicsBody, this.anchor);
            }
        }
    }
}
