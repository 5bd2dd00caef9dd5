/*
 * Provides a circular 2D collider whose world radius comes from the owner's transform rectangle
 * and scale, multiplied by the Radius factor. CreateColliderShape2D gets a circle shape from the
 * scene's 2D physics simulation. RefreshColliderShape then computes the world radius and center
 * offset and pushes them into that shape. The cached world radius feeds the debug circle and both
 * bounding-box methods, so they reflect the last refresh rather than the current Radius.
 */
using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;
using WaveEngine.Framework.Graphics;

namespace WaveEngine.Framework.Physics2D
{
    /// <summary>
    /// Circle Collider
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    [AllowMultipleInstances]
    public class CircleCollider2D : Collider2D
    {
        /// <summary>
        /// Shared across all instances; each constructor takes the current value and then
        /// increments it, giving names such as CircleCollider0 and CircleCollider1.
        /// </summary>
        private static int instances = 0;

        private ICircleColliderShape2D circleShape;

        private float radius;
        /// <summary>
        /// Radius in world units as computed by RefreshColliderShape; it stays zero until the first
        /// refresh.
        /// </summary>
        private float cachedRadiusWorldSpace;

        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        /// <value>The radius.</value>
        [DataMember]
        [RenderPropertyAsFInput(MinLimit = 0, MaxLimit = float.MaxValue)]
        public float Radius
        {
            get
            {
                return this.radius;
            }

            set
            {
                // Values below MinSize are raised to MinSize. The flag records that the shape no
                // longer matches the radius, and CreateColliderShape2D clears it after a refresh.
                this.radius = Math.Max(value, MinSize);
                this.shapeDirty = true;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CircleCollider2D" /> class.
        /// </summary>
        public CircleCollider2D()
            : base("CircleCollider" + instances++)
        {
        }

        /// <summary>
        /// Defines the default values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();            
            this.radius = 1;
            this.lineColor = Color.Red;
        }

        /// <summary>
        /// Override this method in order to initialize the instance of the class.
        /// This method is invoked one time only and before the first call to the method Update().
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        public override void DrawDebugLines(LineBatch2D lineBatch)
        {
            if (lineBatch == null)
            {
                throw new ArgumentNullException("lineBatch2D cannot be null.");
            }

            this.CheckShape();

            // The debug circle is drawn only when no rigid body is attached; its center adds the
            // rigid-body offset to the transform position.
            if (this.rigidBody == null)
            {
                var center = this.RigidBodyPositionOffset + this.UsedTransform.Position;
                lineBatch.DrawCircle(ref center, this.cachedRadiusWorldSpace, ref this.lineColor, this.UsedTransform.DrawOrder);
            }
        }

        /// <summary>
        /// Gets the AABB of the collider.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <returns>An rectangle with the AABB.</returns>
        protected override RectangleF GetAABBInScreenSpace(Camera2D camera)
        {
            var center = this.GetCenterInWorldSpace();
            // A point one world radius above the center. Projecting both points and measuring
            // their distance gives the radius in screen space; for example, projections 16 apart
            // yield a 32 by 32 square around the projected center.
            var edge = new Vector3(center.X, center.Y + this.cachedRadiusWorldSpace, center.Z);

            Vector3 screenCoordinates;
            camera.Project(ref center, out screenCoordinates);

            Vector3 edgeCoordinates;
            camera.Project(ref edge, out edgeCoordinates);

            var screenRadio = (screenCoordinates - edgeCoordinates).Length();
            var rectangle = new RectangleF()
            {
                X = screenCoordinates.X - screenRadio,
                Y = screenCoordinates.Y - screenRadio,
                Width = screenRadio * 2,
                Height = screenRadio * 2
            };
            return rectangle;
        }

        /// <summary>
        /// Gets the AABB of the collider in screen space.
        /// </summary>
        /// <returns>The AABB of the collider in screen space.</returns>
        protected override RectangleF GetAABBInScreenSpace()
        {
            // Builds the square directly from the world-space center and the cached world radius,
            // with no camera projection.
            var center = this.GetCenterInWorldSpace();
            var rectangle = new RectangleF()
            {
                X = center.X - this.cachedRadiusWorldSpace,
                Y = center.Y - this.cachedRadiusWorldSpace,
                Width = this.cachedRadiusWorldSpace * 2,
                Height = this.cachedRadiusWorldSpace * 2
            };
            return rectangle;
        }

        protected override IColliderShape2D CreateColliderShape2D()
        {
            this.circleShape = this.Owner.Scene.PhysicsManager.PhysicSimulation2D.CreateColliderShape<ICircleColliderShape2D>();
            // The shape is sized before it is returned, so the dirty flag can be cleared here.
            this.RefreshColliderShape();
            this.shapeDirty = false;

            return this.circleShape;
        }

        public override void RefreshColliderShape()
        {
            // There is nothing to update until CreateColliderShape2D has created the shape and a
            // transform is available.
            if (this.circleShape == null || this.transform2D == null)
            {
                return;
            }

            this.radius = Math.Max(this.radius, MinSize);

            var rectangle = this.transform2D.Rectangle;
            var scale = this.transform2D.Scale;
            var origin = this.transform2D.Origin;

            // Radius acts as a factor on the transform rectangle: a 64 by 32 rectangle at scale
            // (1,1) with Radius 1 gives dimensions (64, 32).
            this.cachedDimensions.X = rectangle.Width * scale.X * this.radius;
            this.cachedDimensions.Y = rectangle.Height * scale.Y * this.radius;

            // Moves the center from the origin to the rectangle's middle plus the user offset.
            // With origin (0,0) and width 64, X becomes offset.X + 32; with origin (0.5,0.5), only
            // the offset remains.
            var helper = new Vector2(this.offset.X - (rectangle.Width * (origin.X - 0.5f)), this.offset.Y - (rectangle.Height * (origin.Y - 0.5f)));
            this.RefreshOffsetPosition(helper, 0);
            // The larger dimension is the diameter, so the 64 by 32 example gets a world radius of
            // 32.
            this.cachedRadiusWorldSpace = Math.Max(this.cachedDimensions.X, this.cachedDimensions.Y) / 2;
            this.circleShape.SetShape(this.cachedRadiusWorldSpace, this.RigidBodyPositionOffset);
        }
    }
}
