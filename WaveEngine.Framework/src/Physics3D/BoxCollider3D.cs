using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Attributes.Converters;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;
using WaveEngine.Framework.Graphics;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Box Collider 3D.
    /// </summary>
    [AllowMultipleInstances]
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class BoxCollider3D : Collider3D<IBoxColliderShape3D>
    {
        [DataMember]
        private Vector3 size;

        [DataMember]
        private Quaternion orientationOffset;

        /// <summary>
        /// Gets or sets the size of the collider.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public Vector3 Size
        {
            get
            {
                return this.size;
            }

            set
            {
                this.size = value;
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
            this.size = Vector3.One;
            this.orientationOffset = Quaternion.Identity;
        }

        /// <summary>
        /// Creates the collider shape3 d t.
        /// </summary>
        /// <returns>The created shape.</returns>
        protected override IBoxColliderShape3D CreateColliderShape3D_T()
        {
            var shape = Owner.Scene.PhysicsManager.Simulation3D.CreateColliderShape<IBoxColliderShape3D>();
            // The shape starts with the raw Size; RefreshShapeDimensions later scales it to the
            // model once the shape is assigned.
            shape.Size = this.size;

            return shape;
        }

        /// <summary>
        /// Refresh the values used in the collider shape3 D.
        /// </summary>
        protected override void RefreshShapeDimensions()
        {
            if (this.physicColliderShape != null)
            {
                // Size is a factor of the model's bounding box when a model is attached, otherwise
                // an absolute size; e.g. Size (1,2,1) on a box with half extent (0.5,1,0.5) gives
                // (1,4,1).
                Vector3 vsize = this.size;

                // We resize the collider shape depending on the bounding box of model attached to this entity (if any)
                if (this.cs != null)
                {
                    if (cs.BoundingBox.HasValue)
                    {
                        vsize *= cs.BoundingBox.Value.HalfExtent * 2;
                    }
                }

                this.physicColliderShape.Size = vsize;
            }
        }

        /// <summary>
        /// Refreshes the offset transform using the orientation offset.
        /// </summary>
        protected override void RefreshHierarchyTransform()
        {
            // The box is centred on the model's bounding box, and the orientation offset rotates
            // it on top of the entity's placement.
            this.OffsetTransform = RefreshOffsetTransform(this.Offset, this.orientationOffset, centerBBox: true);
        }
    }
}
