// Stand-in for the BulletSharp binding's constraints that WaveEngine.Bullet uses
// (TypedConstraint, JointFeedback, Point2PointConstraint, HingeConstraint, SliderConstraint,
// ConeTwistConstraint, GearConstraint, FixedConstraint, Generic6DofConstraint,
// Generic6DofSpringConstraint). A constraint keeps its frames, limits and motor settings and
// answers angles and positions from its bodies. No solver runs: after each step the world works
// out the impulse that would hold the constraint against its bodies' velocities (without applying
// it), reports it as the applied impulse and disables the constraint when it exceeds the breaking
// threshold.
using System;
using WaveEngine.Common.Math;

namespace BulletSharp
{
    /// <summary>
    /// Forces and torques a constraint put on its bodies over the last step.
    /// </summary>
    public class JointFeedback
    {
        public Vector3 AppliedForceBodyA { get; internal set; }

        public Vector3 AppliedTorqueBodyA { get; internal set; }

        public Vector3 AppliedForceBodyB { get; internal set; }

        public Vector3 AppliedTorqueBodyB { get; internal set; }
    }

    /// <summary>
    /// Base of every constraint. Frames are in each body's space; without body B, frame B is fixed
    /// in the world where frame A was when the constraint was made.
    /// </summary>
    public abstract class TypedConstraint : IDisposable
    {
        internal readonly RigidBody RigidBodyA;
        internal readonly RigidBody RigidBodyB;
        protected Matrix frameA;
        protected Matrix frameB;

        protected TypedConstraint(RigidBody rigidBodyA, RigidBody rigidBodyB, Matrix frameInA, Matrix frameInB)
        {
            this.RigidBodyA = rigidBodyA;
            this.RigidBodyB = rigidBodyB;
            this.frameA = frameInA;
            this.frameB = rigidBodyB != null ? frameInB : BM.Mul(frameInA, rigidBodyA.WorldTransform);
            this.JointFeedback = new JointFeedback();
        }

        public float AppliedImpulse { get; private set; }

        /// <summary>
        /// Gets or sets the impulse above which the constraint disables itself.
        /// </summary>
        public float BreakingImpulseThreshold { get; set; } = float.MaxValue;

        public float DebugDrawSize { get; set; } = 0.3f;

        public bool IsEnabled { get; set; } = true;

        public bool NeedsFeedback { get; private set; }

        public JointFeedback JointFeedback { get; }

        public int OverrideNumSolverIterations { get; set; } = -1;

        internal Matrix WorldFrameA => BM.Mul(this.frameA, this.RigidBodyA.WorldTransform);

        internal Matrix WorldFrameB => this.RigidBodyB != null ? BM.Mul(this.frameB, this.RigidBodyB.WorldTransform) : this.frameB;

        internal virtual Vector3 PivotA => BM.GetTranslation(this.WorldFrameA);

        internal virtual Vector3 PivotB => BM.GetTranslation(this.WorldFrameB);

