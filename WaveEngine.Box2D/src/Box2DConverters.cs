using System;
using Box2D;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;

using b2Color = Box2D.b2Color;
using b2Shape = Box2D.b2Shape;

namespace WaveEngine.Box2D
{
    /// <summary>
    /// Contain extension methods to convert Wave data to Box2D data and viceversa.
    /// </summary>
    public static class Box2DConverters
    {
        /// <summary>
        /// Converts a Wave vector to a Box2D vector with scaling.
        /// </summary>
        /// <param name="waveVector">Wave vector.</param>
        /// <param name="scale">World unit conversion.</param>
        /// <returns>Box2D vector.</returns>
        public static b2Vec2 ToBox2D(this Vector2 waveVector, float scale)
        {
            // Divides by the scale. For example, with scale 100, (250, -50) becomes (2.5, -0.5). A
            // scale of zero gives Infinity or NaN rather than an exception.
            return new b2Vec2(waveVector.X / scale, waveVector.Y / scale);
        }

        /// <summary>
        /// Converts a Wave vector to a Box2D vector.
        /// </summary>
        /// <param name="waveVector">Wave vector.</param>
        /// <returns>Box2D vector.</returns>
        public static b2Vec2 ToBox2D(this Vector2 waveVector)
        {
            // Copies the components with no unit conversion.
            return new b2Vec2(waveVector.X, waveVector.Y);
        }

        /// <summary>
        /// Converts a Wave vector to a Box2D vector with scaling.
        /// </summary>
        /// <param name="waveVector">Wave vector.</param>
        /// <param name="scale">World unit conversion.</param>
        /// <param name="result">Output parameter for the Box2D vector.</param>
        public static void ToBox2D(this Vector2 waveVector, float scale, ref b2Vec2 result)
        {
            // Writes into the caller's vector instead of returning a new one. It divides by scale
            // like the returning overload.
            result.x = waveVector.X / scale;
            result.y = waveVector.Y / scale;
        }

        /// <summary>
        /// Converts a Wave vector to a Box2D vector.
        /// </summary>
        /// <param name="waveVector">Wave vector.</param>
        /// <param name="result">Output paramter for the Box2D vector.</param>
        public static void ToBox2D(this Vector2 waveVector, ref b2Vec2 result)
        {
            result.x = waveVector.X;
            result.y = waveVector.Y;
        }

        /// <summary>
        /// Converts a Box2D vector to a Wave vector with scaling.
        /// </summary>
        /// <param name="box2DVector">Box2D vector.</param>
        /// <param name="scale">World unit conversion.</param>
        /// <returns>Wave vector.</returns>
        public static Vector2 ToWave(this b2Vec2 box2DVector, float scale)
        {
            // Inverse of ToBox2D with the same scale. For example, with scale 100, (2.5, -0.5)
            // becomes (250, -50).
            return new Vector2(box2DVector.x * scale, box2DVector.y * scale);
        }

        /// <summary>
        /// Converts a Box2D vector to a Wave vector.
        /// </summary>
        /// <param name="box2DVector">Box2D vector.</param>
        /// <returns>Wave vector.</returns>
        public static Vector2 ToWave(this b2Vec2 box2DVector)
        {
            return new Vector2(box2DVector.x, box2DVector.y);
        }

        /// <summary>
        /// Converts a Box2D vector to a Wave vector with scaling.
        /// </summary>
        /// <param name="box2DVector">Box2D vector.</param>
        /// <param name="scale">World unit conversion.</param>
        /// <param name="result">Output parameter for the Wave vector.</param>
        public static void ToWave(this b2Vec2 box2DVector, float scale, out Vector2 result)
        {
            // Both components of the out parameter are assigned, as the compiler requires.
            result.X = box2DVector.x * scale;
            result.Y = box2DVector.y * scale;
        }

        /// <summary>
        /// Converts a Box2D vector to a Wave vector.
        /// </summary>
        /// <param name="box2DVector">Box2D vector.</param>
        /// <param name="result">Output parameter for the Wave vector.</param>
        public static void ToWave(this b2Vec2 box2DVector, ref Vector2 result)
        {
            result.X = box2DVector.x;
            result.Y = box2DVector.y;
        }

        /// <summary>
        /// Converts a Wave unit to a Box2D unit with scaling.
        /// </summary>
        /// <param name="waveUnit">Wave unit.</param>
        /// <param name="scale">World unit conversion.</param>
        /// <returns>Box2D unit.</returns>
        public static float ToBox2D(this float waveUnit, float scale)
        {
            // For example, with scale 100, 250 becomes 2.5.
            return waveUnit / scale;
        }

