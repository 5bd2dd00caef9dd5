// Stand-in for the Box2D engine's joints and joint definitions (b2Joint, b2JointDef and the
// distance, mouse, prismatic, revolute, rope, weld and wheel kinds) as the native Box2D binding
// exposes them to WaveEngine.Box2D. A joint keeps its settings and answers angle, translation
// and speed from its bodies. No constraint solver runs: after each step the world works out the
// impulse that would hold the joint against its bodies' current velocities (without applying it),
// and the reaction, motor force and motor torque are answered from that impulse.
using System;

namespace Box2D
{
    /// <summary>
    /// Values common to every joint definition.
    /// </summary>
    public abstract class b2JointDef
    {
        public b2Body bodyA;
        public b2Body bodyB;
        public bool collideConnected;
        public IntPtr userData;
    }

    public class b2DistanceJointDef : b2JointDef
    {
        public b2Vec2 localAnchorA;
        public b2Vec2 localAnchorB;
        public float length;
        public float frequencyHz;
        public float dampingRatio;
    }

    public class b2MouseJointDef : b2JointDef
    {
        public b2Vec2 target;
        public float maxForce;
        public float frequencyHz;
        public float dampingRatio;
    }

    public class b2PrismaticJointDef : b2JointDef
    {
        public b2Vec2 localAnchorA;
        public b2Vec2 localAnchorB;
        public b2Vec2 localAxisA;
        public float referenceAngle;
        public bool enableLimit;
        public float lowerTranslation;
        public float upperTranslation;
        public bool enableMotor;
        public float maxMotorForce;
        public float motorSpeed;
    }

    public class b2RevoluteJointDef : b2JointDef
    {
        public b2Vec2 localAnchorA;
        public b2Vec2 localAnchorB;
        public float referenceAngle;
        public bool enableLimit;
        public float lowerAngle;
        public float upperAngle;
        public bool enableMotor;
        public float motorSpeed;
        public float maxMotorTorque;
    }

    public class b2RopeJointDef : b2JointDef
    {
        public b2Vec2 localAnchorA;
        public b2Vec2 localAnchorB;
        public float maxLength;
    }

    public class b2WeldJointDef : b2JointDef
    {
        public b2Vec2 localAnchorA;
        public b2Vec2 localAnchorB;
        public float referenceAngle;
        public float frequencyHz;
        public float dampingRatio;
    }

    public class b2WheelJointDef : b2JointDef
    {
        public b2Vec2 localAnchorA;
        public b2Vec2 localAnchorB;
        public b2Vec2 localAxisA;
        public bool enableMotor;
        public float maxMotorTorque;
        public float motorSpeed;
        public float frequencyHz;
        public float dampingRatio;
    }

    /// <summary>
    /// A joint between two bodies.
    /// </summary>
    public abstract class b2Joint
    {
        internal b2Body m_bodyA;
        internal b2Body m_bodyB;
        internal bool m_collideConnected;
        internal IntPtr m_userData;
        internal b2Vec2 m_localAnchorA;
        internal b2Vec2 m_localAnchorB;

        /// <summary>
        /// Linear and angular impulses that would hold the joint over the last step.
        /// </summary>
        internal b2Vec2 m_impulse;
        internal float m_angularImpulse;

        protected b2Joint(b2JointDef def, b2Vec2 localAnchorA, b2Vec2 localAnchorB)
        {
            this.m_bodyA = def.bodyA;
            this.m_bodyB = def.bodyB;
            this.m_collideConnected = def.collideConnected;
            this.m_userData = def.userData;
            this.m_localAnchorA = localAnchorA;
            this.m_localAnchorB = localAnchorB;
        }

        /// <summary>
        /// Gets the reaction force on body B at the anchor: the accumulated impulse times the
        /// inverse step length.
        /// </summary>
        public b2Vec2 GetReactionForce(float inv_dt) => b2MathUtil.Mul(inv_dt, this.m_impulse);

        /// <summary>
        /// Gets the reaction torque on body B: the accumulated angular impulse times the inverse
        /// step length.
        /// </summary>
        public float GetReactionTorque(float inv_dt) => inv_dt * this.m_angularImpulse;

        internal virtual b2Vec2 AnchorA => this.m_bodyA.GetWorldPoint(this.m_localAnchorA);

        internal virtual b2Vec2 AnchorB => this.m_bodyB.GetWorldPoint(this.m_localAnchorB);

