using System;
using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Managers;
using WaveEngine.Physics;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Prismatic Joint class.
    /// It allows relative translation of the two Rigid Bodies along the specified axis,
    /// but no relative rotation.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class PrismaticJoint3D : PairEntityJoint3D
    {
        /// <summary>
        /// Stores the line anchor.
        /// </summary>
        [DataMember]
        private Vector3 lineAnchor;

        /// <summary>
        /// Stores the line direction.
        /// </summary>
        [DataMember]
        private Vector3 lineDirection;

        /// <summary>
        /// Stores the point anchor.
        /// </summary>
        [DataMember]
        private Vector3 pointAnchor;

        /// <summary>
        /// Gets or sets the line direction.
        /// </summary>
        /// <value>The line direction.</value>
        public Vector3 LineDirection
        {
            get
            {
                return this.lineDirection;
            }

            set
            {
                this.lineDirection = value;
                this.RefreshJoint();
            }
        }

        /// <summary>
        /// Gets or sets the line anchor.
        /// </summary>
        /// <value>The line anchor.</value>
        public Vector3 LineAnchor
        {
            get
            {
                return this.lineAnchor;
            }

            set
            {
                this.lineAnchor = value;
                this.RefreshJoint();
            }
        }

        /// <summary>
        /// Gets or sets the point anchor.
        /// </summary>
        /// <value>The point anchor.</value>
        public Vector3 PointAnchor
        {
            get
            {
                return this.pointAnchor;
            }

            set
            {
                this.pointAnchor = value;
                this.RefreshJoint();
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="PrismaticJoint3D" /> class.
        /// </summary>
        public PrismaticJoint3D()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrismaticJoint3D" /> class.
        /// </summary>
        /// <param name="connectedEntity">The connected entity.</param>
        /// <param name="lineAnchor">The line anchor.</param>
        /// <param name="lineDirection">The line direction.</param>
        /// <param name="pointAnchor">The point anchor.</param>
        public PrismaticJoint3D(Entity connectedEntity, Vector3 lineAnchor, Vector3 lineDirection, Vector3 pointAnchor)
        {
            if (connectedEntity == null)
            {
                throw new ArgumentNullException("ConnectedEntity cannot be null.");
            }

            this.EntityB = connectedEntity;
            this.lineAnchor = lineAnchor;
            this.lineDirection = lineDirection;
            this.pointAnchor = pointAnchor;
        }

        /// <summary>
        /// The joint's default values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            // The slide direction defaults to the Y axis; anchors default to zero.
            this.lineDirection = Vector3.UnitY;
        }

        /// <summary>
        /// Initialize the constraint.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            // No motor settings are applied here, unlike the line slider joint.
            if (this.entityARigidBody != null && this.entityBRigidBody != null)
            {
                this.physicsJoint3D = this.simulation3D.CreatePrismaticJoint(this.entityARigidBody.PhysicsBody, this.entityBRigidBody.PhysicsBody, this.lineAnchor, this.lineDirection, this.pointAnchor);
            }
        }
    }
}
