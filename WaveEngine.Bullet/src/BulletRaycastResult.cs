/*
 * Holds one ray hit: the native body pointer, shape part and triangle index, the hit fraction
 * along the ray, and the hit point and normal.
 */
using System;
using BulletSharp;
using WaveEngine.Common.Math;


namespace WaveEngine.Bullet
{
    public struct BulletRaycastResult
    {
        public readonly IntPtr Body;
        public readonly int ShapePart;
        public readonly int TriangleIndex;
        public readonly float HitFraction;
        public readonly Vector3 Point;
        public readonly Vector3 Normal;
    }
}
