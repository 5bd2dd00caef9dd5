/*
 * Copies one contact reported by the physics backend (the separation distance, the normal and the
 * point on each body) and pairs it with the two Collider3D components involved.
 */
using System.Runtime.CompilerServices;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Framework.Physics3D
{
    public struct ContactPoint3D
    {
        public float Distance;
        public Vector3 Normal;
        public Vector3 PositionOnThis;
        public Vector3 PositionOnOther;

        public Collider3D ThisCollider;
        public Collider3D OtherCollider;

        public ContactPoint3D(InternalContactPoint3D internalContact, Collider3D colliderA, Collider3D colliderB)
        {
            this.Distance = internalContact.Distance;
            this.Normal = internalContact.Normal;
            this.PositionOnThis = internalContact.PositionOnThis;
            this.PositionOnOther = internalContact.PositionOnOther;

            // Either collider is null when the shape's user data is not a Collider3D, because the
            // caller casts with as.
            this.ThisCollider = colliderA;
            this.OtherCollider = colliderB;
        }
    }
}
