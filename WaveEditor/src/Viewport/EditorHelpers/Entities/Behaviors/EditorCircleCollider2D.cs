using System;

using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;

namespace WaveEditor.Viewport.EditorHelpers.Entities.Behaviors
{
    /// <summary>
    /// Circle Collider behavior (designed for entity picking on the viewport)
    /// </summary>
    public class EditorCircleCollider2D : Behavior
    {
        /// <summary>
        /// The instances
        /// </summary>
        private static int instances;

        /// <summary>
        /// The origin 2D relative to the screen origin
        /// </summary>
        protected internal Vector2 ShapeCenter;

        /// <summary>
        /// The position
        /// </summary>
        private Vector2 position, internalCenter, originToCenter;

        /// <summary>
        /// The internal radio
        /// </summary>
        private float internalRadio;

        /// <summary>
        /// The radius
        /// </summary>
        private float radius;

        #region Properties

        /// <summary>
        /// The center
        /// </summary>
        public Vector2 CircleCenter
        {
            get { return this.internalCenter; }
        }

        /// <summary>
        /// The Radius
        /// </summary>
        public float CircleRadius
        {
            // Uses the same value as Contain: internalRadio is already half the larger scaled
            // side, and the extra factor of 2 cancels the default Radius of 0.5, which gives a
            // circle whose radius is half the larger side.
            get { return this.internalRadio * this.radius * 2; }
        }

        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        /// <value>
        /// The radius.
        /// </value>
        public float Radius
        {
            get { return this.radius; }
            set { this.radius = value; }
        }

        /// <summary>
        /// Gets the transform View.
        /// </summary>
        [RequiredComponent]
        public Transform2D Transform2D { get; set; }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorCircleCollider2D" /> class.
        /// </summary>
        public EditorCircleCollider2D() : base("CircleCollider" + (instances++), FamilyType.Math)
        {
        }

        /// <summary>
        /// Set default values
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();

            this.radius = 0.5f;
            this.ShapeCenter = Vector2.Zero;
        }

        /// <summary>
        /// Check if contain the specified point
        /// </summary>
        /// <param name="point">The specified 2D point</param>
        /// <returns>True if the poin is contained.</returns>
        public bool Contain(Vector2 point)
        {
            Vector2 circlePosition = this.internalCenter;
            float circleRadius = this.internalRadio * this.radius * 2;

            // The comparison is strict, so a point exactly on the edge is not contained.
            return (Vector2.Distance(point, circlePosition) < circleRadius);
        }

        /// <summary>
        /// Update the component action.
        /// </summary>
        /// <param name="gameTime">The frame game time.</param>
        protected override void Update(TimeSpan gameTime)
        {
            float xScale = this.Transform2D.XScale;
            float yScale = this.Transform2D.YScale;
            float x = this.Transform2D.Rectangle.Width * xScale;
            float y = this.Transform2D.Rectangle.Height * yScale;
            // The larger scaled side is used, so for a non-square rectangle the circle covers the
            // whole shorter side; for example, 100×40 at a scale of 1 gives 50.
            this.internalRadio = MathHelper.Max(x, y) / 2.0f;

            this.position.X = this.Transform2D.Rectangle.X + this.Transform2D.X + this.ShapeCenter.X;
            this.position.Y = this.Transform2D.Rectangle.Y + this.Transform2D.Y + this.ShapeCenter.Y;

            // Moves from the origin point to the rectangle's middle; with an origin of (0,0) and a
            // width of 100 this adds 50, and with an origin of (0.5,0.5) it adds nothing.
            // The offset is then turned by the entity's rotation.
            float offsetX = (0.5f - this.Transform2D.Origin.X) * x;
            float offsetY = (0.5f - this.Transform2D.Origin.Y) * y;
            float cos = (float)Math.Cos(this.Transform2D.Rotation);
            float sin = (float)Math.Sin(this.Transform2D.Rotation);
            this.originToCenter.X = (offsetX * cos) - (offsetY * sin);
            this.originToCenter.Y = (offsetX * sin) + (offsetY * cos);

            this.internalCenter.X = this.position.X + this.originToCenter.X;
            this.internalCenter.Y = this.position.Y + this.originToCenter.Y;
        }
    }
}
