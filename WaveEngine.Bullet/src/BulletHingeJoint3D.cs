/*
 * Wraps a Bullet hinge constraint. The base class builds it through CreateJoint from the
 * definition's bodies and frames, and the members here read or write the native constraint
 * directly. Properties dereference the joint with no null check. The methods use null-conditional
 * calls and do nothing when no native joint exists.
 */
using System;
using BulletSharp;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;


namespace WaveEngine.Bullet
{

    public class BulletHingeJoint3D : BulletJoint3D<HingeConstraint, HingeJointDef3D>, IHingeJoint3D
    {
        public Matrix AFrame => joint.AFrame;

        public Matrix BFrame => joint.BFrame;

        public bool AngularOnly
        {
            get => joint.AngularOnly;
            set => joint.AngularOnly = value;
        }

        public bool EnableMotor
        {
            get => joint.EnableMotor;
            set => joint.EnableMotor = value;
        }

        /// <summary>
        /// Bullet's hinge flag enum is exposed as its raw integer value.
        /// </summary>
        public int Flags => (int)joint.Flags;

        public Matrix FrameOffsetA => joint.FrameOffsetA;

        public Matrix FrameOffsetB => joint.FrameOffsetB;

        public bool HasLimit => joint.HasLimit;

        public float HingeAngle => joint.HingeAngle;

        public float LimitBiasFactor => joint.LimitBiasFactor;

        public float LimitRelaxationFactor => joint.LimitRelaxationFactor;

        public float LimitSign => joint.LimitSign;

        public float LimitSoftness => joint.LimitSoftness;

        public float LowerLimit => joint.LowerLimit;

        public float MaxMotorImpulse
        {
            get => joint.MaxMotorImpulse;
            set => joint.MaxMotorImpulse = value;
        }

        /// <summary>
        /// This property is read-only here; the motor's target velocity is changed through
        /// EnableAngularMotor.
        /// </summary>
        public float MotorTargetVelocity => joint.MotorTargetVelocity;

        public int SolveLimit => joint.SolveLimit;

        public float UpperLimit => joint.UpperLimit;

        public bool UseFrameOffset
        {
            get => joint.UseFrameOffset;
            set => joint.UseFrameOffset = value;
        }

        public bool UseReferenceFrameA
        {
            get => joint.UseReferenceFrameA;
            set => joint.UseReferenceFrameA = value;
        }

        public BulletHingeJoint3D(BulletSimulation3D simulation, HingeJointDef3D def) : base(simulation, def)
        {
        }

        /// <summary>
        /// The axis is a by-value copy, so passing it by ref to the native call cannot alter the
        /// caller's vector.
        /// </summary>
        public void SetAxis(Vector3 axis)
        {
            this.joint?.SetAxisRef(ref axis);
        }

        public void SetFrames(Matrix frameA, Matrix frameB)
        {
            this.joint?.SetFramesRef(ref frameA, ref frameB);
        }

        public void SetLimit(float low, float high, float softness, float biasFactor, float relaxationFactor)
        {
            this.joint?.SetLimit(low, high, softness, biasFactor, relaxationFactor);
        }

        public void SetMotorTarget(float targetAngle, float deltaTime)
        {
            this.joint?.SetMotorTarget(targetAngle, deltaTime);
        }

        /// <summary>
        /// This overload sets the motor target from the relative rotation qAinB instead of an
        /// angle; deltaTime is passed through unchanged, as in the angle overload.
        /// </summary>
        public void SetMotorTarget(Quaternion qAinB, float deltaTime)
        {
            joint?.SetMotorTargetRef(ref qAinB, deltaTime);
        }

        public void EnableAngularMotor(bool motorEnabled, float targetVelocity, float maxMotorImpulse)
        {
            this.joint?.EnableAngularMotor(motorEnabled, targetVelocity, maxMotorImpulse);
        }

        /// <summary>
        /// With no second Bullet rigid body, the hinge constrains body A alone using only AFrame;
        /// otherwise both bodies and both frames are used. BodyA must be a BulletRigidBody3D, or
        /// bodyA.Body throws. The trailing false is Bullet's reference-frame flag.
        /// </summary>
        protected override HingeConstraint CreateJoint()
        {
            HingeConstraint constraint = null;
            BulletRigidBody3D bodyA = this.def.BodyA as BulletRigidBody3D;
            BulletRigidBody3D bodyB = this.def.BodyB as BulletRigidBody3D;
            if (bodyB == null)
            {
                constraint = new HingeConstraint(
                    bodyA.Body,
                    this.def.AFrame,
                    false);
            }
            else
            {
                constraint = new HingeConstraint(
                    bodyA.Body,
                    bodyB.Body,
                    base.def.AFrame,
                    base.def.BFrame,
                    false);
            }

            return constraint;
        }
    }

}
