using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Attributes.Converters;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;
using WaveEngine.Framework.Graphics;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Capsule Collider 3D.
    /// </summary>
    [AllowMultipleInstances]
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class CapsuleCollider3D : Collider3D<ICapsuleColliderShape3D>
    {
        [DataMember]
        private float radius;

        [DataMember]
        private float height;

        [DataMember]
        private Quaternion orientationOffset;

        /// <summary>
        /// Gets or sets the radius of the capsule.
        /// </summary>
        /// <value>
        /// The radius.
        /// </value>
        public float Radius
        {
            get
            {
                return this.radius;
            }

            set
            {
                this.radius = value;
                this.RefreshShapeDimensions();
            }
        }

        /// <summary>
        /// Gets or sets the height of the capsule.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public float Height
        {
            get
            {
                return this.height;
            }

            set
            {
                this.height = value;
                this.RefreshShapeDimensions();
            }
        }

        /// <summary>
        /// Gets or sets the OrientationOffset
        /// </summary>
        [DontRenderProperty]
        public Quaternion OrientationOffset
        {
            get
            {
                return this.orientationOffset;
            }

            set
            {
                this.orientationOffset = value;
                this.RefreshHierarchyTransform();
            }
        }

        /// <summary>
        /// Gets or sets the RotationOffset
        /// </summary>
        [RenderProperty(typeof(Vector3RadianToDegreeConverter))]
        public Vector3 RotationOffset
        {
            get
            {
                return Quaternion.ToEuler(this.orientationOffset);
            }

            set
            {
                // The Euler vector holds pitch in X, yaw in Y and roll in Z, in radians.
                Quaternion q = Quaternion.CreateFromYawPitchRoll(value.Y, value.X, value.Z);
                this.OrientationOffset = q;
            }
        }

        /// <summary>
        /// Sets default values to contructed object.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.radius = 0.5f;
            this.height = 1.0f;
            this.orientationOffset = Quaternion.Identity;
        }

        /// <summary>
        /// Creates the collider shape3 d t.
        /// </summary>
        /// <returns>The created shape.</returns>
        protected override ICapsuleColliderShape3D CreateColliderShape3D_T()
        {
            var shape = Owner.Scene.PhysicsManager.Simulation3D.CreateColliderShape<ICapsuleColliderShape3D>();
            // The first values are the raw ones; BaseCreateColliderShape calls
            // RefreshShapeDimensions afterwards to fit the model.
            shape.Radius = this.radius;
            shape.Height = this.height;

            return shape;
        }

        /// <summary>
        /// Refresh the values used in the collider shape3 D.
        /// </summary>
        protected override void RefreshShapeDimensions()
        {
            if (this.physicColliderShape != null)
            {
                // With a model attached, radius and height are factors of its bounding box,
                // otherwise absolute values.
                float sphereRadius = this.radius;
                float capsuleHeight = this.height;

                // We resize the collider shape depending on the bounding box of model attached to this entity (if any)
                if (this.cs != null)
                {
                    if (cs.BoundingBox.HasValue)
                    {
                        Vector3 vsize = cs.BoundingBox.Value.HalfExtent * 2;

                        // The radius follows the wider of the X and Z extents so the capsule
                        // encloses the model; e.g. extents (2,4,1) with defaults give radius 1 and
                        // height 4.
                        sphereRadius *= Math.Max(vsize.X, vsize.Z);
                        capsuleHeight *= vsize.Y;
                    }
                }

                this.physicColliderShape.Radius = sphereRadius;
                this.physicColliderShape.Height = capsuleHeight;
            }
        }

        /// <summary>
        /// Refreshes the offset transform using the orientation offset.
        /// </summary>
        protected override void RefreshHierarchyTransform()
        {
            // Same placement rule as the box: centred on the model's bounding box plus the
            // orientation offset.
            this.OffsetTransform = RefreshOffsetTransform(this.Offset, this.orientationOffset, centerBBox: true);
        }
    }
}
