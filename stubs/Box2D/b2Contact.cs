// Stand-in for the Box2D engine's contacts and contact callbacks (b2Contact, b2RawContactListener,
// b2ContactListener) as the native Box2D binding exposes them to WaveEngine.Box2D. Contacts are
// handed out as pointer-sized ids, as the native binding does; an id is never reused.
using System;
using System.Collections.Generic;

namespace Box2D
{
    /// <summary>
    /// One pair of fixtures whose bounds overlap, as the world keeps it.
    /// </summary>
    internal class b2ContactRecord
    {
        private static readonly Dictionary<IntPtr, b2ContactRecord> Live = new Dictionary<IntPtr, b2ContactRecord>();
        private static long lastId;

        internal readonly IntPtr Id;
        internal readonly b2Fixture FixtureA;
        internal readonly b2Fixture FixtureB;
        internal readonly b2Manifold Manifold = new b2Manifold();
        internal bool Touching;
        internal bool Enabled = true;
        internal float Friction;
        internal float Restitution;
        internal float TangentSpeed;
        internal b2ContactRecord Next;

        internal b2ContactRecord(b2Fixture fixtureA, b2Fixture fixtureB)
        {
            this.FixtureA = fixtureA;
            this.FixtureB = fixtureB;
            this.Friction = MixFriction(fixtureA.m_friction, fixtureB.m_friction);
            this.Restitution = MixRestitution(fixtureA.m_restitution, fixtureB.m_restitution);
            lock (Live)
            {
                this.Id = new IntPtr(++lastId);
                Live.Add(this.Id, this);
            }
        }

        internal static b2ContactRecord Find(IntPtr id)
        {
            lock (Live)
            {
                b2ContactRecord record;
                Live.TryGetValue(id, out record);
                return record;
            }
        }

        internal void Release()
        {
            lock (Live)
            {
                Live.Remove(this.Id);
            }
        }

        /// <summary>
        /// Friction of a pair: the geometric mean of both fixtures' frictions.
        /// </summary>
        internal static float MixFriction(float friction1, float friction2) => (float)Math.Sqrt(friction1 * friction2);

        /// <summary>
        /// Restitution of a pair: the larger of both fixtures' restitutions.
        /// </summary>
        internal static float MixRestitution(float restitution1, float restitution2) => Math.Max(restitution1, restitution2);
    }

    /// <summary>
    /// View over one contact of the world, found by its id.
    /// </summary>
    public class b2Contact
    {
        private readonly b2ContactRecord record;

        /// <summary>
        /// Wraps the contact with the given id. The stand-in owns no memory, so memoryOwn has no
        /// effect.
        /// </summary>
        public b2Contact(IntPtr ptr, bool memoryOwn)
        {
            this.record = b2ContactRecord.Find(ptr);
            if (this.record == null)
            {
                throw new ArgumentException("No live contact has this id.", nameof(ptr));
            }
        }

        /// <summary>
        /// Disabling lasts for the current step; the world enables the contact again on the next.
        /// </summary>
        public bool IsEnabled() => this.record.Enabled;

        public void SetEnabled(bool flag)
        {
            this.record.Enabled = flag;
        }

        public bool IsTouching() => this.record.Touching;

        public float GetFriction() => this.record.Friction;

        public void SetFriction(float friction)
        {
            this.record.Friction = friction;
        }

        public void ResetFriction()
        {
            this.record.Friction = b2ContactRecord.MixFriction(this.record.FixtureA.m_friction, this.record.FixtureB.m_friction);
        }

        public float GetRestitution() => this.record.Restitution;

        public void SetRestitution(float restitution)
        {
            this.record.Restitution = restitution;
        }

        public void ResetRestitution()
        {
            this.record.Restitution = b2ContactRecord.MixRestitution(this.record.FixtureA.m_restitution, this.record.FixtureB.m_restitution);
        }

        public float GetTangentSpeed() => this.record.TangentSpeed;

        public void SetTangentSpeed(float speed)
        {
            this.record.TangentSpeed = speed;
        }

        public b2Fixture GetFixtureA() => this.record.FixtureA;

        public b2Fixture GetFixtureB() => this.record.FixtureB;

        /// <summary>
        /// The manifold of the last step; pointCount is 0 while the shapes do not touch and for
        /// sensors.
        /// </summary>
        public b2Manifold GetManifold() => this.record.Manifold;

        /// <summary>
        /// Fills the world manifold (normal from A to B and the touching points) from the last
        /// step.
        /// </summary>
        public void GetWorldManifold(b2WorldManifold worldManifold)
        {
            worldManifold.normal = this.record.Manifold.worldNormal;
            for (int i = 0; i < this.record.Manifold.pointCount && i < worldManifold.points.Length; i++)
            {
                worldManifold.points[i] = this.record.Manifold.worldPoints[i];
            }
        }

        /// <summary>
        /// Gets the id of the next contact of the world's list, or IntPtr.Zero at its end.
        /// </summary>
        public IntPtr GetNext() => this.record.Next != null ? this.record.Next.Id : IntPtr.Zero;
    }

    /// <summary>
    /// The listener object a world is given; it stands for the native side of a
    /// b2RawContactListener.
    /// </summary>
    public class b2ContactListener
    {
        internal b2ContactListener()
        {
        }
    }

    /// <summary>
    /// Receives begin and end of touching by contact id. The world calls the listener that is in
    /// Instance while it steps, provided it was given a listener with SetContactListener.
    /// </summary>
    public abstract class b2RawContactListener
    {
        protected b2RawContactListener()
        {
            this.ContactListener = new b2ContactListener();
        }

        /// <summary>
        /// Gets or sets the listener that receives the callbacks of the world being stepped.
        /// </summary>
        public static b2RawContactListener Instance { get; set; }

        /// <summary>
        /// Gets the object to hand to b2World.SetContactListener.
        /// </summary>
        public b2ContactListener ContactListener { get; }

        public abstract void BeginContact(IntPtr contact);

        public abstract void EndContact(IntPtr contact);
    }
}
