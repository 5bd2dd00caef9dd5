using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics2D
{
    /// <summary>
    /// Settings shared by every 2D joint. The anchors are local to BodyA and BodyB.
    /// </summary>
    public class JointDef2D
    {
        public IRigidBody2D BodyA;

        public IRigidBody2D BodyB;

        public Vector2 LocalAnchorA;

        public Vector2 LocalAnchorB;

        public bool CollideConnected;

        public object UserData;

        public bool IsActive;

        /// <summary>
        /// The reaction above which the joint breaks; 0 makes it unbreakable.
        /// </summary>
        public float BreakPoint;
    }

    /// <summary>
    /// The generic argument only names the joint interface created; shared settings live in
    /// JointDef2D.
    /// </summary>
    public class JointDef2D<T> : JointDef2D
        where T : IJoint2D
    {
    }

    /// <summary>
    /// Motor settings of a joint; MaxMotorTorque is the maximum force of a prismatic joint.
    /// </summary>
    public struct MotorDef2D
    {
        public bool EnableMotor;

        public float MotorSpeed;

        public float MaxMotorTorque;
    }

    /// <summary>
    /// Angle limits of a revolute joint, in radians.
    /// </summary>
    public struct AngleLimitDef2D
    {
        public bool EnableLimits;

        public float LowerAngle;

        public float UpperAngle;
    }

    /// <summary>
    /// Translation limits of a prismatic joint.
    /// </summary>
    public struct TranslationLimitsDef2D
    {
        public bool EnableLimits;

        public float LowerLimit;

        public float UpperLimit;
    }

    public class DistanceJointDef2D : JointDef2D<IDistanceJoint2D>
    {
        /// <summary>
        /// The rest length between the anchors.
        /// </summary>
        public float Lenght;

        public float FrequencyHz;

        public float DampingRatio;
    }

    public class MouseJointDef2D : JointDef2D<IMouseJoint2D>
    {
        public Vector2 Target;

        public float MaxForce;

        public float FrequencyHz;

        public float DampingRatio;
    }

    public class PrismaticJointDef2D : JointDef2D<IPrismaticJoint2D>
    {
        public float ReferenceAngle;

        /// <summary>
        /// The angle of the slide axis in BodyA, in radians.
        /// </summary>
        public float AxisAngle;

        public TranslationLimitsDef2D TranslationLimitsDef;

        public MotorDef2D MotorDef;
    }

    public class RevoluteJointDef2D : JointDef2D<IRevoluteJoint2D>
    {
        public float ReferenceAngle;

        public AngleLimitDef2D AngleLimitDef;

        public MotorDef2D MotorDef;
    }

    public class RopeJointDef2D : JointDef2D<IRopeJoint2D>
    {
        public float MaxLength;
    }

    public class WeldJointDef2D : JointDef2D<IWeldJoint2D>
    {
        public float ReferenceAngle;

        public float FrequencyHz;

        public float DampingRatio;
    }

    public class WheelJointDef2D : JointDef2D<IWheelJoint2D>
    {
        /// <summary>
        /// The angle of the wheel axis in BodyA, in radians.
        /// </summary>
        public float AxisAngle;

        public float FrequencyHz;

        public float DampingRatio;

        public MotorDef2D MotorDef;
    }
}