        public void EnableFeedback(bool needsFeedback)
        {
            this.NeedsFeedback = needsFeedback;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Works out the impulse that would hold the constraint over a step of timeStep seconds,
        /// fills the feedback when asked and breaks the constraint above its threshold.
        /// </summary>
        internal void Evaluate(float timeStep)
        {
            Vector3 rA;
            Vector3 rB;
            Vector3 impulse = this.HoldingImpulse(out rA, out rB, out Vector3 angularImpulse);
            this.AppliedImpulse = BM.Length(impulse) + BM.Length(angularImpulse);
            if (this.NeedsFeedback && timeStep > 0)
            {
                float invStep = 1f / timeStep;
                this.JointFeedback.AppliedForceBodyB = BM.Mul(impulse, invStep);
                this.JointFeedback.AppliedForceBodyA = BM.Mul(impulse, -invStep);
                this.JointFeedback.AppliedTorqueBodyB = BM.Mul(BM.Add(BM.Cross(rB, impulse), angularImpulse), invStep);
                this.JointFeedback.AppliedTorqueBodyA = BM.Mul(BM.Add(BM.Cross(rA, impulse), angularImpulse), -invStep);
            }

            if (this.AppliedImpulse > this.BreakingImpulseThreshold)
            {
                this.IsEnabled = false;
            }
        }

        /// <summary>
        /// Impulse on body B (its opposite on A) that cancels the relative velocity of the two
        /// pivots; constraints that also hold the rotation add an angular impulse.
        /// </summary>
        internal virtual Vector3 HoldingImpulse(out Vector3 rA, out Vector3 rB, out Vector3 angularImpulse)
        {
            angularImpulse = BM.Zero;
            return this.PointImpulse(out rA, out rB);
        }

        protected Vector3 PointImpulse(out Vector3 rA, out Vector3 rB)
        {
            RigidBody a = this.RigidBodyA;
            RigidBody b = this.RigidBodyB;
            rA = BM.Sub(this.PivotA, a.CenterOfMassPosition);
            rB = b != null ? BM.Sub(this.PivotB, b.CenterOfMassPosition) : BM.Zero;
            Vector3 velocityA = a.GetVelocityInLocalPoint(rA);
            Vector3 velocityB = b != null ? b.GetVelocityInLocalPoint(rB) : BM.Zero;
            Vector3 cdot = BM.Sub(velocityB, velocityA);

            Matrix3 k = Matrix3.Diagonal(BM.Mul(BM.One, a.InvMass + (b != null ? b.InvMass : 0)));
            k = k - (Matrix3.Skew(rA) * a.InvInertiaWorld * Matrix3.Skew(rA));
            if (b != null)
            {
                k = k - (Matrix3.Skew(rB) * b.InvInertiaWorld * Matrix3.Skew(rB));
            }

            return BM.Mul(k.Solve(cdot), -1);
        }

        protected Vector3 AngularHoldingImpulse()
        {
            RigidBody a = this.RigidBodyA;
            RigidBody b = this.RigidBodyB;
            Vector3 relative = BM.Sub(b != null ? b.AngularVelocity : BM.Zero, a.AngularVelocity);
            Matrix3 k = a.InvInertiaWorld;
            if (b != null)
            {
                k = k + b.InvInertiaWorld;
            }

            return BM.Mul(k.Solve(relative), -1);
        }

        /// <summary>
        /// Angle about axis (unit, world) from vector from to vector to, both projected on the plane
        /// normal to the axis.
        /// </summary>
        internal static float AngleAbout(Vector3 axis, Vector3 from, Vector3 to)
        {
            return (float)Math.Atan2(BM.Dot(BM.Cross(from, to), axis), BM.Dot(from, to));
        }

        internal static float NormalizeAngle(float angle)
        {
            angle = (float)Math.IEEERemainder(angle, 2 * Math.PI);
            return angle;
        }
    }

    /// <summary>
    /// Holds a pivot of body A on a pivot of body B (or on a fixed world point).
    /// </summary>
    public class Point2PointConstraint : TypedConstraint
    {
        public Point2PointConstraint(RigidBody rbA, Vector3 pivotInA)
            : base(rbA, null, BM.Translation(pivotInA), BM.Translation(pivotInA))
        {
        }

        public Point2PointConstraint(RigidBody rbA, RigidBody rbB, Vector3 pivotInA, Vector3 pivotInB)
            : base(rbA, rbB, BM.Translation(pivotInA), BM.Translation(pivotInB))
        {
        }

        public Vector3 PivotInA
        {
            get => BM.GetTranslation(this.frameA);
            set => this.frameA = BM.Translation(value);
        }

        public Vector3 PivotInB
        {
            get => BM.GetTranslation(this.frameB);
            set => this.frameB = BM.Translation(value);
        }
    }

    /// <summary>
    /// A hinge about the Z axis of its frames; angles are measured from frame A's X axis.
    /// </summary>
    public class HingeConstraint : TypedConstraint
    {
        public HingeConstraint(RigidBody rbA, Matrix rbAFrame, bool useReferenceFrameA)
            : base(rbA, null, rbAFrame, rbAFrame)
        {
            this.UseReferenceFrameA = useReferenceFrameA;
        }

        public HingeConstraint(RigidBody rbA, RigidBody rbB, Matrix rbAFrame, Matrix rbBFrame, bool useReferenceFrameA)
            : base(rbA, rbB, rbAFrame, rbBFrame)
        {
            this.UseReferenceFrameA = useReferenceFrameA;
        }

        public Matrix AFrame => this.frameA;

