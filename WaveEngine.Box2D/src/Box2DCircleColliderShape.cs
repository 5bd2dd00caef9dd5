/*
 * Wraps a native Box2D circle shape and keeps its radius and centre in engine units. Whenever
 * either value changes, BaseRefreshShape pushes it into the native shape, converting it with the
 * simulation's WorldScale.
 */
using Box2D;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Box2D
{
    public class Box2DCircleColliderShape : Box2DColliderShape<b2CircleShape>, ICircleColliderShape2D
    {
        Vector2 position;

        public Vector2 Position
        {
            get
            {
                return position;
            }

            set
            {
                position = value;
                // Each assignment refreshes the native shape at once. SetShape avoids a second
                // refresh when the radius changes together with the position.
                this.BaseRefreshShape();
            }
        }

        public override ColliderShapeType2D Type
        {
            get { return ColliderShapeType2D.Circle; }
        }

        public Box2DCircleColliderShape(Box2DSimulation simulation)
            : base(simulation)
        {
            // The native shape exists from construction onward, so RefreshShape always has an
            // object to write into.
            this.Shape = new b2CircleShape();
        }

        /// <summary>
        /// Both values are converted to Box2D units using the simulation's WorldScale.
        /// </summary>
        protected override void RefreshShape()
        {
            this.Shape.m_radius = this.radius.ToBox2D(this.simulation.WorldScale);
            this.Shape.m_p = this.position.ToBox2D(this.simulation.WorldScale);
        }

        /// <summary>
        /// Assigns both fields before refreshing, so OnShapeChanged fires once rather than twice.
        /// </summary>
        public void SetShape(float radius, Vector2 position)
        {
            this.radius = radius;
            this.position = position;
            this.BaseRefreshShape();
        }

        public override void Dispose()
        {
            this.DestroyShape();
        }
    }
}
