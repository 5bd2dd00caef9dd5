/*
 * Defines the shared base for 2D collider shapes that are made of one or more native Box2D shapes.
 * A subclass rebuilds its native shapes in RefreshShape and exposes them through GetAllShapes.
 * After changing its geometry it calls BaseRefreshShape, which raises OnShapeChanged so that
 * fixtures using the shape can rebuild.
 */
using System;
using Box2D;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Box2D
{
    public abstract class Box2DColliderShape : IColliderShape2D
    {
        protected Box2DSimulation simulation;

        public abstract ColliderShapeType2D Type
        {
            get;
        }

        public abstract float Radius
        {
            get;
            set;
        }

        public abstract int ChildCount
        {
            get;
        }

        public abstract object InternalShape
        {
            get;
        }

        /// <summary>
        /// Raised only from BaseRefreshShape, after RefreshShape has run, with null event
        /// arguments.
        /// </summary>
        internal event EventHandler OnShapeChanged;

        public Box2DColliderShape(Box2DSimulation simulation)
        {
            this.simulation = simulation;
        }

        public abstract bool TestPoint(ref Vector2 point, ref Vector2 shapePosition, float shapeAngle);

        public abstract bool TestRectangle(ref RectangleF rectangle, ref Vector2 shapePosition, float shapeAngle);

        public abstract bool TestShape(Vector2 positionA, float angleA, IColliderShape2D shapeB, Vector2 positionB, float angleB);

        public virtual void Dispose()
        {
        }

        protected abstract void RefreshShape();

        /// <summary>
        /// Box2DFixture creates one native fixture per entry in this array and skips null entries;
        /// a null or empty array yields no fixtures.
        /// </summary>
        internal abstract b2Shape[] GetAllShapes();

        /// <summary>
        /// RefreshShape runs before the event, so listeners that call GetAllShapes in their handler
        /// already see the rebuilt native shapes.
        /// </summary>
        protected void BaseRefreshShape()
        {
            this.RefreshShape();
            if (this.OnShapeChanged != null)
            {
                this.OnShapeChanged(this, null);
            }
        }
    }
}