        public Matrix BFrame => this.frameB;

        public Matrix FrameOffsetA => this.frameA;

        public Matrix FrameOffsetB => this.frameB;

        public bool AngularOnly { get; set; }

        public bool EnableMotor { get; set; }

        public float MaxMotorImpulse { get; set; }

        public float MotorTargetVelocity { get; private set; }

        public HingeFlags Flags { get; } = HingeFlags.None;

        public bool UseFrameOffset { get; set; } = true;

        public bool UseReferenceFrameA { get; set; }

        public float LowerLimit { get; private set; } = 1;

        public float UpperLimit { get; private set; } = -1;

        public float LimitSoftness { get; private set; } = 0.9f;

        public float LimitBiasFactor { get; private set; } = 0.3f;

        public float LimitRelaxationFactor { get; private set; } = 1;

        /// <summary>
        /// Gets whether limits are set (lower not above upper).
        /// </summary>
        public bool HasLimit => this.LowerLimit <= this.UpperLimit;

        /// <summary>
        /// Gets the angle of frame B about the hinge axis, from frame A.
        /// </summary>
        public float HingeAngle
        {
            get
            {
                Matrix a = this.WorldFrameA;
                Matrix b = this.WorldFrameB;
                Vector3 referenceB = BM.Axis(b, 0);
                return (float)Math.Atan2(BM.Dot(BM.Axis(a, 1), referenceB), BM.Dot(BM.Axis(a, 0), referenceB));
            }
        }

        /// <summary>
        /// Gets 1 at or below the lower limit, -1 at or above the upper limit, 0 in between.
        /// </summary>
        public float LimitSign
        {
            get
            {
                if (!this.HasLimit)
                {
                    return 0;
                }

                float angle = this.HingeAngle;
                return angle <= this.LowerLimit ? 1 : (angle >= this.UpperLimit ? -1 : 0);
            }
        }

        public int SolveLimit => this.LimitSign != 0 ? 1 : 0;

        public void SetLimit(float low, float high, float softness, float biasFactor, float relaxationFactor)
        {
            this.LowerLimit = NormalizeAngle(low);
            this.UpperLimit = NormalizeAngle(high);
            this.LimitSoftness = softness;
            this.LimitBiasFactor = biasFactor;
            this.LimitRelaxationFactor = relaxationFactor;
        }

        public void EnableAngularMotor(bool enableMotor, float targetVelocity, float maxMotorImpulse)
        {
            this.EnableMotor = enableMotor;
            this.MotorTargetVelocity = targetVelocity;
            this.MaxMotorImpulse = maxMotorImpulse;
        }

        /// <summary>
        /// Sets the motor velocity that reaches targetAngle (kept within the limits) in dt seconds.
        /// </summary>
        public void SetMotorTarget(float targetAngle, float dt)
        {
            if (this.HasLimit)
            {
                targetAngle = Math.Max(this.LowerLimit, Math.Min(this.UpperLimit, targetAngle));
            }

            this.MotorTargetVelocity = dt > 0 ? (targetAngle - this.HingeAngle) / dt : 0;
        }

        /// <summary>
        /// As SetMotorTarget, with the target angle taken as the rotation of qAinB about the hinge
        /// axis of frame A.
        /// </summary>
        public void SetMotorTargetRef(ref Quaternion qAinB, float dt)
        {
            Vector3 axis = BM.Axis(this.frameA, 2);
            float twist = 2 * (float)Math.Atan2(BM.Dot(new Vector3(qAinB.X, qAinB.Y, qAinB.Z), axis), qAinB.W);
            this.SetMotorTarget(NormalizeAngle(twist), dt);
        }

        /// <summary>
        /// Turns both frames so the hinge axis is axisInA (in body A's space); the pivots stay.
        /// </summary>
        public void SetAxisRef(ref Vector3 axisInA)
        {
            Vector3 z = BM.Normalize(axisInA);
            Vector3 x = BM.Normalize(BM.Cross(Math.Abs(z.X) < 0.9f ? new Vector3(1, 0, 0) : new Vector3(0, 1, 0), z));
            Vector3 y = BM.Cross(z, x);
            this.frameA = BM.FromAxes(x, y, z, BM.GetTranslation(this.frameA));

            Matrix toB = this.RigidBodyB != null ? BM.Invert(this.RigidBodyB.WorldTransform) : BM.Identity();
            Matrix world = BM.Rotation(this.WorldFrameA);
            Matrix inB = BM.Mul(world, BM.Rotation(toB));
            this.frameB = BM.WithTranslation(inB, BM.GetTranslation(this.frameB));
        }

