using System;
using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Managers;
using WaveEngine.Physics;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Universal joint contraint.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class UniversalJoint3D : PairEntityJoint3D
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
                // Rebuilds the physics joint because the anchor is only used when the joint is
                // created.
                this.RefreshJoint();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UniversalJoint3D" /> class.
        /// </summary>
        public UniversalJoint3D()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UniversalJoint3D" /> class.
        /// </summary>
        /// <param name="connectedEntity">The connected entity.</param>
        /// <param name="anchor">The anchor.</param>
        public UniversalJoint3D(Entity connectedEntity, Vector3 anchor)
        {
            if (connectedEntity == null)
            {
                throw new ArgumentNullException("ConnectedEntity cannot be null.");
            }

            this.EntityB = connectedEntity;
            this.anchor = anchor;
        }

        /// <summary>
        /// Initialize the constraint.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            if (this.entityARigidBody != null && this.entityBRigidBody != null)
            {
                // Created only when both entities have a RigidBody3D; otherwise the joint stays
                // inactive.
                this.physicsJoint3D = this.simulation3D.CreateUniversalJoint(this.entityARigidBody.PhysicsBody, this.entityBRigidBody.PhysicsBody, this.anchor);
            }
        }
    }
}
