/*
 * Gives an entity a cylinder collision shape whose stored radius and height act as factors on the
 * entity's bounding box size when one is available. Changing Radius or Height resizes the existing
 * shape. Changing the orientation offset recomputes the shape's offset transform.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Attributes.Converters;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Class used to handle a Cylinder shape as physic body.
    /// </summary>
    [AllowMultipleInstances]
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class CylinderCollider3D : Collider3D<ICylinderColliderShape3D>
    {
        [DataMember]
        private float radius;
        [DataMember]
        private float height;
        /// <summary>
        /// Extra rotation of the shape relative to the entity, applied together with Offset by
        /// RefreshHierarchyTransform.
        /// </summary>
        [DataMember]
        private Quaternion orientationOffset;

        /// <summary>
        /// Gets or sets the radius of the cylinder.
        /// </summary>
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
        /// Gets or sets the height of the cylinder.
        /// </summary>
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
        /// Gets or sets the orientation offset of shape.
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
        /// Gets or sets the Orientation offset as a UVW rotation vector
        /// </summary>
        [RenderProperty(typeof(Vector3RadianToDegreeConverter))]
        public Vector3 RotationOffset
        {
            get => Quaternion.ToEuler(this.orientationOffset);
            // Y is used as yaw, X as pitch and Z as roll; the OrientationOffset setter then
            // refreshes the offset transform.
            set { this.OrientationOffset = Quaternion.CreateFromYawPitchRoll(value.Y, value.X, value.Z); }
        }

        #region Initialize

        /// <inheritdoc />
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.radius = 0.5f;
            this.height = 1f;
            this.orientationOffset = Quaternion.Identity;
        }

        #endregion

        #region	Initialize collider

        /// <inheritdoc />
        protected override ICylinderColliderShape3D CreateColliderShape3D_T()
        {
            // Created with the unscaled radius and height; this does not apply the bounding box
            // scaling that RefreshShapeDimensions does.
            var result = this.Owner.Scene.PhysicsManager.Simulation3D.CreateColliderShape<ICylinderColliderShape3D>();
            result.Radius = this.radius;
            result.Height = this.height;
            return result;
        }

        #endregion

        #region Position and size methods

        /// <inheritdoc />
        protected override void RefreshShapeDimensions()
        {
            // Before the shape exists only the fields change; their values are used when the shape
            // is created.
            if (this.physicColliderShape != null)
            {
                float initRadius = this.radius;
                float initHeight = this.height;
                if (this.cs != null)
                {
                    // Without a bounding box, the stored values are used as they are.
                    if (this.cs.BoundingBox.HasValue)
                    {
                        // Example: a half extent of (1, 2, 0.5) gives a size of (2, 4, 1). The
                        // radius becomes 0.5 × max(2, 1) = 1 and the height 1 × 4 = 4. The radius
                        // follows the larger horizontal side so the circle spans both X and Z.
                        var mySize = this.cs.BoundingBox.Value.HalfExtent * 2;
                        initRadius *= Math.Max(mySize.X, mySize.Z);
                        initHeight *= mySize.Y;
                    }
                }

                this.physicColliderShape.Radius = initRadius;
                this.physicColliderShape.Height = initHeight;
            }
        }

        /// <inheritdoc />
        protected override void RefreshHierarchyTransform()
        {
            // The orientation offset is combined with Offset through the base
            // RefreshOffsetTransform.
            this.OffsetTransform = this.RefreshOffsetTransform(this.Offset, this.orientationOffset, true);
        }
        #endregion
    }
}