        /// <summary>
        /// Translation of anchor B from anchor A along an axis fixed in body A.
        /// </summary>
        internal float Translation(b2Vec2 localAxisA)
        {
            b2Vec2 axis = this.m_bodyA.GetWorldVector(b2MathUtil.Normalize(localAxisA));
            return b2MathUtil.Dot(b2MathUtil.Sub(this.AnchorB, this.AnchorA), axis);
        }

        /// <summary>
        /// Rate of change of Translation: the axis turns with body A and each anchor moves with its
        /// body.
        /// </summary>
        internal float TranslationSpeed(b2Vec2 localAxisA)
        {
            b2Vec2 relativeVelocity = this.RelativeVelocity(out _, out _);
            b2Vec2 d = b2MathUtil.Sub(this.AnchorB, this.AnchorA);
            b2Vec2 axis = this.m_bodyA.GetWorldVector(b2MathUtil.Normalize(localAxisA));
            return b2MathUtil.Dot(d, b2MathUtil.Cross(this.m_bodyA.m_angularVelocity, axis)) + b2MathUtil.Dot(axis, relativeVelocity);
        }

        /// <summary>
        /// Works out the impulses that would cancel the bodies' relative motion at the joint over a
        /// step of dt seconds. By default the anchors are held together.
        /// </summary>
        internal virtual void ComputeImpulses(float dt)
        {
            b2Vec2 rA;
            b2Vec2 rB;
            b2Vec2 cdot = this.RelativeVelocity(out rA, out rB);
            this.m_impulse = this.PointImpulse(cdot, rA, rB);
            this.m_angularImpulse = 0;
        }

        /// <summary>
        /// Velocity of anchor B relative to anchor A, with the arms from each center of mass.
        /// </summary>
        internal b2Vec2 RelativeVelocity(out b2Vec2 rA, out b2Vec2 rB)
        {
            b2Body a = this.m_bodyA;
            b2Body b = this.m_bodyB;
            rA = b2MathUtil.Sub(this.AnchorA, a.WorldCenter);
            rB = b2MathUtil.Sub(this.AnchorB, b.WorldCenter);
            b2Vec2 velocityA = b2MathUtil.Add(a.m_linearVelocity, b2MathUtil.Cross(a.m_angularVelocity, rA));
            b2Vec2 velocityB = b2MathUtil.Add(b.m_linearVelocity, b2MathUtil.Cross(b.m_angularVelocity, rB));
            return b2MathUtil.Sub(velocityB, velocityA);
        }

        /// <summary>
        /// Impulse on body B (and its opposite on A) that cancels the relative anchor velocity;
        /// with bodyBOnly, body A takes no part in it.
        /// </summary>
        internal b2Vec2 PointImpulse(b2Vec2 cdot, b2Vec2 rA, b2Vec2 rB, bool bodyBOnly = false)
        {
            float mA = bodyBOnly ? 0 : this.m_bodyA.m_invMass;
            float mB = this.m_bodyB.m_invMass;
            float iA = bodyBOnly ? 0 : this.m_bodyA.m_invI;
            float iB = this.m_bodyB.m_invI;
            float k11 = mA + mB + (iA * rA.y * rA.y) + (iB * rB.y * rB.y);
            float k12 = (-iA * rA.x * rA.y) - (iB * rB.x * rB.y);
            float k22 = mA + mB + (iA * rA.x * rA.x) + (iB * rB.x * rB.x);
            float det = (k11 * k22) - (k12 * k12);
            if (Math.Abs(det) <= float.Epsilon)
            {
                return new b2Vec2(0, 0);
            }

            det = 1f / det;
            return new b2Vec2(-det * ((k22 * cdot.x) - (k12 * cdot.y)), -det * ((k11 * cdot.y) - (k12 * cdot.x)));
        }

        /// <summary>
        /// Size of the impulse along the unit direction u that brings the relative anchor velocity
        /// along it to the given speed.
        /// </summary>
        internal float AxialImpulse(b2Vec2 u, float speed)
        {
            b2Vec2 rA;
            b2Vec2 rB;
            b2Vec2 cdot = this.RelativeVelocity(out rA, out rB);
            float crA = b2MathUtil.Cross(rA, u);
            float crB = b2MathUtil.Cross(rB, u);
            float k = this.m_bodyA.m_invMass + this.m_bodyB.m_invMass + (this.m_bodyA.m_invI * crA * crA) + (this.m_bodyB.m_invI * crB * crB);
            return k > float.Epsilon ? -(b2MathUtil.Dot(cdot, u) - speed) / k : 0;
        }

