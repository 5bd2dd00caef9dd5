/*
 * Rectangle collider backed by one Box2D polygon shape. Width, height, center and angle are kept
 * in engine units, and changing any of them, or calling SetShape, triggers the base refresh.
 * RefreshShape rebuilds the polygon as a box from the stored fields.
 */
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Box2D
{
    public class Box2DRectangleColliderShape : Box2DColliderShape<global::Box2D.b2PolygonShape>, IBoxColliderShape2D
    {
        private float width;
        private float height;
        private Vector2 center;
        private float angle;

        public float Width
        {
            get => this.width;

            set
            {
                this.width = value;
                this.BaseRefreshShape();
            }
        }

        public float Height
        {
            get => this.height;

            set
            {
                this.height = value;
                this.BaseRefreshShape();
            }
        }

        public Vector2 Center
        {
            get => this.center;

            set
            {
                this.center = value;
                this.BaseRefreshShape();
            }
        }

        public float Angle
        {
            get => this.angle;

            set
            {
                this.angle = value;
                this.BaseRefreshShape();
            }
        }

        public override ColliderShapeType2D Type => ColliderShapeType2D.Rectangle;

        /// <summary>
        /// Radius 0 is set on the polygon at construction, and the box size comes only from width
        /// and height.
        /// </summary>
        public Box2DRectangleColliderShape(Box2DSimulation simulation)
            : base(simulation)
        {
            this.Shape = new global::Box2D.b2PolygonShape()
            {
                m_radius = 0,
            };
        }

        public void SetShape(float width, float height)
        {
            this.SetShape(width, height, Vector2.Zero, 0);
        }

        /// <summary>
        /// Assigns all four fields before one refresh, where setting the four properties one by one
        /// would refresh four times.
        /// </summary>
        public void SetShape(float width, float height, Vector2 center, float angle)
        {
            this.width = width;
            this.height = height;
            this.center = center;
            this.angle = angle;

            this.BaseRefreshShape();
        }

        public override void Dispose()
        {
            this.DestroyShape();
        }

        protected override void RefreshShape()
        {
            // SetAsBox takes half extents, so the converted sizes are halved: a box 4 Box2D units
            // wide gets a half-width of 2. An unrotated, uncentred box uses the plain overload.
            if (this.angle == 0 && this.center == Vector2.Zero)
            {
                this.Shape.SetAsBox(Box2DConverters.ToBox2D(this.width, this.simulation.WorldScale) / 2, Box2DConverters.ToBox2D(this.height, this.simulation.WorldScale) / 2);
            }
            else
            {
                // The center is converted with WorldScale, but the angle is passed to Box2D
                // unchanged.
                this.Shape.SetAsBox(
                    Box2DConverters.ToBox2D(this.width, this.simulation.WorldScale) / 2,
                    Box2DConverters.ToBox2D(this.height, this.simulation.WorldScale) / 2,
                    Box2DConverters.ToBox2D(this.center, this.simulation.WorldScale),
                    this.angle);
            }
        }
    }
}
