// Stand-in for the Box2D engine's bodies (b2BodyDef, b2Body) as the native Box2D binding exposes
// them to WaveEngine.Box2D. A body keeps what is set on it, takes its mass from its fixtures,
// and is moved only by the world's plain integration of velocity, gravity and applied forces.
using System;
using System.Collections.Generic;
using WaveEngine.Common.Physics2D;

namespace Box2D
{
    /// <summary>
    /// Values a body is created from.
    /// </summary>
    public class b2BodyDef
    {
        public RigidBodyType2D type;
        public b2Vec2 position;
        public float angle;
        public b2Vec2 linearVelocity;
        public float angularVelocity;
        public float linearDamping;
        public float angularDamping;
        public bool allowSleep = true;
        public bool awake = true;
        public bool fixedRotation;
        public bool bullet;
        public bool active = true;
        public IntPtr userData;
        public float gravityScale = 1;
    }

    /// <summary>
    /// A rigid body. Its position is the body origin; velocities are those of its center of mass.
    /// </summary>
    public class b2Body
    {
        internal b2World m_world;
        internal RigidBodyType2D m_type;
        internal b2Transform m_xf = new b2Transform();
        internal float m_angle;
        internal b2Vec2 m_localCenter;
        internal b2Vec2 m_linearVelocity;
        internal float m_angularVelocity;
        internal b2Vec2 m_force;
        internal float m_torque;
        internal float m_linearDamping;
        internal float m_angularDamping;
        internal float m_gravityScale;
        internal bool m_sleepingAllowed;
        internal bool m_awake;
        internal bool m_bullet;
        internal bool m_fixedRotation;
        internal bool m_active;
        internal IntPtr m_userData;
        internal float m_mass;
        internal float m_invMass;
        internal float m_I;
        internal float m_invI;
        internal List<b2Fixture> m_fixtures = new List<b2Fixture>();
        internal List<b2Joint> m_joints = new List<b2Joint>();

        internal b2Body(b2World world, b2BodyDef def)
        {
            this.m_world = world;
            this.m_type = def.type;
            this.m_xf.p = def.position;
            this.m_xf.q.Set(def.angle);
            this.m_angle = def.angle;
            this.m_linearVelocity = def.linearVelocity;
            this.m_angularVelocity = def.angularVelocity;
            this.m_linearDamping = def.linearDamping;
            this.m_angularDamping = def.angularDamping;
            this.m_gravityScale = def.gravityScale;
            this.m_sleepingAllowed = def.allowSleep;
            this.m_awake = def.awake;
            this.m_bullet = def.bullet;
            this.m_fixedRotation = def.fixedRotation;
            this.m_active = def.active;
            this.m_userData = def.userData;
            this.ResetMassData();
        }

        internal b2Vec2 WorldCenter => b2MathUtil.Mul(this.m_xf, this.m_localCenter);

        public b2Vec2 GetPosition() => this.m_xf.p;

        public float GetAngle() => this.m_angle;

        public b2Vec2 GetLinearVelocity() => this.m_linearVelocity;

        /// <summary>
        /// A static body keeps a zero velocity; a non-zero velocity wakes the body.
        /// </summary>
        public void SetLinearVelocity(b2Vec2 v)
        {
            if (this.m_type == RigidBodyType2D.Static)
            {
                return;
            }

            if (b2MathUtil.Dot(v, v) > 0)
            {
                this.SetAwake(true);
            }

            this.m_linearVelocity = v;
        }

        public float GetAngularVelocity() => this.m_angularVelocity;

        public void SetAngularVelocity(float omega)
        {
            if (this.m_type == RigidBodyType2D.Static)
            {
                return;
            }

            if (omega != 0)
            {
                this.SetAwake(true);
            }

            this.m_angularVelocity = omega;
        }

        public float GetLinearDamping() => this.m_linearDamping;

        public void SetLinearDamping(float linearDamping)
        {
            this.m_linearDamping = linearDamping;
        }

        public float GetAngularDamping() => this.m_angularDamping;

        public void SetAngularDamping(float angularDamping)
        {
            this.m_angularDamping = angularDamping;
        }

        public bool IsSleepingAllowed() => this.m_sleepingAllowed;

        public void SetSleepingAllowed(bool flag)
        {
            this.m_sleepingAllowed = flag;
            if (!flag)
            {
                this.SetAwake(true);
            }
        }

        public bool IsAwake() => this.m_awake;

        /// <summary>
        /// Putting a body to sleep stops it: velocities and pending forces are cleared.
        /// </summary>
        public void SetAwake(bool flag)
        {
            this.m_awake = flag;
            if (!flag)
            {
                this.m_linearVelocity = new b2Vec2(0, 0);
                this.m_angularVelocity = 0;
                this.m_force = new b2Vec2(0, 0);
                this.m_torque = 0;
            }
        }

        public bool IsFixedRotation() => this.m_fixedRotation;

        public void SetFixedRotation(bool flag)
        {
            this.m_fixedRotation = flag;
            this.m_angularVelocity = 0;
            this.ResetMassData();
        }

        public bool IsBullet() => this.m_bullet;

