/*
 * Wraps Bullet's slider constraint, which lets the bodies translate along, and rotate about, a
 * single axis defined by their frames. The base class builds it through CreateJoint from the
 * definition's bodies and frames, and every property forwards straight to the native constraint
 * with no null check or validation. Only the two methods use null-conditional calls, so they do
 * nothing when no native joint exists. Several properties are read-only results that Bullet
 * computes during simulation or in CalculateTransforms.
 */
using BulletSharp;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;


namespace WaveEngine.Bullet
{
    public class BulletSliderJoint3D : BulletJoint3D<SliderConstraint, SliderJointDef3D>, ISliderJoint3D
    {
        /// <summary>
        /// Reports whether Bullet is currently solving the angular limit; it cannot be set here.
        /// </summary>
        public bool UseAngularLimit => this.joint.SolveAngularLimit;

        public float LowerAngularLimit
        {
            get => this.joint.LowerAngularLimit;
            set => this.joint.LowerAngularLimit = value;
        }

        public float UpperAngularLimit
        {
            get => this.joint.UpperAngularLimit;
            set => this.joint.UpperAngularLimit = value;
        }

        /// <summary>
        /// Reports whether Bullet is currently solving the linear limit; it is read-only, like
        /// UseAngularLimit.
        /// </summary>
        public bool UseLinearLimit => this.joint.SolveLinearLimit;

        /// <summary>
        /// The linear limits bound travel along the slider axis; the lower and upper values are
        /// passed through unchecked, so their order is the caller's job.
        /// </summary>
        public float LowerLinearLimit
        {
            get => this.joint.LowerLinearLimit;
            set => this.joint.LowerLinearLimit = value;
        }

        public float UpperLinearLimit
        {
            get => this.joint.UpperLinearLimit;
            set => this.joint.UpperLinearLimit = value;
        }

        /// <summary>
        /// While enabled, the linear motor drives toward TargetLinearMotorVelocity, using at most
        /// MaxLinearMotorForce.
        /// </summary>
        public bool EnableLinearMotor
        {
            get => this.joint.PoweredLinearMotor;
            set => this.joint.PoweredLinearMotor = value;
        }

        public float MaxLinearMotorForce
        {
            get => this.joint.MaxLinearMotorForce;
            set => this.joint.MaxLinearMotorForce = value;
        }

        public float TargetLinearMotorVelocity
        {
            get => this.joint.TargetLinearMotorVelocity;
            set => this.joint.TargetLinearMotorVelocity = value;
        }

        /// <summary>
        /// The angular motor works the same way about the slider axis, limited by
        /// MaxAngularMotorForce, which maps to Bullet's MaxAngMotorForce.
        /// </summary>
        public bool EnableAngularMotor
        {
            get => this.joint.PoweredAngularMotor;
            set => this.joint.PoweredAngularMotor = value;
        }

        public float MaxAngularMotorForce
        {
            get => this.joint.MaxAngMotorForce;
            set => this.joint.MaxAngMotorForce = value;
        }

        public float TargetAngularMotorVelocity
        {
            get => this.joint.TargetAngularMotorVelocity;
            set => this.joint.TargetAngularMotorVelocity = value;
        }

        /// <summary>
        /// The names keep Bullet's own spelling. These anchors, and the depths and positions below,
        /// are read-only values that Bullet derives from the bodies' current transforms.
        /// </summary>
        public Vector3 AncorInA => this.joint.AncorInA;

        public Vector3 AncorInB => this.joint.AncorInB;

        public float AngularDepth => this.joint.AngularDepth;

        public float AngularPosition => this.joint.AngularPosition;

        public float LinearDepth => this.joint.LinearDepth;

        public float LinearPosition => this.joint.LinearPosition;

        public Matrix CalculatedTransformA => this.joint.CalculatedTransformA;

        public Matrix CalculatedTransformB => this.joint.CalculatedTransformB;

        /// <summary>
        /// When enabled, Bullet applies FrameOffsetA and FrameOffsetB when it resolves the frames.
        /// </summary>
        public bool EnableFrameOffset
        {
            get => this.joint.UseFrameOffset;
            set => this.joint.UseFrameOffset = value;
        }

        public Matrix FrameOffsetA => this.joint.FrameOffsetA;

        public Matrix FrameOffsetB => this.joint.FrameOffsetB;

        /// <summary>
        /// Damping, restitution and softness each come in three groups: Dir applies along the axis
        /// while inside the limits, Lim applies when a limit is reached, and Ortho applies to
        /// motion across the axis. Each group has an angular and a linear value.
        /// </summary>
        public float DampingDirAngular
        {
            get => this.joint.DampingDirAngular;
            set => this.joint.DampingDirAngular = value;
        }