        /// <summary>
        /// Converts a Box2D unit to a Wave unit with scaling.
        /// </summary>
        /// <param name="b2Unit">Box2D unit.</param>
        /// <param name="scale">World unit conversion.</param>
        /// <returns>Wave unit.</returns>
        public static float ToWave(this float b2Unit, float scale)
        {
            // For example, with scale 100, 2.5 becomes 250.
            return b2Unit * scale;
        }

        /// <summary>
        /// Creates a copy of a Wave color.
        /// </summary>
        /// <param name="waveColor">Wave color.</param>
        /// <returns>Copied color.</returns>
        public static Color ToBox2D(this Color waveColor)
        {
            return new Color(waveColor.R, waveColor.G, waveColor.B, waveColor.A);
        }

        /// <summary>
        /// Converts a Box2D color to a Wave color.
        /// </summary>
        /// <param name="box2DColor">Box2D color.</param>
        /// <returns>Wave color.</returns>
        public static Color ToWave(this b2Color box2DColor)
        {
            // The channels are passed straight through with no range conversion.
            return new Color(box2DColor.r, box2DColor.g, box2DColor.b, box2DColor.a);
        }

        /// <summary>
        /// Converts a Box2D shape type to Wave shape type.
        /// </summary>
        /// <param name="b2ShapeType">Box2D shape type.</param>
        /// <returns>Wave shape type.</returns>
        public static ColliderShapeType2D ToWave(this b2Shape.Type b2ShapeType)
        {
            // Any type without a case falls back to Polygon.
            switch (b2ShapeType)
            {
                case b2Shape.Type.e_circle:
                    return ColliderShapeType2D.Circle;
                case b2Shape.Type.e_edge:
                    return ColliderShapeType2D.Edge;
                case b2Shape.Type.e_polygon:
                    return ColliderShapeType2D.Polygon;
                case b2Shape.Type.e_chain:
                    return ColliderShapeType2D.Chain;
                default:
                    return ColliderShapeType2D.Polygon;
            }
        }

        /// <summary>
        /// Converts a Wave shape type to Box2D shape type.
        /// </summary>
        /// <param name="shapeType">Wave shape type.</param>
        /// <returns>Box2D shape type.</returns>
        public static b2Shape.Type ToBox2D(this ColliderShapeType2D shapeType)
        {
            // Any value without a case falls back to e_polygon.
            switch (shapeType)
            {
                case ColliderShapeType2D.Circle:
                    return b2Shape.Type.e_circle;
                case ColliderShapeType2D.Edge:
                    return b2Shape.Type.e_edge;
                case ColliderShapeType2D.Polygon:
                    return b2Shape.Type.e_polygon;
                case ColliderShapeType2D.Chain:
                    return b2Shape.Type.e_chain;
                default:
                    return b2Shape.Type.e_polygon;
            }
        }

        public static void SetFromWave(this b2Transform transform, ref Vector2 position, float angle, float worldScale)
        {
            // The position is divided by worldScale, while the angle is passed through unscaled.
            transform.p.x = position.X.ToBox2D(worldScale);
            transform.p.y = position.Y.ToBox2D(worldScale);
            transform.q.Set(angle);
        }

        public static void SetFromWave(this b2AABB aabb, ref RectangleF rectangle, float worldScale)
        {
            // Left and Top go to the lower bound, and Right and Bottom to the upper bound, each
            // divided by worldScale.
            aabb.lowerBound.x = rectangle.Left / worldScale;
            aabb.lowerBound.y = rectangle.Top / worldScale;
            aabb.upperBound.x = rectangle.Right / worldScale;
            aabb.upperBound.y = rectangle.Bottom / worldScale;
        }

        public static RigidBodyMassData2D ToWave(this b2MassData b2Data, float worldScale)
        {
            return new RigidBodyMassData2D()
            {
                Center = b2Data.center.ToWave(worldScale),
                I = b2Data.I,
                Mass = b2Data.mass
            };
        }

        public static void ToWave(this b2MassData b2Data, float worldScale, out RigidBodyMassData2D waveMassData)
        {
            // The center is written straight into the out structure, so no temporary vector is
            // made.
            b2Data.center.ToWave(worldScale, out waveMassData.Center);
            waveMassData.I = b2Data.I;
            waveMassData.Mass = b2Data.mass;
        }

        public static b2MassData ToBox2D(this RigidBodyMassData2D waveMassData, float worldScale)
        {
            // Inverse of ToWave: only the center is divided by worldScale.
            return new b2MassData()
            {
                center = waveMassData.Center.ToBox2D(worldScale),
                I = waveMassData.I,
                mass = waveMassData.Mass
            };
        }
    }
}