        public void SetFramesRef(ref Matrix frameA, ref Matrix frameB)
        {
            this.frameA = frameA;
            this.frameB = frameB;
        }
    }

    /// <summary>
    /// A slider along the X axis of its frames.
    /// </summary>
    public class SliderConstraint : TypedConstraint
    {
        public SliderConstraint(RigidBody rbA, Matrix frameInA, bool useLinearReferenceFrameA)
            : base(rbA, null, frameInA, frameInA)
        {
            this.CalculateTransforms(rbA.WorldTransform, BM.Identity());
        }

        public SliderConstraint(RigidBody rbA, RigidBody rbB, Matrix frameInA, Matrix frameInB, bool useLinearReferenceFrameA)
            : base(rbA, rbB, frameInA, frameInB)
        {
            this.CalculateTransforms(rbA.WorldTransform, rbB.WorldTransform);
        }

        public float LowerLinearLimit { get; set; } = 1;

        public float UpperLinearLimit { get; set; } = -1;

        public float LowerAngularLimit { get; set; }

        public float UpperAngularLimit { get; set; }

        public bool PoweredLinearMotor { get; set; }

        public float MaxLinearMotorForce { get; set; }

        public float TargetLinearMotorVelocity { get; set; }

        public bool PoweredAngularMotor { get; set; }

        public float MaxAngMotorForce { get; set; }

        public float TargetAngularMotorVelocity { get; set; }

        public bool UseFrameOffset { get; set; } = true;

        public Matrix FrameOffsetA => this.frameA;

        public Matrix FrameOffsetB => this.frameB;

        public float DampingDirAngular { get; set; }

        public float DampingDirLinear { get; set; }

        public float DampingLimAngular { get; set; } = 1;

        public float DampingLimLinear { get; set; } = 1;

        public float DampingOrthoAngular { get; set; } = 1;

        public float DampingOrthoLinear { get; set; } = 1;

        public float RestitutionDirAngular { get; set; } = 0.7f;

        public float RestitutionDirLinear { get; set; } = 0.7f;

        public float RestitutionLimAngular { get; set; } = 0.7f;

        public float RestitutionLimLinear { get; set; } = 0.7f;

        public float RestitutionOrthoAngular { get; set; } = 0.7f;

        public float RestitutionOrthoLinear { get; set; } = 0.7f;

        public float SoftnessDirAngular { get; set; } = 1;

        public float SoftnessDirLinear { get; set; } = 1;

        public float SoftnessLimAngular { get; set; } = 1;

        public float SoftnessLimLinear { get; set; } = 1;

        public float SoftnessOrthoAngular { get; set; } = 1;

        public float SoftnessOrthoLinear { get; set; } = 1;

        public Matrix CalculatedTransformA { get; private set; }

        public Matrix CalculatedTransformB { get; private set; }

        /// <summary>
        /// Gets the position of frame B along the slider axis from frame A.
        /// </summary>
        public float LinearPosition { get; private set; }

        /// <summary>
        /// Gets the rotation of frame B about the slider axis from frame A.
        /// </summary>
        public float AngularPosition { get; private set; }

        /// <summary>
        /// Gets how far the position is beyond its limits (0 within them or without limits).
        /// </summary>
        public float LinearDepth => Beyond(this.LinearPosition, this.LowerLinearLimit, this.UpperLinearLimit);

        public float AngularDepth => Beyond(this.AngularPosition, this.LowerAngularLimit, this.UpperAngularLimit);

        public bool SolveLinearLimit => this.LinearDepth != 0;

        public bool SolveAngularLimit => this.AngularDepth != 0;

        /// <summary>
        /// Gets, in body A's space, the point on the slider axis midway between the linear limits.
        /// </summary>
        public Vector3 AncorInA
        {
            get
            {
                Vector3 axis = BM.Axis(this.CalculatedTransformA, 0);
                Vector3 anchor = BM.Add(BM.GetTranslation(this.CalculatedTransformA), BM.Mul(axis, 0.5f * (this.LowerLinearLimit + this.UpperLinearLimit)));
                return BM.TransformPoint(anchor, BM.Invert(this.RigidBodyA.WorldTransform));
            }
        }