        /// <summary>
        /// Impulse along the unit direction u that cancels the relative anchor velocity along it.
        /// </summary>
        internal b2Vec2 ImpulseAlong(b2Vec2 u) => b2MathUtil.Mul(this.AxialImpulse(u, 0), u);

        /// <summary>
        /// Angular impulse that brings the relative angular velocity to the given speed.
        /// </summary>
        internal float AngularImpulse(float speed)
        {
            float k = this.m_bodyA.m_invI + this.m_bodyB.m_invI;
            return k > float.Epsilon ? -(this.m_bodyB.m_angularVelocity - this.m_bodyA.m_angularVelocity - speed) / k : 0;
        }

        /// <summary>
        /// Impulse of an enabled motor: the impulse it needs, within its maximum.
        /// </summary>
        internal static float MotorImpulse(bool enabled, float impulse, float maxImpulse) => enabled ? Math.Max(-maxImpulse, Math.Min(maxImpulse, impulse)) : 0;
    }

    public class b2DistanceJoint : b2Joint
    {
        internal float m_length;
        internal float m_frequencyHz;
        internal float m_dampingRatio;

        internal b2DistanceJoint(b2DistanceJointDef def)
            : base(def, def.localAnchorA, def.localAnchorB)
        {
            this.m_length = def.length;
            this.m_frequencyHz = def.frequencyHz;
            this.m_dampingRatio = def.dampingRatio;
        }

        /// <summary>
        /// The joint holds the anchors at its length: only motion along the line between them is
        /// resisted.
        /// </summary>
        internal override void ComputeImpulses(float dt)
        {
            this.m_impulse = this.ImpulseAlong(b2MathUtil.Normalize(b2MathUtil.Sub(this.AnchorB, this.AnchorA)));
            this.m_angularImpulse = 0;
        }

        public void SetLength(float length)
        {
            this.m_length = length;
        }

        public void SetFrequency(float hz)
        {
            this.m_frequencyHz = hz;
        }

        public void SetDampingRatio(float ratio)
        {
            this.m_dampingRatio = ratio;
        }
    }

    /// <summary>
    /// Pulls a point of body B towards a world target; the point is where the target was when the
    /// joint was made.
    /// </summary>
    public class b2MouseJoint : b2Joint
    {
        internal b2Vec2 m_target;
        internal float m_maxForce;
        internal float m_frequencyHz;
        internal float m_dampingRatio;

        internal b2MouseJoint(b2MouseJointDef def)
            : base(def, new b2Vec2(0, 0), def.bodyB.GetLocalPoint(def.target))
        {
            this.m_target = def.target;
            this.m_maxForce = def.maxForce;
            this.m_frequencyHz = def.frequencyHz;
            this.m_dampingRatio = def.dampingRatio;
        }

        internal override b2Vec2 AnchorA => this.m_target;

        /// <summary>
        /// The impulse that would take the anchor to the target within the step, limited by the
        /// maximum force.
        /// </summary>
        internal override void ComputeImpulses(float dt)
        {
            b2Body b = this.m_bodyB;
            b2Vec2 rB = b2MathUtil.Sub(this.AnchorB, b.WorldCenter);
            b2Vec2 cdot = b2MathUtil.Add(b.m_linearVelocity, b2MathUtil.Cross(b.m_angularVelocity, rB));
            if (dt > 0)
            {
                cdot = b2MathUtil.Add(cdot, b2MathUtil.Mul(1f / dt, b2MathUtil.Sub(this.AnchorB, this.m_target)));
            }

            b2Vec2 impulse = this.PointImpulse(cdot, new b2Vec2(0, 0), rB, true);

            float maxImpulse = dt * this.m_maxForce;
            float length = b2MathUtil.Length(impulse);
            if (length > maxImpulse)
            {
                impulse = b2MathUtil.Mul(maxImpulse / length, impulse);
            }

            this.m_impulse = impulse;
            this.m_angularImpulse = 0;
        }

        public void SetTarget(b2Vec2 target)
        {
            this.m_bodyB.SetAwake(true);
            this.m_target = target;
        }

        public void SetMaxForce(float force)
        {
            this.m_maxForce = force;
        }

        public float GetFrequency() => this.m_frequencyHz;

        public void SetFrequency(float hz)
        {
            this.m_frequencyHz = hz;
        }

        public float GetDampingRatio() => this.m_dampingRatio;

        public void SetDampingRatio(float ratio)
        {
            this.m_dampingRatio = ratio;
        }
    }

