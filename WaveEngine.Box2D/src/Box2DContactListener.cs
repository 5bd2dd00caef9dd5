/*
 * Receives Box2D's begin and end contact callbacks as raw pointers and turns them into engine
 * notifications. Each pointer is mapped to its Box2DContact through the simulation's ContactCache.
 * Fixture A, then fixture B, is notified when it is a Box2DFixture, and the matching public event
 * is raised last. If the cache returns no contact for a pointer, nothing is notified or raised.
 */
using System;
using System.Collections.Generic;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Box2D
{
    internal class Box2DContactListener : global::Box2D.b2RawContactListener
    {
        private Box2DSimulation simulation;
        private List<IntPtr> itemsToRemove;

        public event ContactDelegate BeginCollision;

        public event ContactDelegate EndCollision;

        public Box2DContactListener(Box2DSimulation simulation)
        {
            this.simulation = simulation;
            this.itemsToRemove = new List<IntPtr>();
        }

        /// <inheritdoc />
        public override void BeginContact(IntPtr contactPtr)
        {
            // Wrappers come from the cache rather than being created here, so handlers may receive
            // the same Box2DContact object across callbacks for one pointer.
            Box2DContact contact = this.simulation.ContactCache.GetItem(contactPtr);
            if (contact != null)
            {
                if (contact.FixtureA != null)
                {
                    contact.FixtureA.NotifyBeginContact(contact);
                }

                if (contact.FixtureB != null)
                {
                    contact.FixtureB.NotifyBeginContact(contact);
                }

                // Fixture-level notifications always run before the event handlers see the
                // contact.
                if (this.BeginCollision != null)
                {
                    this.BeginCollision(contact);
                }
            }
        }

        /// <inheritdoc />
        public override void EndContact(IntPtr contactPtr)
        {
            Box2DContact contact = this.simulation.ContactCache.GetItem(contactPtr);

            if (contact != null)
            {
                if (contact.FixtureA != null)
                {
                    contact.FixtureA.NotifyEndContact(contact);
                }

                if (contact.FixtureB != null)
                {
                    contact.FixtureB.NotifyEndContact(contact);
                }

                if (this.EndCollision != null)
                {
                    this.EndCollision(contact);
                }
            }
        }
    }
}
