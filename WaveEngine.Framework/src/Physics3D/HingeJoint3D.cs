/*
 * Joins two bodies through frames built around an axis, with an optional angular range and an
 * optional angular motor on that joint. Frame A comes from Axis and Anchor, and frame B from the
 * connected pair, which is derived from A's values while AutoConfigureConnected is set. Range
 * settings, including softness, bias and relaxation, reach the joint together through SetLimit,
 * and motor settings together through EnableAngularMotor. Each setter calls its refresh. InitJoint
 * runs the limit, axis and motor refreshes in that order once the joint exists.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using WaveEngine.Framework.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Attributes.Converters;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Framework.Physics3D
{
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class HingeJoint3D : Joint3D<IHingeJoint3D, HingeJointDef3D>
    {
        [DataMember]
        private Vector3 axis, anchor, connectedAxis, connectedAnchor;

        [DataMember]
        private bool useAngularLimits;

        [DataMember]
        private float lowerAngularLimit;

        [DataMember]
        private float upperAngularLimit;

        [DataMember]
        private bool useMotor;

        [DataMember]
        private float motorTargetVelocity;

        [DataMember]
        private float maxMotorImpulse;

        /// <summary>
        /// Tuning values sent with every SetLimit call, whether the range is enabled or not;
        /// DefaultValues sets them to 0.9, 0.3 and 1.0.
        /// </summary>
        [DataMember]
        private float limitSoftness,
                       limitBiasFactor,
                       limitRelaxationFactor;

        /// <summary>
        /// Derived and not serialized; recomputed by RefreshAxes and identity until it first runs.
        /// </summary>
        private Matrix frameA;
        private Matrix frameB;

        public Vector3 Axis
        {
            get { return this.axis; }
            set
            {
                this.axis = value;
                this.RefreshAxes();
            }
        }

        public Vector3 Anchor
        {
            get { return this.anchor; }
            set
            {
                this.anchor = value;
                this.RefreshAxes();
            }
        }

        [DataMember]
        [RenderProperty(Tag = 1)]
        public bool AutoConfigureConnected { get; set; }

        [RenderProperty(AttatchToTag = 1, AttachToValue = false)]
        public Vector3 ConnectedAxis
        {
            get { return this.connectedAxis; }
            set
            {
                this.connectedAxis = value;
                this.RefreshAxes();
            }
        }

        [RenderProperty(AttatchToTag = 1, AttachToValue = false)]
        public Vector3 ConnectedAnchor
        {
            get { return this.connectedAnchor; }
            set
            {
                this.connectedAnchor = value;
                this.RefreshAxes();
            }
        }

        [RenderProperty(Tag = 2)]
        public bool UseAngularLimit
        {
            get { return this.useAngularLimits; }
            set
            {
                this.useAngularLimits = value;
                this.RefreshLimits();
            }
        }

        [RenderProperty(AttachToValue = true, AttatchToTag = 2, ConverterType = typeof(FloatRadianToDegreeConverter))]
        public float LowerAngularLimit
        {
            get { return this.lowerAngularLimit; }
            set
            {
                // Clamped so lower never exceeds the current upper value, and order matters. With
                // both at 0, setting Lower to 1 stores 0, so raise UpperAngularLimit first. Fields
                // restored by the data contract serializer bypass this clamp.
                this.lowerAngularLimit = Math.Min(value, this.upperAngularLimit);
                this.RefreshLimits();
            }
        }

        [RenderProperty(AttachToValue = true, AttatchToTag = 2, ConverterType = typeof(FloatRadianToDegreeConverter))]
        public float UpperAngularLimit
        {
            get { return this.upperAngularLimit; }
            set
            {
                // Clamped so upper never drops below the current lower value; with lower at 0.5,
                // setting -1 stores 0.5.
                this.upperAngularLimit = Math.Max(value, this.lowerAngularLimit);
                this.RefreshLimits();
            }
        }

        [RenderPropertyAsSlider(0.0f, 1.0f, 100.0f, AttachToValue = true, AttatchToTag = 2)]
        public float LimitSoftness
        {
            get { return this.limitSoftness; }
            set
            {
                this.limitSoftness = value;
                this.RefreshLimits();
            }
        }

        [RenderPropertyAsSlider(0.0f, 1.0f, 100.0f, AttachToValue = true, AttatchToTag = 2)]
        public float LimitBiasFactor
        {
            get { return this.limitBiasFactor; }
            set
            {
                this.limitBiasFactor = value;
                this.RefreshLimits();
            }
        }

        [RenderPropertyAsSlider(0.0f, 1.0f, 100.0f, AttachToValue = true, AttatchToTag = 2)]
        public float LimitRelaxationFactor
        {
            get { return this.limitRelaxationFactor; }
            set
            {
                this.limitRelaxationFactor = value;
                this.RefreshLimits();
            }
        }

        [RenderProperty(Tag = 3)]
        public bool UseMotor
        {
            get { return this.useMotor; }
            set
            {
                this.useMotor = value;
                this.RefreshMotor();
            }
        }

        [RenderProperty(AttachToValue = true, AttatchToTag = 3)]
        public float MotorTargetVelocity
        {
            get { return this.motorTargetVelocity; }
            set
            {
                this.motorTargetVelocity = value;
                this.RefreshMotor();
            }
        }

        /// <summary>
        /// Reads and writes maxMotorImpulse, which is sent as the third argument of
        /// EnableAngularMotor.
        /// </summary>
        [RenderProperty(AttachToValue = true, AttatchToTag = 3)]
        public float MotorTargetImpulse
        {
            get { return this.maxMotorImpulse; }
            set
            {
                this.maxMotorImpulse = value;
                this.RefreshMotor();
            }
        }

        public HingeJoint3D() : base() { }

        protected override void DefaultValues()
        {
            base.DefaultValues();

            this.frameA = Matrix.Identity;
            this.frameB = Matrix.Identity;
            // Starting true means the connected axis and anchor follow A's until the flag is
            // turned off.
            this.AutoConfigureConnected = true;

            this.axis = Vector3.UnitX;
            this.connectedAxis = Vector3.UnitX;

            this.limitSoftness = 0.9f;
            this.limitBiasFactor = 0.3f;
            this.limitRelaxationFactor = 1.0f;
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void InitJoint()
        {
            base.InitJoint();

            // Runs after the joint exists because each refresh skips its work while joint is null;
            // limits go first, then frames, then the motor.
            this.RefreshLimits();
            this.RefreshAxes();
            this.RefreshMotor();
        }

        protected override void BodyAChanged()
        {
            this.RefreshAxes();
        }

        protected override void BodyBChanged()
        {
            this.RefreshAxes();
        }

        protected override bool FillJointDef(HingeJointDef3D jointDef)
        {
            bool result = base.FillJointDef(jointDef);

            jointDef.AFrame = this.frameA;
            jointDef.BFrame = this.frameB;

            return result;
        }

        private void RefreshMotor()
        {
            // Flag, velocity and impulse are always sent together, so disabling the motor keeps
            // the stored velocity and impulse for later.
            if (this.joint != null)
            {
                this.joint.EnableAngularMotor(this.useMotor, this.motorTargetVelocity, this.maxMotorImpulse);
            }
        }

        private void RefreshLimits()
        {
            if (this.joint != null)
            {
                if (this.useAngularLimits)
                {
                    this.joint.SetLimit(this.lowerAngularLimit, this.upperAngularLimit, this.limitSoftness, this.limitBiasFactor, this.limitRelaxationFactor);
                }
                else
                {
                    // A disabled range is sent as lower 1 above upper -1, with the same softness,
                    // bias and relaxation.
                    this.joint.SetLimit(1.0f, -1.0f, this.limitSoftness, this.limitBiasFactor, this.limitRelaxationFactor);
                }
            }
        }

        private void RefreshAxes()
        {
            Vector3 scale = this.transform3D.Scale;
            this.frameA = this.GetFrameZ(ref this.axis, ref this.anchor, ref scale);

            // Frame B is rebuilt only when a connected body with a transform exists; otherwise its
            // previous value stays.
            if (this.connectedBody != null && this.connectedBody.Transform3D != null)
            {
                scale = this.connectedBody.Transform3D.Scale;

                if (this.AutoConfigureConnected)
                {
                    // Operands are ordered as in the fixed and six-degree-of-freedom
                    // joints; the product order decides which transform applies first.
                    Matrix conversion = this.transform3D.WorldTransform * this.connectedBody.Transform3D.WorldInverseTransform;
                    // Example: both unrotated and unscaled, this entity at the origin and the
                    // other at (0,3,0), anchor (0,1,0) becomes (0,-2,0); TransformNormal keeps
                    // translation out of the axis.
                    this.connectedAnchor = Vector3.Transform(this.anchor, conversion);
                    // Writes the fields rather than the setters, so RefreshAxes does not recurse;
                    // hand-set connected values are replaced while the flag is true.
                    this.connectedAxis = Vector3.TransformNormal(this.axis, conversion);
                }

                this.frameB = this.GetFrameZ(ref this.connectedAxis, ref this.connectedAnchor, ref scale);
            }
            // With no joint yet, the frames are kept for FillJointDef.
            this.joint?.SetFrames(this.frameA, this.frameB);
        }
    }
}
