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
    /// Cone Collider 3D.
    /// </summary>
    [AllowMultipleInstances]
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
#pragma warning disable SA1402 // File may only contain a single class
    public class ConeCollider3D : Collider3D<IConeColliderShape3D>
#pragma warning restore SA1402 // File may only contain a single class
    {
        [DataMember]
        private float radius;

        [DataMember]
        private float height;

        [DataMember]
        private Quaternion orientationOffset;

        /// <summary>
        /// Gets or sets the radius of the Cone.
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
        /// Gets or sets the height of the Cone.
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
        protected override IConeColliderShape3D CreateColliderShape3D_T()
        {
            var shape = Owner.Scene.PhysicsManager.Simulation3D.CreateColliderShape<IConeColliderShape3D>();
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
                float coneRadius = this.radius;
                float coneHeight = this.height;

                // We resize the collider shape depending on the bounding box of model attached to this entity (if any)
                if (this.cs != null)
                {
                    if (cs.BoundingBox.HasValue)
                    {
                        Vector3 vsize = cs.BoundingBox.Value.HalfExtent * 2;
                        coneRadius *= Math.Max(vsize.X, vsize.Z);
                        coneHeight *= vsize.Y;
                    }
                }

                this.physicColliderShape.Radius = coneRadius;
                this.physicColliderShape.Height = coneHeight;
            }
        }

        /// <summary>
        /// Refreshes the offset transform using the orientation offset.
        /// </summary>
        protected override void RefreshHierarchyTransform()
        {
            this.OffsetTransform = RefreshOffsetTransform(this.Offset, this.orientationOffset, centerBBox: true);
        }
    }
}
