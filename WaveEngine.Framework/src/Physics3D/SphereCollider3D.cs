/*
 * Gives an entity a sphere collision shape whose stored radius acts as a factor on the largest
 * side of the entity's bounding box when one is available.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Class used to handle a sphere shape as physic body.
    /// </summary>
    [AllowMultipleInstances]
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class SphereCollider3D : Collider3D<ISphereColliderShape3D>
    {
        [DataMember]
        private float radius;

        /// <summary>
        /// Gets or sets the radius of shape.
        /// </summary>
        public float Radius
        {
            get
            {
                return this.radius;
            }

            set
            {
                // Values below Collider3D.MinSize are raised to it; DefaultValues writes the field
                // directly without this clamp.
                this.radius = Math.Max(value, Collider3D.MinSize);
                this.RefreshShapeDimensions();
            }
        }
        #region Initialize

        /// <inheritdoc />
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.radius = 0.5f;
        }
        #endregion

        #region	Initialize collider

        /// <inheritdoc />
        protected override ISphereColliderShape3D CreateColliderShape3D_T()
        {
            // Created with the unscaled radius, without the bounding box factor applied in
            // RefreshShapeDimensions.
            var result = this.Owner.Scene.PhysicsManager.Simulation3D.CreateColliderShape<ISphereColliderShape3D>();
            result.Radius = this.radius;
            return result;
        }
        #endregion

        #region Position and size methods

        /// <inheritdoc />
        protected override void RefreshShapeDimensions()
        {
            if (this.physicColliderShape != null)
            {
                float initRadius = this.radius;
                if (this.cs != null)
                {
                    if (this.cs.BoundingBox.HasValue)
                    {
                        // Example: a half extent of (1, 2, 0.5) gives a size of (2, 4, 1), so a
                        // radius of 0.5 becomes 0.5 × 4 = 2. The largest side is used so the
                        // sphere spans the box's longest dimension.
                        var mySize = this.cs.BoundingBox.Value.HalfExtent * 2;
                        initRadius *= Math.Max(mySize.X, Math.Max(mySize.Y, mySize.Z));
                    }
                }

                this.physicColliderShape.Radius = initRadius;
            }
        }
        #endregion
    }
}
