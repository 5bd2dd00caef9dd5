/*
 * Box collider sized from the entity's transform rectangle, scale and Size. CreateColliderShape2D
 * asks the scene's 2D simulation for a native box shape and fills it through RefreshColliderShape.
 * That method clamps Size, caches the world dimensions, applies the origin-adjusted offset and
 * rotation offset, and passes width, height and offsets to the shape. Size and RotationOffset only
 * mark the shape dirty. Debug drawing and the screen-space bounds reuse the cached dimensions.
 */
using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Graphics;

namespace WaveEngine.Framework.Physics2D
{
    /// <summary> Collider2D of type Rectangle for 2D Physics system. </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics2D")]
    [AllowMultipleInstances]
    public class RectangleCollider2D : Collider2D
    {
        /// <summary>
        /// A counter shared by all instances that gives each one a distinct base name.
        /// </summary>
        private static int instances = 0;
        /// <summary>
        /// Null until CreateColliderShape2D runs; RefreshColliderShape does nothing before then.
        /// </summary>
        private WaveEngine.Common.Physics2D.IBoxColliderShape2D boxColliderShape;
        [DataMember(Name = "Size")]
        private Vector2 size;
        [DataMember]
        private float rotationOffset;

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public Vector2 Size
        {
            get
            {
                return this.size;
            }

            set
            {
                this.size = value;
                // Only flags the shape for rebuild, so cachedDimensions keep their old values
                // until RefreshColliderShape runs.
                this.shapeDirty = true;
            }
        }