        public float DampingDirLinear
        {
            get => this.joint.DampingDirLinear;
            set => this.joint.DampingDirLinear = value;
        }

        public float DampingLimAngular
        {
            get => this.joint.DampingLimAngular;
            set => this.joint.DampingLimAngular = value;
        }

        public float DampingLimLinear
        {
            get => this.joint.DampingLimLinear;
            set => this.joint.DampingLimLinear = value;
        }

        public float DampingOrthoAngular
        {
            get => this.joint.DampingOrthoAngular;
            set => this.joint.DampingOrthoAngular = value;
        }

        public float DampingOrthoLinear
        {
            get => this.joint.DampingOrthoLinear;
            set => this.joint.DampingOrthoLinear = value;
        }

        /// <summary>
        /// Restitution uses the same Dir, Lim and Ortho grouping as damping.
        /// </summary>
        public float RestitutionDirAngular
        {
            get => this.joint.RestitutionDirAngular;
            set => this.joint.RestitutionDirAngular = value;
        }

        public float RestitutionDirLinear
        {
            get => this.joint.RestitutionDirLinear;
            set => this.joint.RestitutionDirLinear = value;
        }

        public float RestitutionLimAngular
        {
            get => this.joint.RestitutionLimAngular;
            set => this.joint.RestitutionLimAngular = value;
        }

        public float RestitutionLimLinear
        {
            get => this.joint.RestitutionLimLinear;
            set => this.joint.RestitutionLimLinear = value;
        }

        public float RestitutionOrthoAngular
        {
            get => this.joint.RestitutionOrthoAngular;
            set => this.joint.RestitutionOrthoAngular = value;
        }

        public float RestitutionOrthoLinear
        {
            get => this.joint.RestitutionOrthoLinear;
            set => this.joint.RestitutionOrthoLinear = value;
        }

        /// <summary>
        /// Softness uses the same Dir, Lim and Ortho grouping as damping.
        /// </summary>
        public float SoftnessDirAngular
        {
            get => this.joint.SoftnessDirAngular;
            set => this.joint.SoftnessDirAngular = value;
        }

        public float SoftnessDirLinear
        {
            get => this.joint.SoftnessDirLinear;
            set => this.joint.SoftnessDirLinear = value;
        }

        public float SoftnessLimAngular
        {
            get => this.joint.SoftnessLimAngular;
            set => this.joint.SoftnessLimAngular = value;
        }

        public float SoftnessLimLinear
        {
            get => this.joint.SoftnessLimLinear;
            set => this.joint.SoftnessLimLinear = value;
        }

        public float SoftnessOrthoAngular
        {
            get => this.joint.SoftnessOrthoAngular;
            set => this.joint.SoftnessOrthoAngular = value;
        }

        public float SoftnessOrthoLinear
        {
            get => this.joint.SoftnessOrthoLinear;
            set => this.joint.SoftnessOrthoLinear = value;
        }

        public BulletSliderJoint3D(BulletSimulation3D simulation, SliderJointDef3D def) : base(simulation, def)
        {
        }

        /// <summary>
        /// The matrices are by-value copies, so the ref call cannot change the caller's frames.
        /// </summary>
        public void SetFrames(Matrix frameA, Matrix frameB)
        {
            this.joint?.SetFramesRef(ref frameA, ref frameB);
        }

        /// <summary>
        /// Recomputes Bullet's calculated transforms and the linear position from the given body
        /// transforms; the results show up in CalculatedTransformA and CalculatedTransformB.
        /// </summary>
        public void CalculateTransforms(Matrix transA, Matrix transB)
        {
            this.joint?.CalculateTransforms(transA, transB);
        }

        /// <summary>
        /// With no second Bullet rigid body, the slider constrains body A alone using only AFrame;
        /// otherwise both bodies and both frames are used. BodyA must be a BulletRigidBody3D, or
        /// bodyA.Body throws. The trailing false is Bullet's reference-frame flag.
        /// </summary>
        protected override SliderConstraint CreateJoint()
        {
            SliderConstraint constraint = null;
            BulletRigidBody3D bodyA = this.def.BodyA as BulletRigidBody3D;
            BulletRigidBody3D bodyB = this.def.BodyB as BulletRigidBody3D;
            if (bodyB == null)
            {
                constraint = new SliderConstraint(
                    bodyA.Body,
                    this.def.AFrame,
                    false);
            }
            else
            {
                constraint = new SliderConstraint(
                    bodyA.Body,
                    bodyB.Body,
                    this.def.AFrame,
                    this.def.BFrame,
                    false);
            }

            return constraint;
        }
    }
}
