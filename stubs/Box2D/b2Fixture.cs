// Stand-in for the Box2D engine's fixtures (b2Filter, b2FixtureDef, b2Fixture) as the native
// Box2D binding exposes them to WaveEngine.Box2D. A fixture keeps its own copy of the shape and
// the material and filter values set on it.
using System;

namespace Box2D
{
    /// <summary>
    /// Collision filtering data. By default a fixture is in category 1 and collides with every
    /// category.
    /// </summary>
    public class b2Filter
    {
        public ushort categoryBits = 0x0001;
        public ushort maskBits = 0xFFFF;
        public short groupIndex;

        internal b2Filter Copy()
        {
            return new b2Filter { categoryBits = this.categoryBits, maskBits = this.maskBits, groupIndex = this.groupIndex };
        }
    }

    /// <summary>
    /// Values a fixture is created from.
    /// </summary>
    public class b2FixtureDef
    {
        public b2Shape shape;
        public IntPtr userData;
        public float friction;
        public float restitution;
        public float density;
        public bool isSensor;
    }

    /// <summary>
    /// A shape attached to a body, with its material and filter.
    /// </summary>
    public class b2Fixture
    {
        internal b2Body m_body;
        internal b2Shape m_shape;
        internal float m_density;
        internal float m_friction;
        internal float m_restitution;
        internal bool m_isSensor;
        internal b2Filter m_filter = new b2Filter();
        internal IntPtr m_userData;
        internal b2AABB m_aabb = new b2AABB();

        internal b2Fixture(b2Body body, b2FixtureDef def)
        {
            this.m_body = body;
            this.m_shape = def.shape.Clone();
            this.m_density = def.density;
            this.m_friction = def.friction;
            this.m_restitution = def.restitution;
            this.m_isSensor = def.isSensor;
            this.m_userData = def.userData;
        }

        /// <summary>
        /// Sets the density; the body's mass changes on its next ResetMassData.
        /// </summary>
        public void SetDensity(float density)
        {
            this.m_density = density;
        }

        public void SetFriction(float friction)
        {
            this.m_friction = friction;
        }

        public void SetRestitution(float restitution)
        {
            this.m_restitution = restitution;
        }

        public void SetSensor(bool sensor)
        {
            if (sensor != this.m_isSensor)
            {
                this.m_body.SetAwake(true);
                this.m_isSensor = sensor;
            }
        }

        /// <summary>
        /// Copies the filter; contacts are filtered again on the next step.
        /// </summary>
        public void SetFilterData(b2Filter filter)
        {
            this.m_filter = filter.Copy();
        }

        public void SetUserData(IntPtr data)
        {
            this.m_userData = data;
        }

        public IntPtr GetUserData()
        {
            return this.m_userData;
        }

        internal void UpdateAABB()
        {
            this.m_shape.ComputeAABB(this.m_aabb, this.m_body.m_xf, 0);
        }

        /// <summary>
        /// Group, category and mask rule: a shared non-zero group decides alone (positive collides,
        /// negative never); otherwise each category must be in the other's mask.
        /// </summary>
        internal static bool ShouldCollide(b2Fixture fixtureA, b2Fixture fixtureB)
        {
            b2Filter a = fixtureA.m_filter;
            b2Filter b = fixtureB.m_filter;
            if (a.groupIndex == b.groupIndex && a.groupIndex != 0)
            {
                return a.groupIndex > 0;
            }

            return (a.maskBits & b.categoryBits) != 0 && (a.categoryBits & b.maskBits) != 0;
        }
    }
}
