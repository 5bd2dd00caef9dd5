/*
 * Plain definition objects for 3D joints, holding settings as public fields and doing no checks of
 * their own. The non-generic JointDef3D carries what every joint shares: the two rigid bodies,
 * whether they collide, user data, an active flag, a break point and a feedback flag.
 * JointDef3D<T> subclasses it only to tie a definition to a joint interface T constrained to
 * IJoint3D. Each concrete definition adds its own fields: most add two Matrix frames that start as
 * identity, the gear definition adds two axes and a ratio, and the point-to-point definition adds
 * two pivots.
 */
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics3D
{
    public class ConeTwistJointDef3D : JointDef3D<IConeTwistJoint3D>
    {
        public Matrix AFrame = Matrix.Identity;

        public Matrix BFrame = Matrix.Identity;

        public bool UseLimits;

        public float LowLimit;

        public float HighLimit;

        public bool UseMotor;

        public float MotorTargetVelocity;

        public float MaxMotorImpulse;
    }

    public class GearJointDef3D : JointDef3D<IGearJoint3D>
    {
        public Vector3 AxisInA = Vector3.UnitY;

        public Vector3 AxisInB = Vector3.UnitY;

        /// <summary>
        /// Starts at 1, and both axes above start at Vector3.UnitY.
        /// </summary>
        public float Ratio = 1;
    }

    public class FixedJointDef3D : JointDef3D<IFixedJoint3D>
    {
        public Matrix AFrame = Matrix.Identity;

        public Matrix BFrame = Matrix.Identity;
    }

    /// <summary>
    /// Holds the frames for both Generic6Dof definitions; the constraint lets T be only
    /// IGeneric6DofJoint3D or an interface that extends it.
    /// </summary>
    public abstract class GenericAbstract6DofJointDef3D<T> : JointDef3D<T>
        where T : IGeneric6DofJoint3D
    {
        public Matrix AFrame = Matrix.Identity;

        public Matrix BFrame = Matrix.Identity;
    }

    public class Generic6DofSpringJointDef3D : GenericAbstract6DofJointDef3D<IGeneric6DofSpringJoint3D>
    {
    }

    public class SliderJointDef3D : JointDef3D<ISliderJoint3D>
    {
        public Matrix AFrame = Matrix.Identity;

        public Matrix BFrame = Matrix.Identity;
    }

    /// <summary>
    /// Adds no members; the type argument only records which joint interface the definition
    /// targets.
    /// </summary>
    public class JointDef3D<T> : JointDef3D
        where T : IJoint3D
    {
    }

    public class HingeJointDef3D : JointDef3D<IHingeJoint3D>
    {
        public Matrix AFrame = Matrix.Identity;

        public Matrix BFrame = Matrix.Identity;
    }

    public class PointToPointJointDef3D : JointDef3D<IPointToPointJoint3D>
    {
        /// <summary>
        /// Neither pivot has an initializer, so both start at Vector3's default value.
        /// </summary>
        public Vector3 PivotInA;

        public Vector3 PivotInB;
    }

    public class JointDef3D
    {
        public IRigidBody3D BodyA;

        public IRigidBody3D BodyB;

        public bool CollideConnected = false;

        public object UserData = null;

        /// <summary>
        /// IsActive and BreakPoint have no initializers, so they start at false and 0.
        /// </summary>
        public bool IsActive;

        public float BreakPoint;

        public bool NeedsJointFeedback = false;
    }

    public class Generic6DofJointDef3D : GenericAbstract6DofJointDef3D<IGeneric6DofJoint3D>
    {
    }
}
