/*
 * Base of the 2D shapes. Type names the kind, and each test method takes the shape's position and
 * angle along with a point, a rectangle or a second shape placed by its own position and angle.
 */
using System;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics2D
{
    public interface IColliderShape2D
    {
        float Radius { get; set; }

        ColliderShapeType2D Type { get; }

        int ChildCount { get; }

        object InternalShape { get; }

        bool TestPoint(ref Vector2 point, ref Vector2 shapePosition, float shapeAngle);

        bool TestRectangle(ref RectangleF rectangle, ref Vector2 shapePosition, float shapeAngle);

        bool TestShape(Vector2 positionA, float angleA, IColliderShape2D shapeB, Vector2 positionB, float angleB);
    }
}
