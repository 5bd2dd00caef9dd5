/*
 * Keeps one collision record per other body for a single body, and turns the contacts reported in
 * each step into begin, update and end events. The code expects BeginContactProcess, then the
 * step's AddContact calls, then EndContactProcess. BeginContactProcess resets every record to
 * Updated with no contacts. AddContact refills existing records or creates new ones.
 * EndContactProcess retires records that are still empty.
 */
using System.Collections.Generic;
using System.Linq;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Framework.Physics3D
{
    public class CollisionInfoStore3D : ICollisionInfoStore3D
    {
        private PhysicBody3D physicBody;
        private Dictionary<PhysicBody3D, CollisionInfo3D> collisionDictionary;

        public IEnumerable<CollisionInfo3D> Collisions
        {
            get
            {
                return this.collisionDictionary.Values;
            }
        }

        public bool ProcessCollision
        {
            get
            {
                return this.physicBody.ProcessCollision;
            }
        }

        public CollisionInfoStore3D(PhysicBody3D physicBody)
        {
            this.physicBody = physicBody;
            this.collisionDictionary = new Dictionary<PhysicBody3D, CollisionInfo3D>();
        }

        public void AddContact(IPhysicBody3D bodyA, IColliderShape3D colliderA, IPhysicBody3D bodyB, IColliderShape3D colliderB, ref InternalContactPoint3D internalContact)
        {
            // Records are keyed by the other body taken from bodyB's user data, so that must be a
            // PhysicBody3D; a null key makes the dictionary throw.
            var other = bodyB.UserData as PhysicBody3D;
            CollisionInfo3D collisionInfo;
            if (!this.collisionDictionary.TryGetValue(other, out collisionInfo))
            {
                collisionInfo = new CollisionInfo3D(this.physicBody, other);
                this.collisionDictionary.Add(other, collisionInfo);
            }

            var contactPoint = new ContactPoint3D(internalContact, colliderA.UserData as Collider3D, colliderB.UserData as Collider3D);
            collisionInfo.Contacts.Add(contactPoint);
        }

        public void BeginContactProcess()
        {
            foreach (var collision in this.collisionDictionary.Values)
            {
                collision.Reset();
            }
        }

        public void EndContactProcess(bool fireEvents)
        {
            // Walks by index from the end, because records are removed inside the loop.
            for (int i = this.collisionDictionary.Values.Count - 1; i >= 0; i--)
            {
                var pair = this.collisionDictionary.ElementAt(i);
                // Example: a record that had two contacts last step but got none this step is
                // marked Deleted. Without events it is dropped silently; with events it raises the
                // end event and is then removed.
                if (pair.Value.Contacts.Count == 0)
                {
                    pair.Value.State = CollisionInfo3DState.Deleted;
                    if (!fireEvents)
                    {
                        this.collisionDictionary.Remove(pair.Key);
                    }
                }

                // A record created this step is still New and raises the begin event. When events
                // are off, it is reset to Updated next step and never raises one.
                if (fireEvents)
                {
                    switch (pair.Value.State)
                    {
                        case CollisionInfo3DState.New:
                            this.physicBody.FireBeginCollision(pair.Value);
                            break;

                        case CollisionInfo3DState.Updated:
                            this.physicBody.FireUpdateCollision(pair.Value);
                            break;

                        case CollisionInfo3DState.Deleted:
                            this.physicBody.FireEndCollision(pair.Value);
                            this.collisionDictionary.Remove(pair.Key);
                            break;
                    }
                }
            }
        }
    }
}