        /// <summary>
        /// Gets the origin of frame B in body B's space.
        /// </summary>
        public Vector3 AncorInB => BM.GetTranslation(this.frameB);

        /// <summary>
        /// Places both frames by the given body transforms and works out the positions from them.
        /// </summary>
        public void CalculateTransforms(Matrix transA, Matrix transB)
        {
            this.CalculatedTransformA = BM.Mul(this.frameA, transA);
            this.CalculatedTransformB = this.RigidBodyB != null ? BM.Mul(this.frameB, transB) : this.frameB;
            Vector3 axis = BM.Axis(this.CalculatedTransformA, 0);
            Vector3 delta = BM.Sub(BM.GetTranslation(this.CalculatedTransformB), BM.GetTranslation(this.CalculatedTransformA));
            this.LinearPosition = BM.Dot(delta, axis);
            this.AngularPosition = AngleAbout(axis, BM.Axis(this.CalculatedTransformA, 1), BM.Axis(this.CalculatedTransformB, 1));
        }

        public void SetFramesRef(ref Matrix frameA, ref Matrix frameB)
        {
            this.frameA = frameA;
            this.frameB = frameB;
        }

        /// <summary>
        /// Only motion across the axis is held.
        /// </summary>
        internal override Vector3 HoldingImpulse(out Vector3 rA, out Vector3 rB, out Vector3 angularImpulse)
        {
            this.CalculateTransforms(this.RigidBodyA.WorldTransform, this.RigidBodyB != null ? this.RigidBodyB.WorldTransform : BM.Identity());
            angularImpulse = BM.Zero;
            Vector3 impulse = this.PointImpulse(out rA, out rB);
            Vector3 axis = BM.Axis(this.CalculatedTransformA, 0);
            return BM.Sub(impulse, BM.Mul(axis, BM.Dot(impulse, axis)));
        }

        private static float Beyond(float value, float lower, float upper)
        {
            if (lower > upper)
            {
                return 0;
            }

            return value > upper ? value - upper : (value < lower ? value - lower : 0);
        }
    }

    /// <summary>
    /// A ball joint whose twist is about the X axis of its frames and whose swing is limited to an
    /// elliptic cone.
    /// </summary>
    public class ConeTwistConstraint : TypedConstraint
    {
        private Quaternion motorTarget = new Quaternion(0, 0, 0, 1);

        public ConeTwistConstraint(RigidBody rbA, Matrix rbAFrame)
            : base(rbA, null, rbAFrame, rbAFrame)
        {
        }

        public ConeTwistConstraint(RigidBody rbA, RigidBody rbB, Matrix rbAFrame, Matrix rbBFrame)
            : base(rbA, rbB, rbAFrame, rbBFrame)
        {
        }

        public Matrix AFrame => this.frameA;

        public Matrix BFrame => this.frameB;

        public Matrix FrameOffsetA => this.frameA;

        public Matrix FrameOffsetB => this.frameB;

        public ConeTwistFlags Flags { get; } = ConeTwistFlags.None;

        public bool AngularOnly { get; set; }

        public float SwingSpan1 { get; private set; } = 1e30f;

        public float SwingSpan2 { get; private set; } = 1e30f;

        public float TwistSpan { get; private set; } = 1e30f;

        public float LimitSoftness { get; private set; } = 1;

        public float RelaxationFactor { get; private set; } = 1;

        public float Damping { get; set; } = 0.01f;

        public float FixThresh { get; set; } = 0.05f;

        public float MaxMotorImpulse { get; set; } = -1;

        public bool IsMaxMotorImpulseNormalized { get; private set; }

        public bool IsMotorEnabled { get; private set; }

        /// <summary>
        /// Gets or sets the motor target: set as the orientation of A in B, kept in constraint
        /// space.
        /// </summary>
        public Quaternion MotorTarget
        {
            get => this.motorTarget;
            set
            {
                Matrix target = BM.FromQuaternion(value, BM.Zero);
                Matrix inConstraint = BM.Mul(BM.Mul(BM.Rotation(this.frameA), target), BM.Invert(BM.Rotation(this.frameB)));
                this.motorTarget = BM.ToQuaternion(inConstraint);
            }
        }

