/*
 * Tracks the contact points between one body and another across simulation steps, with a state
 * saying whether the pair is new, still touching or has stopped touching.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace WaveEngine.Framework.Physics3D
{
    public class CollisionInfo3D
    {
        public CollisionInfo3DState State { get; set; }

        public PhysicBody3D ThisBody { get; private set; }

        public PhysicBody3D OtherBody { get; private set; }
        public List<ContactPoint3D> Contacts { get; private set; }

        public CollisionInfo3D(PhysicBody3D bodyA, PhysicBody3D bodyB)
        {
            this.ThisBody = bodyA;
            this.OtherBody = bodyB;
            this.Contacts = new List<ContactPoint3D>();
            this.State = CollisionInfo3DState.New;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Reset()
        {
            // Marks a pair seen before as Updated and empties its contacts, so the current step
            // refills them.
            this.State = CollisionInfo3DState.Updated;
            this.Contacts.Clear();
        }
    }
}