        /// <summary>
        /// Gets or sets the rotation offset in degrees.
        /// </summary>
        /// <value>
        /// The rotation offset.
        /// </value>
        [RenderProperty(typeof(WaveEngine.Common.Attributes.Converters.FloatRadianToDegreeConverter))]
        public float RotationOffset
        {
            get
            {
                return this.rotationOffset;
            }

            set
            {
                this.rotationOffset = value;
                this.shapeDirty = true;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RectangleCollider2D" /> class.
        /// </summary>
        public RectangleCollider2D()
            : base("RectangleCollider" + instances++)
        {
        }

        /// <summary>
        /// Default values of the component properties.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();

            // A Size of (1,1) makes the box cover the transform rectangle exactly at its current
            // scale.
            this.size = Vector2.One;
        }

        /// <summary>
        /// Called when the component has been initialized.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Draws the shape information.
        /// </summary>
        /// <param name="lineBatch">The line batch.</param>
        public override void DrawDebugLines(Graphics.LineBatch2D lineBatch)
        {
            if (lineBatch == null)
            {
                throw new ArgumentNullException("lineBatch2D cannot be null.");
            }

            // Updates the shape first, so the drawn box reflects the current settings.
            this.CheckShape();

            if (this.rigidBody != null)
            {
                return;
            }

            float drawOrder = this.transform2D.DrawOrder;

            // The position offset is added as is, without being rotated by the transform's
            // rotation.
            Vector2 rigidBodyPosition = this.RigidBodyPositionOffset + this.UsedTransform.Position;
            float rigidBodyAngle = this.RigidBodyAngleOffset + this.UsedTransform.Rotation;

            // Marks the box centre with a point of size 10.
            lineBatch.DrawPoint(rigidBodyPosition, 10, this.lineColor, drawOrder);

            // Each corner is a half-extent pair rotated by the combined angle and added to the
            // centre. For dimensions (100,40), the unrotated corners sit at (±50, ±20) from the
            // centre.
            Vector2 halfDim = this.cachedDimensions / 2;
            Vector2[] coords = new[]
            {
                rigidBodyPosition + Vector2.Rotate(new Vector2(-halfDim.X, -halfDim.Y), rigidBodyAngle),
                rigidBodyPosition + Vector2.Rotate(new Vector2(halfDim.X, -halfDim.Y), rigidBodyAngle),
                rigidBodyPosition + Vector2.Rotate(new Vector2(halfDim.X, halfDim.Y), rigidBodyAngle),
                rigidBodyPosition + Vector2.Rotate(new Vector2(-halfDim.X, halfDim.Y), rigidBodyAngle)
            };

            // Edges 0-1, 2-3, 1-2 and 3-0 together close the rectangle; the call order does not
            // change the outline.
            lineBatch.DrawLine(ref coords[0], ref coords[1], ref this.lineColor, drawOrder);
            lineBatch.DrawLine(ref coords[2], ref coords[3], ref this.lineColor, drawOrder);
            lineBatch.DrawLine(ref coords[1], ref coords[2], ref this.lineColor, drawOrder);
            lineBatch.DrawLine(ref coords[3], ref coords[0], ref this.lineColor, drawOrder);
        }

        /// <summary>
        /// Gets the aabb in screen space.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <returns>
        /// A AABB area
        /// </returns>
        protected override RectangleF GetAABBInScreenSpace(Camera2D camera)
        {
            // The radius is the full larger dimension, not half of it, so dimensions (100,40) give
            // 100 before projection.
            float radius = System.Math.Max(this.cachedDimensions.X, this.cachedDimensions.Y);
            var centerInWorldSpace = this.GetCenterInWorldSpace();
            var bottomCenterInWorldSpace = new Vector3(centerInWorldSpace.X, centerInWorldSpace.Y + radius, centerInWorldSpace.Z);

            Vector3 p0, p1;
            camera.Project(ref centerInWorldSpace, out p0);
            camera.Project(ref bottomCenterInWorldSpace, out p1);

            float distanceBetweenPoints;
            Vector3 distanceVector = p0 - p1;
            distanceBetweenPoints = distanceVector.Length();

            // Radius between centers is distance / radius
            var aabb = new RectangleF
            {
                X = p0.X - distanceBetweenPoints,
                Y = p0.Y - distanceBetweenPoints,
                Width = distanceBetweenPoints * 2,
                Height = distanceBetweenPoints * 2,
            };

            return aabb;
        }

        /// <summary>
        /// Gets the aabb in screen space.
        /// </summary>
        /// <returns>
        /// A AABB area
        /// </returns>
        protected override RectangleF GetAABBInScreenSpace()
        {
            // The same square in world units: centre (10,20) and dimensions (100,40) give X -90, Y
            // -80, and a width and height of 200.
            float radius = System.Math.Max(this.cachedDimensions.X, this.cachedDimensions.Y);
            var centerInWorldSpace = this.GetCenterInWorldSpace();
            var bottomCenterInWorldSpace = new Vector3(centerInWorldSpace.X, centerInWorldSpace.Y + radius, centerInWorldSpace.Z);

            float distanceBetweenPoints;
            Vector3 distanceVector = centerInWorldSpace - bottomCenterInWorldSpace;
            distanceBetweenPoints = distanceVector.Length();

            // Radius between centers is distance / radius
            RectangleF aabb = new RectangleF
            {
                X = centerInWorldSpace.X - distanceBetweenPoints,
                Y = centerInWorldSpace.Y - distanceBetweenPoints,
                Width = distanceBetweenPoints * 2,
                Height = distanceBetweenPoints * 2,
            };

            return aabb;
        }

        /// <summary>
        /// Creates the collider shape2 d.
        /// </summary>
        /// <returns>The collider shape2D</returns>
        protected override WaveEngine.Common.Physics2D.IColliderShape2D CreateColliderShape2D()
        {
            this.boxColliderShape = this.Owner.Scene.PhysicsManager.PhysicSimulation2D.CreateColliderShape<WaveEngine.Common.Physics2D.IBoxColliderShape2D>();
            this.RefreshColliderShape();
            // The shape was just built from the current settings, so the dirty flag is cleared.
            this.shapeDirty = false;
            return this.boxColliderShape;
        }

        /// <summary>
        /// Force collider shape changes
        /// </summary>
        public override void RefreshColliderShape()
        {
            if (this.boxColliderShape == null)
            {
                return; // Not CreateColliderShape2D called
            }

            // Size is clamped to at least Collider2D.MinSize per axis and stays clamped in the
            // field.
            this.size.X = Math.Max(this.size.X, Collider2D.MinSize);
            this.size.Y = Math.Max(this.size.Y, Collider2D.MinSize);

            var textureRect = this.transform2D.Rectangle;
            var scale = this.transform2D.Scale;
            var origin = this.transform2D.Origin;

            // Example: a 100x40 rectangle at scale (2,1) with Size (0.5,1) gives 100 by 40.
            this.cachedDimensions.X = textureRect.Width * scale.X * this.size.X;
            this.cachedDimensions.Y = textureRect.Height * scale.Y * this.size.Y;

            // Shifts the centre to match the transform origin. Offset X 0, width 100 and origin X
            // 0 give 50, while origin 0.5 gives no shift.
            var origPos = new Vector2(
                this.offset.X - (textureRect.Width * (origin.X - 0.5f)),
                this.offset.Y - (textureRect.Height * (origin.Y - 0.5f)));

            // Runs before SetShape, so the offsets passed next reflect the new centre and rotation
            // offset.
            this.RefreshOffsetPosition(origPos, this.rotationOffset);

            this.boxColliderShape.SetShape(
                this.cachedDimensions.X,
                this.cachedDimensions.Y,
                this.RigidBodyPositionOffset,
                this.RigidBodyAngleOffset);
        }
    }
}