    public class b2PrismaticJoint : b2Joint
    {
        internal b2Vec2 m_localAxisA;
        internal float m_referenceAngle;
        internal bool m_enableLimit;
        internal float m_lowerTranslation;
        internal float m_upperTranslation;
        internal bool m_enableMotor;
        internal float m_maxMotorForce;
        internal float m_motorSpeed;
        internal float m_motorImpulse;

        internal b2PrismaticJoint(b2PrismaticJointDef def)
            : base(def, def.localAnchorA, def.localAnchorB)
        {
            this.m_localAxisA = b2MathUtil.Normalize(def.localAxisA);
            this.m_referenceAngle = def.referenceAngle;
            this.m_enableLimit = def.enableLimit;
            this.m_lowerTranslation = def.lowerTranslation;
            this.m_upperTranslation = def.upperTranslation;
            this.m_enableMotor = def.enableMotor;
            this.m_maxMotorForce = def.maxMotorForce;
            this.m_motorSpeed = def.motorSpeed;
        }

        /// <summary>
        /// Motion across the axis and relative rotation are resisted; the motor drives the speed
        /// along the axis within its maximum force.
        /// </summary>
        internal override void ComputeImpulses(float dt)
        {
            b2Vec2 axis = this.m_bodyA.GetWorldVector(this.m_localAxisA);
            this.m_impulse = this.ImpulseAlong(new b2Vec2(-axis.y, axis.x));
            this.m_angularImpulse = this.AngularImpulse(0);
            this.m_motorImpulse = MotorImpulse(this.m_enableMotor, this.AxialImpulse(axis, this.m_motorSpeed), dt * this.m_maxMotorForce);
        }

        public void EnableLimit(bool flag)
        {
            this.m_enableLimit = flag;
        }

        public void SetLimits(float lower, float upper)
        {
            this.m_lowerTranslation = lower;
            this.m_upperTranslation = upper;
        }

        public void EnableMotor(bool flag)
        {
            this.m_enableMotor = flag;
        }

        public void SetMotorSpeed(float speed)
        {
            this.m_motorSpeed = speed;
        }

        public void SetMaxMotorForce(float force)
        {
            this.m_maxMotorForce = force;
        }

        public float GetJointTranslation() => this.Translation(this.m_localAxisA);

        public float GetJointSpeed() => this.TranslationSpeed(this.m_localAxisA);

        public float GetMotorForce(float inv_dt) => inv_dt * this.m_motorImpulse;
    }

    public class b2RevoluteJoint : b2Joint
    {
        internal float m_referenceAngle;
        internal bool m_enableLimit;
        internal float m_lowerAngle;
        internal float m_upperAngle;
        internal bool m_enableMotor;
        internal float m_motorSpeed;
        internal float m_maxMotorTorque;
        internal float m_motorImpulse;

        internal b2RevoluteJoint(b2RevoluteJointDef def)
            : base(def, def.localAnchorA, def.localAnchorB)
        {
            this.m_referenceAngle = def.referenceAngle;
            this.m_enableLimit = def.enableLimit;
            this.m_lowerAngle = def.lowerAngle;
            this.m_upperAngle = def.upperAngle;
            this.m_enableMotor = def.enableMotor;
            this.m_motorSpeed = def.motorSpeed;
            this.m_maxMotorTorque = def.maxMotorTorque;
        }

        /// <summary>
        /// The anchors are held together; the motor drives the relative angular speed within its
        /// maximum torque.
        /// </summary>
        internal override void ComputeImpulses(float dt)
        {
            base.ComputeImpulses(dt);
            this.m_motorImpulse = MotorImpulse(this.m_enableMotor, this.AngularImpulse(this.m_motorSpeed), dt * this.m_maxMotorTorque);
        }

        public void EnableLimit(bool flag)
        {
            this.m_enableLimit = flag;
        }

        public void SetLimits(float lower, float upper)
        {
            this.m_lowerAngle = lower;
            this.m_upperAngle = upper;
        }

        public void EnableMotor(bool flag)
        {
            this.m_enableMotor = flag;
        }

        public void SetMotorSpeed(float speed)
        {
            this.m_motorSpeed = speed;
        }

        public void SetMaxMotorTorque(float torque)
        {
            this.m_maxMotorTorque = torque;
        }

        /// <summary>
        /// Angle of body B relative to body A, less the reference angle.
        /// </summary>
        public float GetJointAngle() => this.m_bodyB.m_angle - this.m_bodyA.m_angle - this.m_referenceAngle;

