// Stand-in for the Box2D engine's math types (b2Vec2, b2Rot, b2Transform, b2AABB, b2Color,
// b2MassData) as the native Box2D binding exposes them to WaveEngine.Box2D. Plain managed
// values; no native library behind them.
using System;

namespace Box2D
{
    /// <summary>
    /// A 2D column vector.
    /// </summary>
    public struct b2Vec2
    {
        public float x;
        public float y;

        public b2Vec2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>
    /// A rotation, kept as sine and cosine of its angle.
    /// </summary>
    public struct b2Rot
    {
        internal float s;
        internal float c;

        /// <summary>
        /// Sets the rotation from an angle in radians.
        /// </summary>
        public void Set(float angle)
        {
            this.s = (float)Math.Sin(angle);
            this.c = (float)Math.Cos(angle);
        }

        /// <summary>
        /// Gets the angle in radians, in [-pi, pi].
        /// </summary>
        public float GetAngle()
        {
            return (float)Math.Atan2(this.s, this.c);
        }
    }

    /// <summary>
    /// A translation and a rotation.
    /// </summary>
    public class b2Transform
    {
        public b2Vec2 p;
        public b2Rot q;

        public b2Transform()
        {
            this.q.c = 1;
        }

        internal b2Transform(b2Vec2 position, float angle)
        {
            this.p = position;
            this.q.Set(angle);
        }
    }

    /// <summary>
    /// An axis-aligned bounding box.
    /// </summary>
    public class b2AABB
    {
        public b2Vec2 lowerBound;
        public b2Vec2 upperBound;

        /// <summary>
        /// Gets whether this box fully encloses the other one.
        /// </summary>
        public bool Contains(b2AABB aabb)
        {
            return this.lowerBound.x <= aabb.lowerBound.x
                && this.lowerBound.y <= aabb.lowerBound.y
                && aabb.upperBound.x <= this.upperBound.x
                && aabb.upperBound.y <= this.upperBound.y;
        }

        internal bool Overlaps(b2AABB other)
        {
            return !(other.lowerBound.x > this.upperBound.x || other.lowerBound.y > this.upperBound.y
                || this.lowerBound.x > other.upperBound.x || this.lowerBound.y > other.upperBound.y);
        }
    }

    /// <summary>
    /// An RGBA color with channels in [0, 1].
    /// </summary>
    public struct b2Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public b2Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    /// <summary>
    /// Mass, center of mass (body-local) and rotational inertia about the body origin.
    /// </summary>
    public class b2MassData
    {
        public float mass;
        public b2Vec2 center;
        public float I;
    }

    /// <summary>
    /// Vector and transform arithmetic used inside the stand-in.
    /// </summary>
    internal static class b2MathUtil
    {
        public static b2Vec2 Add(b2Vec2 a, b2Vec2 b) => new b2Vec2(a.x + b.x, a.y + b.y);

        public static b2Vec2 Sub(b2Vec2 a, b2Vec2 b) => new b2Vec2(a.x - b.x, a.y - b.y);

        public static b2Vec2 Mul(float s, b2Vec2 v) => new b2Vec2(s * v.x, s * v.y);

        public static float Dot(b2Vec2 a, b2Vec2 b) => (a.x * b.x) + (a.y * b.y);

        public static float Cross(b2Vec2 a, b2Vec2 b) => (a.x * b.y) - (a.y * b.x);

        /// <summary>
        /// Cross product of a scalar (angular velocity) and a vector.
        /// </summary>
        public static b2Vec2 Cross(float s, b2Vec2 v) => new b2Vec2(-s * v.y, s * v.x);

        public static float Length(b2Vec2 v) => (float)Math.Sqrt((v.x * v.x) + (v.y * v.y));

        public static float DistanceSquared(b2Vec2 a, b2Vec2 b)
        {
            float dx = a.x - b.x;
            float dy = a.y - b.y;
            return (dx * dx) + (dy * dy);
        }

        public static b2Vec2 Normalize(b2Vec2 v)
        {
            float length = Length(v);
            return length > float.Epsilon ? new b2Vec2(v.x / length, v.y / length) : new b2Vec2(0, 0);
        }

        /// <summary>
        /// Rotates a vector.
        /// </summary>
        public static b2Vec2 Rotate(b2Rot q, b2Vec2 v) => new b2Vec2((q.c * v.x) - (q.s * v.y), (q.s * v.x) + (q.c * v.y));

        /// <summary>
        /// Rotates a vector by the inverse rotation.
        /// </summary>
        public static b2Vec2 InvRotate(b2Rot q, b2Vec2 v) => new b2Vec2((q.c * v.x) + (q.s * v.y), (-q.s * v.x) + (q.c * v.y));

        /// <summary>
        /// Local point to world point.
        /// </summary>
        public static b2Vec2 Mul(b2Transform t, b2Vec2 v) => Add(Rotate(t.q, v), t.p);

        /// <summary>
        /// World point to local point.
        /// </summary>
        public static b2Vec2 InvMul(b2Transform t, b2Vec2 v) => InvRotate(t.q, Sub(v, t.p));
    }
}