        /// <summary>
        /// Gets whether frame B's twist axis has left the swing cone.
        /// </summary>
        public bool IsPastSwingLimit
        {
            get
            {
                Matrix a = this.WorldFrameA;
                Vector3 twistB = BM.Axis(this.WorldFrameB, 0);
                float x = BM.Dot(twistB, BM.Axis(a, 0));
                float y = BM.Dot(twistB, BM.Axis(a, 1));
                float z = BM.Dot(twistB, BM.Axis(a, 2));
                float swing = (float)Math.Atan2(Math.Sqrt((y * y) + (z * z)), x);
                if (swing < 1e-6f)
                {
                    return false;
                }

                float cos = z / (float)Math.Sqrt((y * y) + (z * z));
                float sin = y / (float)Math.Sqrt((y * y) + (z * z));
                float limit = 1f / (float)Math.Sqrt(((cos * cos) / (this.SwingSpan1 * this.SwingSpan1)) + ((sin * sin) / (this.SwingSpan2 * this.SwingSpan2)));
                return swing > limit;
            }
        }

        public int SolveSwingLimit => this.IsPastSwingLimit ? 1 : 0;

        /// <summary>
        /// Gets 1 when frame B has turned about the twist axis beyond the twist span.
        /// </summary>
        public int SolveTwistLimit
        {
            get
            {
                Matrix a = this.WorldFrameA;
                Matrix b = this.WorldFrameB;
                float twist = AngleAbout(BM.Axis(a, 0), BM.Axis(a, 1), BM.Axis(b, 1));
                return Math.Abs(twist) > this.TwistSpan ? 1 : 0;
            }
        }

        public void SetLimit(float swingSpan1, float swingSpan2, float twistSpan, float softness, float biasFactor, float relaxationFactor)
        {
            this.SwingSpan1 = swingSpan1;
            this.SwingSpan2 = swingSpan2;
            this.TwistSpan = twistSpan;
            this.LimitSoftness = softness;
            this.RelaxationFactor = relaxationFactor;
        }

        public void EnableMotor(bool enable)
        {
            this.IsMotorEnabled = enable;
        }

        public void SetMotorTargetInConstraintSpace(Quaternion q)
        {
            this.motorTarget = q;
        }

        public void SetMaxMotorImpulseNormalized(float maxMotorImpulse)
        {
            this.MaxMotorImpulse = maxMotorImpulse;
            this.IsMaxMotorImpulseNormalized = true;
        }

        public void SetFramesRef(ref Matrix frameA, ref Matrix frameB)
        {
            this.frameA = frameA;
            this.frameB = frameB;
        }
    }

    /// <summary>
    /// Couples the rotations of two bodies about their axes by a ratio.
    /// </summary>
    public class GearConstraint : TypedConstraint
    {
        public GearConstraint(RigidBody rbA, RigidBody rbB, Vector3 axisInA, Vector3 axisInB, float ratio)
            : base(rbA, rbB, BM.Identity(), BM.Identity())
        {
            this.AxisA = axisInA;
            this.AxisB = axisInB;
            this.Ratio = ratio;
        }

        public Vector3 AxisA { get; set; }

        public Vector3 AxisB { get; set; }

        public float Ratio { get; set; }

        /// <summary>
        /// Only the coupled rotation is held: ratio * (wA . axisA) + (wB . axisB) = 0.
        /// </summary>
        internal override Vector3 HoldingImpulse(out Vector3 rA, out Vector3 rB, out Vector3 angularImpulse)
        {
            rA = rB = BM.Zero;
            Vector3 axisA = BM.Normalize(BM.TransformNormal(this.AxisA, this.RigidBodyA.WorldTransform));
            Vector3 axisB = BM.Normalize(BM.TransformNormal(this.AxisB, this.RigidBodyB.WorldTransform));
            float error = (this.Ratio * BM.Dot(this.RigidBodyA.AngularVelocity, axisA)) + BM.Dot(this.RigidBodyB.AngularVelocity, axisB);
            float k = (this.Ratio * this.Ratio * this.RigidBodyA.ComputeAngularImpulseDenominator(axisA)) + this.RigidBodyB.ComputeAngularImpulseDenominator(axisB);
            angularImpulse = k > 0 ? BM.Mul(axisB, -error / k) : BM.Zero;
            return BM.Zero;
        }
    }