        public void SetBullet(bool flag)
        {
            this.m_bullet = flag;
        }

        public bool IsActive() => this.m_active;

        /// <summary>
        /// An inactive body is neither moved nor in contact; its contacts end on the next step.
        /// </summary>
        public void SetActive(bool flag)
        {
            this.m_active = flag;
        }

        public float GetGravityScale() => this.m_gravityScale;

        public void SetGravityScale(float scale)
        {
            this.m_gravityScale = scale;
        }

        /// <summary>
        /// Gets the body type (hides object.GetType, as the native binding does).
        /// </summary>
        public new RigidBodyType2D GetType() => this.m_type;

        /// <summary>
        /// Changes the body type; the mass is recomputed, and a static body stops.
        /// </summary>
        public void SetType(RigidBodyType2D type)
        {
            if (this.m_type == type)
            {
                return;
            }

            this.m_type = type;
            this.ResetMassData();
            if (type == RigidBodyType2D.Static)
            {
                this.m_linearVelocity = new b2Vec2(0, 0);
                this.m_angularVelocity = 0;
            }

            this.m_force = new b2Vec2(0, 0);
            this.m_torque = 0;
            this.m_awake = true;
        }

        public void SetUserData(IntPtr data)
        {
            this.m_userData = data;
        }

        public b2Vec2 GetWorldCenter() => this.WorldCenter;

        public b2Vec2 GetLocalCenter() => this.m_localCenter;

        public float GetMass() => this.m_mass;

        /// <summary>
        /// Gets the rotational inertia about the body origin.
        /// </summary>
        public float GetInertia() => this.m_I + (this.m_mass * b2MathUtil.Dot(this.m_localCenter, this.m_localCenter));

        /// <summary>
        /// Fills massData with the mass, local center and inertia about the origin.
        /// </summary>
        public void GetMassData(b2MassData massData)
        {
            massData.mass = this.m_mass;
            massData.center = this.m_localCenter;
            massData.I = this.GetInertia();
        }

        /// <summary>
        /// Keeps the given mass, local center and inertia (about the origin) until the next
        /// ResetMassData.
        /// </summary>
        public void SetMassData(b2MassData massData)
        {
            if (this.m_world.IsLocked())
            {
                return;
            }

            this.m_mass = massData.mass;
            this.m_invMass = this.m_mass > 0 ? 1f / this.m_mass : 0;
            this.SetLocalCenter(massData.center);
            this.m_I = massData.I - (this.m_mass * b2MathUtil.Dot(massData.center, massData.center));
            this.m_invI = this.m_I > 0 && !this.m_fixedRotation ? 1f / this.m_I : 0;
            if (this.m_fixedRotation || this.m_I <= 0)
            {
                this.m_I = 0;
            }
        }

        /// <summary>
        /// Recomputes the mass from the fixtures' shapes and densities. Only dynamic bodies have
        /// mass; one without any gets a mass of 1 so it still falls.
        /// </summary>
        public void ResetMassData()
        {
            this.m_mass = 0;
            this.m_invMass = 0;
            this.m_I = 0;
            this.m_invI = 0;

            if (this.m_type != RigidBodyType2D.Dynamic)
            {
                this.SetLocalCenter(new b2Vec2(0, 0));
                return;
            }

            b2Vec2 center = new b2Vec2(0, 0);
            float inertia = 0;
            var massData = new b2MassData();
            foreach (b2Fixture fixture in this.m_fixtures)
            {
                if (fixture.m_density == 0)
                {
                    continue;
                }

                fixture.m_shape.ComputeMass(massData, fixture.m_density);
                this.m_mass += massData.mass;
                center = b2MathUtil.Add(center, b2MathUtil.Mul(massData.mass, massData.center));
                inertia += massData.I;
            }

            if (this.m_mass > 0)
            {
                this.m_invMass = 1f / this.m_mass;
                center = b2MathUtil.Mul(this.m_invMass, center);
            }
            else
            {
                this.m_mass = 1;
                this.m_invMass = 1;
            }

            if (inertia > 0 && !this.m_fixedRotation)
            {
                this.m_I = inertia - (this.m_mass * b2MathUtil.Dot(center, center));
                this.m_invI = this.m_I > 0 ? 1f / this.m_I : 0;
            }

            this.SetLocalCenter(center);
        }

        /// <summary>
        /// Moves the body origin and angle.
        /// </summary>
        public void SetTransform(b2Vec2 position, float angle)
        {
            if (this.m_world.IsLocked())
            {
                return;
            }

            this.m_xf.p = position;
            this.m_xf.q.Set(angle);
            this.m_angle = angle;
        }

        public void ApplyForce(b2Vec2 force, b2Vec2 point, bool wake)
        {
            if (!this.PrepareToApply(wake))
            {
                return;
            }

            this.m_force = b2MathUtil.Add(this.m_force, force);
            this.m_torque += b2MathUtil.Cross(b2MathUtil.Sub(point, this.WorldCenter), force);
        }

        public void ApplyForceToCenter(b2Vec2 force, bool wake)
        {
            if (!this.PrepareToApply(wake))
            {
                return;
            }

            this.m_force = b2MathUtil.Add(this.m_force, force);
        }