        public float GetJointSpeed() => this.m_bodyB.m_angularVelocity - this.m_bodyA.m_angularVelocity;

        public float GetMotorTorque(float inv_dt) => inv_dt * this.m_motorImpulse;
    }

    public class b2RopeJoint : b2Joint
    {
        internal float m_maxLength;

        internal b2RopeJoint(b2RopeJointDef def)
            : base(def, def.localAnchorA, def.localAnchorB)
        {
            this.m_maxLength = def.maxLength;
        }

        /// <summary>
        /// The rope resists only when it is taut and the anchors move apart.
        /// </summary>
        internal override void ComputeImpulses(float dt)
        {
            b2Vec2 d = b2MathUtil.Sub(this.AnchorB, this.AnchorA);
            b2Vec2 u = b2MathUtil.Normalize(d);
            float impulse = this.AxialImpulse(u, 0);

            // A pulling (negative) impulse means the anchors move apart.
            bool taut = b2MathUtil.Length(d) >= this.m_maxLength && impulse < 0;
            this.m_impulse = taut ? b2MathUtil.Mul(impulse, u) : new b2Vec2(0, 0);
            this.m_angularImpulse = 0;
        }

        public void SetMaxLength(float length)
        {
            this.m_maxLength = length;
        }
    }

    public class b2WeldJoint : b2Joint
    {
        internal float m_referenceAngle;
        internal float m_frequencyHz;
        internal float m_dampingRatio;

        internal b2WeldJoint(b2WeldJointDef def)
            : base(def, def.localAnchorA, def.localAnchorB)
        {
            this.m_referenceAngle = def.referenceAngle;
            this.m_frequencyHz = def.frequencyHz;
            this.m_dampingRatio = def.dampingRatio;
        }

        /// <summary>
        /// The anchors are held together and relative rotation is resisted.
        /// </summary>
        internal override void ComputeImpulses(float dt)
        {
            base.ComputeImpulses(dt);
            this.m_angularImpulse = this.AngularImpulse(0);
        }

        public void SetFrequency(float hz)
        {
            this.m_frequencyHz = hz;
        }

        public void SetDampingRatio(float ratio)
        {
            this.m_dampingRatio = ratio;
        }
    }

    public class b2WheelJoint : b2Joint
    {
        internal b2Vec2 m_localAxisA;
        internal bool m_enableMotor;
        internal float m_maxMotorTorque;
        internal float m_motorSpeed;
        internal float m_frequencyHz;
        internal float m_dampingRatio;
        internal float m_motorImpulse;

        internal b2WheelJoint(b2WheelJointDef def)
            : base(def, def.localAnchorA, def.localAnchorB)
        {
            this.m_localAxisA = b2MathUtil.Normalize(def.localAxisA);
            this.m_enableMotor = def.enableMotor;
            this.m_maxMotorTorque = def.maxMotorTorque;
            this.m_motorSpeed = def.motorSpeed;
            this.m_frequencyHz = def.frequencyHz;
            this.m_dampingRatio = def.dampingRatio;
        }

        /// <summary>
        /// Motion across the axis is resisted; the motor drives the wheel's relative angular speed
        /// within its maximum torque.
        /// </summary>
        internal override void ComputeImpulses(float dt)
        {
            b2Vec2 axis = this.m_bodyA.GetWorldVector(this.m_localAxisA);
            this.m_impulse = this.ImpulseAlong(new b2Vec2(-axis.y, axis.x));
            this.m_angularImpulse = 0;
            this.m_motorImpulse = MotorImpulse(this.m_enableMotor, this.AngularImpulse(this.m_motorSpeed), dt * this.m_maxMotorTorque);
        }

        public void SetSpringFrequencyHz(float hz)
        {
            this.m_frequencyHz = hz;
        }

        public void SetSpringDampingRatio(float ratio)
        {
            this.m_dampingRatio = ratio;
        }

        public void EnableMotor(bool flag)
        {
            this.m_enableMotor = flag;
        }

        public void SetMotorSpeed(float speed)
        {
            this.m_motorSpeed = speed;
        }

        public void SetMaxMotorTorque(float torque)
        {
            this.m_maxMotorTorque = torque;
        }

        public float GetJointTranslation() => this.Translation(this.m_localAxisA);

        public float GetJointSpeed() => this.TranslationSpeed(this.m_localAxisA);

        public float GetMotorTorque(float inv_dt) => inv_dt * this.m_motorImpulse;
    }
}