    /// <summary>
    /// Holds frame B on frame A: no relative motion at all.
    /// </summary>
    public class FixedConstraint : TypedConstraint
    {
        public FixedConstraint(RigidBody rbA, RigidBody rbB, Matrix frameInA, Matrix frameInB)
            : base(rbA, rbB, frameInA, frameInB)
        {
        }

        public Matrix FrameOffsetA => this.frameA;

        public Matrix FrameOffsetB => this.frameB;

        public void SetFrames(Matrix frameA, Matrix frameB)
        {
            this.frameA = frameA;
            this.frameB = frameB;
        }

        internal override Vector3 HoldingImpulse(out Vector3 rA, out Vector3 rB, out Vector3 angularImpulse)
        {
            angularImpulse = this.AngularHoldingImpulse();
            return this.PointImpulse(out rA, out rB);
        }
    }

    /// <summary>
    /// Six degrees of freedom (X, Y, Z translation, then X, Y, Z rotation) each locked, limited or
    /// free: locked when lower equals upper, free when lower is above upper.
    /// </summary>
    public class Generic6DofConstraint : TypedConstraint
    {
        public Generic6DofConstraint(RigidBody rbA, Matrix frameInA, bool useLinearReferenceFrameA)
            : base(rbA, null, frameInA, frameInA)
        {
            this.UseLinearReferenceFrameA = useLinearReferenceFrameA;
        }

        public Generic6DofConstraint(RigidBody rbA, RigidBody rbB, Matrix frameInA, Matrix frameInB, bool useLinearReferenceFrameA)
            : base(rbA, rbB, frameInA, frameInB)
        {
            this.UseLinearReferenceFrameA = useLinearReferenceFrameA;
        }

        public Vector3 LinearLowerLimit { get; set; }

        public Vector3 LinearUpperLimit { get; set; }

        public Vector3 AngularLowerLimit { get; set; }

        public Vector3 AngularUpperLimit { get; set; }

        public Matrix FrameOffsetA => this.frameA;

        public Matrix FrameOffsetB => this.frameB;

        public Generic6DofFlags Flags { get; } = Generic6DofFlags.None;

        public bool UseFrameOffset { get; set; } = true;

        public bool UseLinearReferenceFrameA { get; set; }

        /// <summary>
        /// Sets the limits of one degree of freedom: 0-2 translation, 3-5 rotation.
        /// </summary>
        public void SetLimit(int axis, float lo, float hi)
        {
            if (axis < 3)
            {
                this.LinearLowerLimit = BM.Set(this.LinearLowerLimit, axis, lo);
                this.LinearUpperLimit = BM.Set(this.LinearUpperLimit, axis, hi);
            }
            else
            {
                this.AngularLowerLimit = BM.Set(this.AngularLowerLimit, axis - 3, NormalizeAngle(lo));
                this.AngularUpperLimit = BM.Set(this.AngularUpperLimit, axis - 3, NormalizeAngle(hi));
            }
        }

        public bool IsLimited(int limitIndex)
        {
            return limitIndex < 3
                ? BM.Get(this.LinearLowerLimit, limitIndex) <= BM.Get(this.LinearUpperLimit, limitIndex)
                : BM.Get(this.AngularLowerLimit, limitIndex - 3) <= BM.Get(this.AngularUpperLimit, limitIndex - 3);
        }

        /// <summary>
        /// Gets one of the X, Y, Z (Euler order) angles of frame B relative to frame A.
        /// </summary>
        public float GetAngle(int axisIndex)
        {
            Matrix relative = BM.Mul(this.WorldFrameB, BM.Invert(this.WorldFrameA));
            float sinY = Math.Max(-1, Math.Min(1, relative.M31));
            switch (axisIndex)
            {
                case 0:
                    return (float)Math.Atan2(-relative.M32, relative.M33);
                case 1:
                    return (float)Math.Asin(sinY);
                default:
                    return (float)Math.Atan2(-relative.M21, relative.M11);
            }
        }