        public void ApplyLinearImpulse(b2Vec2 impulse, b2Vec2 point, bool wake)
        {
            if (!this.PrepareToApply(wake))
            {
                return;
            }

            this.m_linearVelocity = b2MathUtil.Add(this.m_linearVelocity, b2MathUtil.Mul(this.m_invMass, impulse));
            this.m_angularVelocity += this.m_invI * b2MathUtil.Cross(b2MathUtil.Sub(point, this.WorldCenter), impulse);
        }

        public void ApplyTorque(float torque, bool wake)
        {
            if (!this.PrepareToApply(wake))
            {
                return;
            }

            this.m_torque += torque;
        }

        /// <summary>
        /// Attaches a fixture with a copy of the definition's shape; null while the world steps.
        /// </summary>
        public b2Fixture CreateFixture(b2FixtureDef def)
        {
            if (this.m_world.IsLocked())
            {
                return null;
            }

            var fixture = new b2Fixture(this, def);
            fixture.UpdateAABB();
            this.m_fixtures.Add(fixture);
            if (fixture.m_density > 0)
            {
                this.ResetMassData();
            }

            return fixture;
        }

        /// <summary>
        /// Detaches a fixture; its contacts end.
        /// </summary>
        public void DestroyFixture(b2Fixture fixture)
        {
            if (this.m_world.IsLocked() || !this.m_fixtures.Remove(fixture))
            {
                return;
            }

            this.m_world.DestroyContactsOf(fixture);
            this.ResetMassData();
        }

        public b2Vec2 GetLinearVelocityFromLocalPoint(b2Vec2 localPoint)
        {
            return this.GetLinearVelocityFromWorldPoint(this.GetWorldPoint(localPoint));
        }

        public b2Vec2 GetLinearVelocityFromWorldPoint(b2Vec2 worldPoint)
        {
            return b2MathUtil.Add(this.m_linearVelocity, b2MathUtil.Cross(this.m_angularVelocity, b2MathUtil.Sub(worldPoint, this.WorldCenter)));
        }

        public b2Vec2 GetLocalPoint(b2Vec2 worldPoint) => b2MathUtil.InvMul(this.m_xf, worldPoint);

        public b2Vec2 GetLocalVector(b2Vec2 worldVector) => b2MathUtil.InvRotate(this.m_xf.q, worldVector);

        public b2Vec2 GetWorldPoint(b2Vec2 localPoint) => b2MathUtil.Mul(this.m_xf, localPoint);

        public b2Vec2 GetWorldVector(b2Vec2 localVector) => b2MathUtil.Rotate(this.m_xf.q, localVector);

        /// <summary>
        /// One explicit Euler step: gravity, forces and damping change the velocities of a dynamic
        /// body, then dynamic and kinematic bodies move by their velocities.
        /// </summary>
        internal void Integrate(float dt, b2Vec2 gravity)
        {
            if (this.m_type == RigidBodyType2D.Static || !this.m_active || !this.m_awake)
            {
                this.m_force = new b2Vec2(0, 0);
                this.m_torque = 0;
                return;
            }

            if (this.m_type == RigidBodyType2D.Dynamic)
            {
                b2Vec2 acceleration = b2MathUtil.Add(b2MathUtil.Mul(this.m_gravityScale, gravity), b2MathUtil.Mul(this.m_invMass, this.m_force));
                this.m_linearVelocity = b2MathUtil.Add(this.m_linearVelocity, b2MathUtil.Mul(dt, acceleration));
                this.m_angularVelocity += dt * this.m_invI * this.m_torque;
                this.m_linearVelocity = b2MathUtil.Mul(1f / (1f + (dt * this.m_linearDamping)), this.m_linearVelocity);
                this.m_angularVelocity *= 1f / (1f + (dt * this.m_angularDamping));
            }

            b2Vec2 center = b2MathUtil.Add(this.WorldCenter, b2MathUtil.Mul(dt, this.m_linearVelocity));
            this.m_angle += dt * this.m_angularVelocity;
            this.m_xf.q.Set(this.m_angle);
            this.m_xf.p = b2MathUtil.Sub(center, b2MathUtil.Rotate(this.m_xf.q, this.m_localCenter));

            this.m_force = new b2Vec2(0, 0);
            this.m_torque = 0;
        }

        private bool PrepareToApply(bool wake)
        {
            if (this.m_type != RigidBodyType2D.Dynamic)
            {
                return false;
            }

            if (wake && !this.m_awake)
            {
                this.SetAwake(true);
            }

            return this.m_awake;
        }

        /// <summary>
        /// Moves the center of mass without moving the origin; the center's velocity follows the
        /// rotation.
        /// </summary>
        private void SetLocalCenter(b2Vec2 localCenter)
        {
            b2Vec2 oldCenter = this.WorldCenter;
            this.m_localCenter = localCenter;
            b2Vec2 newCenter = this.WorldCenter;
            this.m_linearVelocity = b2MathUtil.Add(this.m_linearVelocity, b2MathUtil.Cross(this.m_angularVelocity, b2MathUtil.Sub(newCenter, oldCenter)));
        }
    }
}
