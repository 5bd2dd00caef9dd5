/*
 * Generic base for a collider shape backed by one Box2D shape of type T. The Radius setter keeps
 * the engine-unit value and writes the native radius divided by the simulation's WorldScale. The
 * point, rectangle and shape tests pass this wrapper to the simulation's CollideHelper.
 * DestroyShape releases the native shape, and GetAllShapes returns it as a one-element array.
 */
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Box2D
{
    public abstract class Box2DColliderShape<T> : Box2DColliderShape
        where T : global::Box2D.b2Shape
    {
        /// <summary>
        /// The native shape; subclasses create it in their constructors and DestroyShape disposes
        /// it and sets it to null.
        /// </summary>
        internal T Shape;
        /// <summary>
        /// Kept in engine units so the getter returns exactly what was set, independent of
        /// WorldScale.
        /// </summary>
        protected float radius;

        /// <inheritdoc/>
        public override float Radius
        {
            get => this.radius;
            set
            {
                this.radius = value;
                // Radius 50 with WorldScale 100 stores 0.5 in the native shape; the refresh
                // follows only after both fields are updated.
                this.Shape.m_radius = value / this.simulation.WorldScale;
                this.BaseRefreshShape();
            }
        }

        /// <inheritdoc/>
        public override int ChildCount => this.Shape.GetChildCount();

        /// <inheritdoc/>
        public override object InternalShape => this.Shape;

        public Box2DColliderShape(Box2DSimulation simulation)
            : base(simulation)
        {
        }

        /// <inheritdoc/>
        public override bool TestPoint(ref Vector2 point, ref Vector2 shapePosition, float shapeAngle)
        {
            return this.simulation.CollideHelper.TestPoint(this, ref point, ref shapePosition, shapeAngle);
        }

        /// <inheritdoc/>
        public override bool TestRectangle(ref RectangleF rectangle, ref Vector2 shapePosition, float shapeAngle)
        {
            return this.simulation.CollideHelper.TestRectangle(this, ref rectangle, ref shapePosition, shapeAngle);
        }

        /// <inheritdoc/>
        public override bool TestShape(Vector2 positionA, float angleA, IColliderShape2D shapeB, Vector2 positionB, float angleB)
        {
            // The `as` cast gives null when shapeB is not a Box2D shape, and that null is what the
            // helper receives.
            return this.simulation.CollideHelper.TestShapeCollide(this, positionA, angleA, shapeB as Box2DColliderShape, positionB, angleB);
        }

        protected void DestroyShape()
        {
            // The null check and the reset afterwards make a second call do nothing instead of
            // disposing the same native shape twice.
            if (this.Shape != null)
            {
                this.Shape.Dispose();
                this.Shape = null;
            }
        }

        internal override global::Box2D.b2Shape[] GetAllShapes()
        {
            // Shapes made of several native pieces override this; the polygon shape returns its
            // convex parts instead.
            return new global::Box2D.b2Shape[] { this.Shape };
        }
    }
}
