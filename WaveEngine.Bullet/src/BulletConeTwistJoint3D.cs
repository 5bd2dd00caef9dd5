/*
 * Wraps a native cone-twist constraint behind IConeTwistJoint3D, reading its state from the joint
 * field and its setup from the def field, both kept by the base class. CreateJoint builds the
 * constraint from the definition's bodies and frames. Properties read or write the native joint
 * directly with no null check, so they need it to exist. SetFrames, SetLimit and the motor methods
 * instead skip the call while it is missing. Spans, softness and relaxation have no setters here
 * and change only through SetLimit.
 */
using System;
using BulletSharp;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    /// <summary>
    /// Cone-twist joint; with no body B, body A is constrained to a fixed frame in world space.
    /// </summary>
    public class BulletConeTwistJoint3D : BulletJoint3D<ConeTwistConstraint, ConeTwistJointDef3D>, IConeTwistJoint3D
    {
        /// <summary>
        /// Read-only views of the frames held by the native joint; new frames go through SetFrames,
        /// and reading before the native joint exists throws a NullReferenceException.
        /// </summary>
        public Matrix AFrame
        {
            get
            {
                return this.joint.AFrame;
            }
        }

        public Matrix BFrame
        {
            get
            {
                return this.joint.BFrame;
            }
        }

        /// <summary>
        /// The three spans are set only through SetLimit, whose swing and twist arguments come back
        /// here in the same order.
        /// </summary>
        public float SwingSpan1
        {
            get
            {
                return this.joint.SwingSpan1;
            }
        }

        public float SwingSpan2
        {
            get
            {
                return this.joint.SwingSpan2;
            }
        }

        public float TwistSpan
        {
            get
            {
                return this.joint.TwistSpan;
            }
        }

        public bool AngularOnly
        {
            get
            {
                return this.joint.AngularOnly;
            }

            set
            {
                this.joint.AngularOnly = value;
            }
        }

        /// <summary>
        /// The native flag enum is exposed as its integer value.
        /// </summary>
        public int Flags
        {
            get
            {
                return (int)this.joint.Flags;
            }
        }

        public Matrix FrameOffsetA
        {
            get
            {
                return this.joint.FrameOffsetA;
            }
        }

        public Matrix FrameOffsetB
        {
            get
            {
                return this.joint.FrameOffsetB;
            }
        }

        /// <summary>
        /// Softness and relaxation come from the matching SetLimit parameters; there is no separate
        /// setter for either.
        /// </summary>
        public float LimitSoftness
        {
            get
            {
                return this.joint.LimitSoftness;
            }
        }

        /// <summary>
        /// This setter and SetMaxMotorImpulseNormalized write the same motor limit;
        /// IsMaxMotorImpulseNormalized tells which of the two forms was set last.
        /// </summary>
        public float MaxMotorImpulse
        {
            get
            {
                return this.joint.MaxMotorImpulse;
            }

            set
            {
                this.joint.MaxMotorImpulse = value;
            }
        }

        public float Damping
        {
            get
            {
                return this.joint.Damping;
            }

            set
            {
                this.joint.Damping = value;
            }
        }

        public float FixThresh
        {
            get
            {
                return this.joint.FixThresh;
            }

            set
            {
                this.joint.FixThresh = value;
            }
        }

        public bool IsMaxMotorImpulseNormalized
        {
            get
            {
                return this.joint.IsMaxMotorImpulseNormalized;
            }
        }

        public bool IsMotorEnabled
        {
            get
            {
                return this.joint.IsMotorEnabled;
            }

            set
            {
                // Writes go through EnableMotor; there is no plain setter on the native joint.
                this.joint.EnableMotor(value);
            }
        }

        public bool IsPastSwingLimit
        {
            get
            {
                return this.joint.IsPastSwingLimit;
            }
        }

        /// <summary>
        /// The target is a rotation and only drives the joint while IsMotorEnabled is true.
        /// </summary>
        public Quaternion MotorTarget
        {
            get
            {
                return this.joint.MotorTarget;
            }

            set
            {
                this.joint.MotorTarget = value;
            }
        }

        public float RelaxationFactor
        {
            get
            {
                return this.joint.RelaxationFactor;
            }
        }

        public int SolveSwingLimit
        {
            get
            {
                return this.joint.SolveSwingLimit;
            }
        }

        public int SolveTwistLimit
        {
            get
            {
                return this.joint.SolveTwistLimit;
            }
        }

        /// <summary>
        /// Stored here only and never passed to the native joint.
        /// </summary>
        public float TwistLimitSign { get; set; }

        public BulletConeTwistJoint3D(BulletSimulation3D simulation, ConeTwistJointDef3D def)
            : base(simulation, def)
        {
        }

        public void SetFrames(Matrix frameA, Matrix frameB)
        {
            // The null-conditional calls are no-ops until the native joint exists.
            this.joint?.SetFramesRef(ref frameA, ref frameB);
        }

        /// <summary>
        /// Defaults are softness 1, bias 0.3 and relaxation 1; spans are in radians.
        /// </summary>
        public void SetLimit(float swingSpan1, float swingSpan2, float twistSpan, float softness = 1, float biasFactor = 0.3f, float relaxationFactor = 1)
        {
            this.joint?.SetLimit(swingSpan1, swingSpan2, twistSpan, softness, biasFactor, relaxationFactor);
        }

        public void SetMotorTargetInConstraintSpace(Quaternion target)
        {
            // The target is given in constraint space rather than body space.
            this.joint?.SetMotorTargetInConstraintSpace(target);
        }

        /// <summary>
        /// Marks the impulse limit as normalized, which IsMaxMotorImpulseNormalized then reports.
        /// </summary>
        public void SetMaxMotorImpulseNormalized(float impulse)
        {
            this.joint?.SetMaxMotorImpulseNormalized(impulse);
        }

        protected override ConeTwistConstraint CreateJoint()
        {
            // Both branches below assign a joint, so unlike the fixed and gear joints a missing
            // body B still yields a constraint.
            ConeTwistConstraint joint = null;

            // BodyA must be a BulletRigidBody3D; otherwise bodyA is null and creation throws.
            BulletRigidBody3D bodyA = this.def.BodyA as BulletRigidBody3D;
            BulletRigidBody3D bodyB = this.def.BodyB as BulletRigidBody3D;

            // BodyB is null both when the definition has no body B and when it is not a
            // BulletRigidBody3D; either way BFrame is ignored and only AFrame is used.
            if (bodyB == null)
            {
                joint = new ConeTwistConstraint(bodyA.Body, this.def.AFrame);
            }
            else
            {
                joint = new ConeTwistConstraint(bodyA.Body, bodyB.Body, this.def.AFrame, this.def.BFrame);
            }

            return joint;
        }
    }
}
