using System;
using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Managers;
using WaveEngine.Physics;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Constraint that constrains the movement between two rigid bodies about a plane.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class PlaneSliderJoint3D : PairEntityJoint3D
    {
        /// <summary>
        /// The plane anchor
        /// </summary>
        [DataMember]
        private Vector3 planeAnchor;

        /// <summary>
        /// The plane normal
        /// </summary>
        [DataMember]
        private Vector3 planeNormal;

        /// <summary>
        /// The x axis
        /// </summary>
        [DataMember]
        private Vector3 xAxis;

        /// <summary>
        /// The y axis
        /// </summary>
        [DataMember]
        private Vector3 yAxis;

        /// <summary>
        /// The point anchor
        /// </summary>
        [DataMember]
        private Vector3 pointAnchor;

        /// <summary>
        /// The plane anchor.
        /// </summary>
        public Vector3 PlaneAnchor
        {
            get
            {
                return this.planeAnchor;
            }

            set
            {
                this.planeAnchor = value;
                this.RefreshJoint();
            }
        }

        /// <summary>
        /// The plane normal.
        /// </summary>
        public Vector3 PlaneNormal
        {
            get
            {
                return this.planeNormal;
            }

            set
            {
                this.planeNormal = value;
                this.RefreshJoint();
            }
        }

        /// <summary>
        /// The X axis.
        /// </summary>
        public Vector3 XAxis
        {
            get
            {
                return this.xAxis;
            }

            set
            {
                this.xAxis = value;
                this.RefreshJoint();
            }
        }

        /// <summary>
        /// The Y axis.
        /// </summary>
        public Vector3 YAxis
        {
            get
            {
                return this.yAxis;
            }

            set
            {
                this.yAxis = value;
                this.RefreshJoint();
            }
        }

        /// <summary>
        /// The point anchor.
        /// </summary>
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
        /// Initializes a new instance of the <see cref="PlaneSliderJoint3D" /> class.
        /// </summary>
        public PlaneSliderJoint3D()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaneSliderJoint3D" /> class.
        /// </summary>
        /// <param name="connectedEntity">The connected entity.</param>
        /// <param name="planeAnchor">The plane anchor.</param>
        /// <param name="planeNormal">The plane normal.</param>
        /// <param name="xAxis">       The x-axis of the plane.</param>
        /// <param name="yAxis">       The y-axis of the plane.</param>
        /// <param name="pointAnchor"> The point this axis is attached to.</param>
        public PlaneSliderJoint3D(Entity connectedEntity, Vector3 planeAnchor, Vector3 planeNormal, Vector3 xAxis, Vector3 yAxis, Vector3 pointAnchor)
        {
            if (connectedEntity == null)
            {
                throw new ArgumentNullException("ConnectedEntity cannot be null.");
            }

            this.EntityB = connectedEntity;
            this.planeAnchor = planeAnchor;
            this.planeNormal = planeNormal;
            this.xAxis = xAxis;
            this.yAxis = yAxis;
            this.pointAnchor = pointAnchor;
        }

        /// <summary>
        /// The joint's default values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();

            // Defaults describe the horizontal plane: normal up, with X and Z as the in-plane
            // axes.
            this.planeNormal = Vector3.Up;
            this.xAxis = Vector3.UnitX;
            this.yAxis = Vector3.UnitZ;
        }

        /// <summary>
        /// Initialize the constraint.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            // The plane axes are passed as given; nothing here checks that they are perpendicular
            // to the normal.
            if (this.entityARigidBody != null && this.entityBRigidBody != null)
            {
                this.physicsJoint3D = this.simulation3D.CreatePlaneSliderJoint(this.entityARigidBody.PhysicsBody, this.entityBRigidBody.PhysicsBody, this.planeAnchor, this.planeNormal, this.xAxis, this.yAxis, this.pointAnchor);
            }
        }
    }
}
