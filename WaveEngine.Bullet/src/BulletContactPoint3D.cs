/*
 * Holds one contact between two bodies: native body pointers, the part and index ids for each
 * side, and the contact data.
 */
using System;
using BulletSharp;
using WaveEngine.Common.Physics3D;


namespace WaveEngine.Bullet
{
    public struct BulletContactPoint3D
    {
        public readonly IntPtr BodyA;
        public readonly IntPtr BodyB;
        public readonly int PartIdA;
        public readonly int PartIdB;
        public readonly int IndexA;
        public readonly int IndexB;
        public InternalContactPoint3D ContactPoint3D;
    }
}
