/*
 * Collects every contact of a step into one record for the pair of bodies given by the first
 * contact, without firing any events.
 */
using System.Collections.Generic;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Framework.Physics3D
{
    public class SimpleCollisionInfoStore3D : ICollisionInfoStore3D
    {
        public CollisionInfo3D CollisionInfo;

        public IEnumerable<CollisionInfo3D> Collisions
        {
            get
            {
                // Yields one item, which is null when no contact was added since
                // BeginContactProcess.
                yield return this.CollisionInfo;
            }
        }

        public bool ProcessCollision
        {
            get
            {
                // Always false, unlike CollisionInfoStore3D, which asks the body.
                return false;
            }
        }

        public void AddContact(IPhysicBody3D bodyA, IColliderShape3D colliderA, IPhysicBody3D bodyB, IColliderShape3D colliderB, ref InternalContactPoint3D internalContact)
        {
            if (this.CollisionInfo == null)
            {
                var physicA = bodyA.UserData as PhysicBody3D;
                var physicB = bodyB.UserData as PhysicBody3D;
                // Later contacts join this record even if they come from other body pairs.
                this.CollisionInfo = new CollisionInfo3D(physicA, physicB);
            }

            var contactPoint = new ContactPoint3D(internalContact, colliderA.UserData as Collider3D, colliderB.UserData as Collider3D);
            this.CollisionInfo.Contacts.Add(contactPoint);
        }

        public void BeginContactProcess()
        {
            // Discards the previous step's record rather than resetting it.
            this.CollisionInfo = null;
        }

        public void EndContactProcess(bool fireEvents)
        {
        }
    }
}
