using System;
using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Managers;
using WaveEngine.Physics;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Constrols two Rigid Bodies to rotate relative to each other about a axis.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class SwivelHingeJoint3D : PairEntityJoint3D
    {
        /// <summary>
        /// Stores the center.
        /// </summary>
        [DataMember]
        private Vector3 anchor;

        /// <summary>
        /// Stores the hinge axis.
        /// </summary>
        [DataMember]
        private Vector3 hingeAxis;

        /// <summary>
        /// Gets or sets the center.
        /// </summary>
        /// <value>The center.</value>
        public Vector3 Anchor
        {
            get
            {
                return this.anchor;
            }

            set
            {
                this.anchor = value;
                this.RefreshJoint();
            }
        }

        /// <summary>
        /// Gets or sets the hinge axis.
        /// </summary>
        /// <value>The hinge axis.</value>
        public Vector3 HingeAxis
        {
            get
            {
                return this.hingeAxis;
            }

            set
            {
                this.hingeAxis = value;
                this.RefreshJoint();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SwivelHingeJoint3D" /> class.
        /// </summary>
        public SwivelHingeJoint3D()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SwivelHingeJoint3D" /> class.
        /// </summary>
        /// <param name="connectedEntity">The connected entity.</param>
        /// <param name="anchor">The anchor.</param>
        /// <param name="hingeAxis">The hinge axis.</param>
        public SwivelHingeJoint3D(Entity connectedEntity, Vector3 anchor, Vector3 hingeAxis)
        {
            if (connectedEntity == null)
            {
                throw new ArgumentNullException("ConnectedEntity cannot be null.");
            }

            this.EntityB = connectedEntity;
            this.anchor = anchor;
            this.hingeAxis = hingeAxis;
        }

        /// <summary>
        /// The joint's default values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();

            // The hinge axis defaults to the Y axis; the anchor defaults to zero.
            this.hingeAxis = Vector3.UnitY;
        }

        /// <summary>
        /// Initialize the joint.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            if (this.entityARigidBody != null && this.entityBRigidBody != null)
            {
                // Changing the anchor or axis rebuilds this joint through RefreshJoint.
                this.physicsJoint3D = this.simulation3D.CreateSwivelHingeJoint(this.entityARigidBody.PhysicsBody, this.entityBRigidBody.PhysicsBody, this.anchor, this.hingeAxis);
            }
        }
    }
}