        /// <summary>
        /// Gets one of the world axes the Euler angles turn about: frame A's X, the common
        /// perpendicular, frame B's Z.
        /// </summary>
        public Vector3 GetAxis(int axisIndex)
        {
            Vector3 axis0 = BM.Axis(this.WorldFrameA, 0);
            Vector3 axis2 = BM.Axis(this.WorldFrameB, 2);
            Vector3 axis1 = BM.Normalize(BM.Cross(axis2, axis0));
            switch (axisIndex)
            {
                case 0:
                    return BM.Normalize(BM.Cross(axis1, axis2));
                case 1:
                    return axis1;
                default:
                    return BM.Normalize(BM.Cross(axis0, axis1));
            }
        }

        /// <summary>
        /// Turns both frames to the world axes axis1 (Z) and axis2 (Y); the pivots stay.
        /// </summary>
        public void SetAxis(Vector3 axis1, Vector3 axis2)
        {
            Vector3 z = BM.Normalize(axis1);
            Vector3 y = BM.Normalize(axis2);
            Vector3 x = BM.Cross(y, z);
            Matrix world = BM.FromAxes(x, y, z, BM.Zero);
            Matrix inA = BM.Mul(world, BM.Rotation(BM.Invert(this.RigidBodyA.WorldTransform)));
            this.frameA = BM.WithTranslation(inA, BM.GetTranslation(this.frameA));
            Matrix inB = this.RigidBodyB != null ? BM.Mul(world, BM.Rotation(BM.Invert(this.RigidBodyB.WorldTransform))) : world;
            this.frameB = BM.WithTranslation(inB, BM.GetTranslation(this.frameB));
        }

        public void SetFramesRef(ref Matrix frameA, ref Matrix frameB)
        {
            this.frameA = frameA;
            this.frameB = frameB;
        }

        /// <summary>
        /// Locked translations and rotations are held.
        /// </summary>
        internal override Vector3 HoldingImpulse(out Vector3 rA, out Vector3 rB, out Vector3 angularImpulse)
        {
            Vector3 impulse = this.PointImpulse(out rA, out rB);
            Vector3 angular = this.AngularHoldingImpulse();
            Matrix frame = this.WorldFrameA;
            Vector3 heldLinear = BM.Zero;
            Vector3 heldAngular = BM.Zero;
            for (int i = 0; i < 3; i++)
            {
                Vector3 axis = BM.Axis(frame, i);
                if (BM.Get(this.LinearLowerLimit, i) == BM.Get(this.LinearUpperLimit, i))
                {
                    heldLinear = BM.Add(heldLinear, BM.Mul(axis, BM.Dot(impulse, axis)));
                }

                if (BM.Get(this.AngularLowerLimit, i) == BM.Get(this.AngularUpperLimit, i))
                {
                    heldAngular = BM.Add(heldAngular, BM.Mul(axis, BM.Dot(angular, axis)));
                }
            }

            angularImpulse = heldAngular;
            return heldLinear;
        }
    }

    /// <summary>
    /// A six degrees of freedom constraint with a spring on each degree; the springs' settings are
    /// kept.
    /// </summary>
    public class Generic6DofSpringConstraint : Generic6DofConstraint
    {
        private readonly bool[] springEnabled = new bool[6];
        private readonly float[] stiffness = new float[6];
        private readonly float[] damping = { 1, 1, 1, 1, 1, 1 };
        private readonly float[] equilibriumPoint = new float[6];

        public Generic6DofSpringConstraint(RigidBody rbA, Matrix frameInA, bool useLinearReferenceFrameA)
            : base(rbA, frameInA, useLinearReferenceFrameA)
        {
        }

        public Generic6DofSpringConstraint(RigidBody rbA, RigidBody rbB, Matrix frameInA, Matrix frameInB, bool useLinearReferenceFrameA)
            : base(rbA, rbB, frameInA, frameInB, useLinearReferenceFrameA)
        {
        }

        public void EnableSpring(int index, bool onOff)
        {
            this.springEnabled[index] = onOff;
        }

        public void SetStiffness(int index, float stiffness)
        {
            this.stiffness[index] = stiffness;
        }

        public void SetDamping(int index, float damping)
        {
            this.damping[index] = damping;
        }

        public void SetEquilibriumPoint(int index, float val)
        {
            this.equilibriumPoint[index] = val;
        }
    }
}
