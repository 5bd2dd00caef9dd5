/*
 * Slider joint that keeps an axis and an anchor for the owner's body and for the connected body.
 * Each pair, together with that body's scale, is turned into a frame matrix, and both frames are
 * passed to the physics joint. Linear and angular limits and motors are stored in fields and
 * forwarded whenever the joint exists. Before that, setters only store values, and InitJoint
 * pushes all of them later. With AutoConfigureConnected true, which is the default, the connected
 * axis and anchor are derived from the owner's so both frames start aligned in world space.
 */
using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Framework.Physics3D
{
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class SliderJoint3D : Joint3D<ISliderJoint3D, SliderJointDef3D>
    {
        [DataMember]
        private Vector3 axis;

        /// <summary>
        /// Axis and anchor are expressed in the owner's local space, and the owner's scale is
        /// passed alongside them when the frame is built.
        /// </summary>
        [DataMember]
        private Vector3 anchor;

        [RenderProperty(Tag = 1)]
        [DataMember]
        public bool AutoConfigureConnected { get; set; }

        [DataMember]
        private Vector3 connectedAxis;

        /// <summary>
        /// With AutoConfigureConnected true, RefreshAxes replaces this value whenever a connected
        /// body with a transform is present. A manual value therefore lasts only while
        /// auto-configuration is off.
        /// </summary>
        [RenderProperty(AttatchToTag = 1, AttachToValue = false)]
        public Vector3 ConnectedAxis
        {
            get { return connectedAxis; }
            set 
            { 
                this.connectedAxis = value;
                this.RefreshAxes();
            }
        }

        [DataMember]
        private Vector3 connectedAnchor;

        [RenderProperty(AttatchToTag = 1, AttachToValue = false)]
        public Vector3 ConnectedAnchor
        {
            get { return connectedAnchor; }
            set 
            {
                this.connectedAnchor = value;
                this.RefreshAxes();
            }
        }

        [DataMember]
        private bool useLinearLimits;

        /// <summary>
        /// Turning limits off keeps the stored lower and upper values. RefreshLinearLimits sends a
        /// substitute pair instead, and the stored values are sent again when limits are
        /// re-enabled.
        /// </summary>
        [RenderProperty(Tag = 2)]
        public bool UseLinearLimit
        {
            get { return useLinearLimits; }
            set 
            {
                this.useLinearLimits = value;
                this.RefreshLinearLimits();
            }
        }

        [DataMember]
        private float lowerLinearLimit;

        [RenderProperty(AttatchToTag = 2, AttachToValue = true)]
        public float LowerLinearLimit
        {
            get { return lowerLinearLimit; }
            set 
            {
                // Clamped against the current upper limit, so the order of assignment matters.
                // With upper at its default 0, setting lower to 2 stores 0, so raise the upper
                // limit first.
                this.lowerLinearLimit = Math.Min(value, this.upperLinearLimit);
                this.RefreshLinearLimits();
            }
        }

        [DataMember]
        private float upperLinearLimit;

        [RenderProperty(AttatchToTag = 2, AttachToValue = true)]
        public float UpperLinearLimit
        {
            get { return upperLinearLimit; }
            set
            {
                // Mirror clamp of the lower limit: with lower at 1, setting upper to -3 stores 1,
                // which leaves a zero-width range.
                this.upperLinearLimit = Math.Max(value, this.lowerLinearLimit);
                this.RefreshLinearLimits();
            }
        }

        [DataMember]
        private bool useAngularLimits;

        [RenderProperty(Tag = 3)]
        public bool UseAngularLimit
        {
            get { return useAngularLimits; }
            set
            {
                this.useAngularLimits = value;
                this.RefreshAngularLimits();
            }
        }

        [DataMember]
        private float lowerAngularLimit;

        /// <summary>
        /// The editor shows this value through FloatRadianToDegreeConverter. Angular limits are
        /// enabled by default and both limits start at 0, so the initial angular range is [0, 0].
        /// </summary>
        [RenderProperty(AttatchToTag = 3, AttachToValue = true, ConverterType = typeof(Common.Attributes.Converters.FloatRadianToDegreeConverter))]
        public float LowerAngularLimit
        {
            get { return lowerAngularLimit; }
            set 
            {
                this.lowerAngularLimit = Math.Min(value, this.upperAngularLimit);
                this.RefreshAngularLimits();
            }
        }

        [DataMember]
        private float upperAngularLimit;

        [RenderProperty(AttatchToTag = 3, AttachToValue = true, ConverterType = typeof(Common.Attributes.Converters.FloatRadianToDegreeConverter))]
        public float UpperAngularLimit
        {
            get { return upperAngularLimit; }
            set
            {
                this.upperAngularLimit = Math.Max(value, this.lowerAngularLimit);
                this.RefreshAngularLimits();
            }
        }

        [DataMember]
        private bool useLinearMotor;

        [RenderProperty(Tag = 4)]
        public bool UseLinearMotor
        {
            get { return useLinearMotor; }
            set 
            {
                this.useLinearMotor = value;
                if (this.joint != null)
                {
                    // Each motor setter writes through to the joint only when it exists. Otherwise
                    // the field alone holds the value until InitJoint.
                    this.joint.EnableLinearMotor = value;
                }
            }
        }

        [DataMember]
        private float maxLinearMotorForce;

        [RenderProperty(AttatchToTag = 4, AttachToValue = true)]
        public float MaxLinearMotorForce
        {
            get { return maxLinearMotorForce; }
            set 
            {
                this.maxLinearMotorForce = value;
                if (this.joint != null)
                {
                    this.joint.MaxLinearMotorForce = value;
                }
            }
        }

        [DataMember]
        private float targetLinearMotorVelocity;

        [RenderProperty(AttatchToTag = 4, AttachToValue = true)]
        public float TargetLinearMotorVelocity
        {
            get { return targetLinearMotorVelocity; }
            set 
            {
                this.targetLinearMotorVelocity = value;
                if (this.joint != null)
                {
                    this.joint.TargetLinearMotorVelocity = value;
                }
            }
        }

        [DataMember]
        private bool useAngularMotor;

        [RenderProperty(Tag = 5)]
        public bool UseAngularMotor
        {
            get { return useAngularMotor; }
            set 
            {
                this.useAngularMotor = value;
                if (this.joint != null)
                {
                    this.joint.EnableAngularMotor = value;
                }
            }
        }

        [DataMember]
        private float maxAngularMotorForce;

        [RenderProperty(AttatchToTag = 5, AttachToValue = true)]
        public float MaxAngularMotorForce
        {
            get { return maxAngularMotorForce; }
            set 
            {
                this.maxAngularMotorForce = value;
                if (this.joint != null)
                {
                    this.joint.MaxAngularMotorForce = value;
                }
            }
        }

        [DataMember]
        private float targetAngularMotorVelocity;

        [RenderProperty(AttatchToTag = 5, AttachToValue = true)]
        public float TargetAngularMotorVelocity
        {
            get { return targetAngularMotorVelocity; }
            set 
            { 
                this.targetAngularMotorVelocity = value;
                if (this.joint != null)
                {
                    this.joint.TargetAngularMotorVelocity = value;
                }
            }
        }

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

        /// <summary>
        /// Cached frames built by RefreshAxes, both starting as identity. FillJointDef copies them
        /// into a new joint definition, and RefreshAxes also sends them to a live joint.
        /// </summary>
        private Matrix frameA;
        private Matrix frameB;

        /// <summary>
        /// Initializes a new instance of the <see cref="SliderJoint3D" /> class.
        /// </summary>
        public SliderJoint3D()
        {
        }

        /// <summary>
        /// Defaults the values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.frameA = Matrix.Identity;
            this.frameB = Matrix.Identity;
            this.AutoConfigureConnected = true;
            this.axis = Vector3.UnitX;
            this.connectedAxis = Vector3.UnitX;
            // Angular limits start enabled, while linear limits, motors and all limit and motor
            // values keep their type defaults.
            this.useAngularLimits = true;
        }

        /// <summary>
        /// Announces the initialize.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void InitJoint()
        {
            base.InitJoint();
            // Frames and both limit ranges are sent to the new joint before the motor settings.
            this.RefreshAxes();
            this.RefreshLinearLimits();
            this.RefreshAngularLimits();
            // Assigning each motor property to itself runs its setter, which now finds the joint
            // and forwards the stored value.
            this.UseAngularMotor = this.useAngularMotor;
            this.MaxAngularMotorForce = this.maxAngularMotorForce;
            this.TargetAngularMotorVelocity = this.targetAngularMotorVelocity;
            this.UseLinearMotor = this.useLinearMotor;
            this.MaxLinearMotorForce = this.maxLinearMotorForce;
            this.TargetLinearMotorVelocity = this.targetLinearMotorVelocity;
        }

        protected override void BodyAChanged()
        {
            this.RefreshAxes();
        }

        protected override void BodyBChanged()
        {
            this.RefreshAxes();
        }

        protected override bool FillJointDef(SliderJointDef3D jointDef)
        {
            bool result = base.FillJointDef(jointDef);
            jointDef.AFrame = this.frameA;
            jointDef.BFrame = this.frameB;
            return result;
        }

        private void RefreshAxes()
        {
            var scaleA = this.transform3D.Scale;
            // The owner's frame is rebuilt from its axis, anchor and scale on every call, even
            // before a joint exists.
            this.frameA = this.GetFrameX(ref this.axis, ref this.anchor, ref scaleA);
            // Without a connected body or its transform, frameB keeps its previous value, which is
            // identity by default.
            if ((this.connectedBody != null) && (this.connectedBody.Transform3D != null))
            {
                var scaleB = this.connectedBody.Transform3D.Scale;
                if (this.AutoConfigureConnected)
                {
                    // Owner-local to connected-local transform: the owner's world transform
                    // followed by the inverse of the connected body's world transform.
                    var m = this.transform3D.WorldTransform * this.connectedBody.Transform3D.WorldInverseTransform;
                    this.connectedAnchor = Vector3.Transform(this.anchor, m);
                    // TransformNormal drops the translation, so a pure offset between the bodies
                    // shifts the connected anchor but leaves the axis unchanged; for example,
                    // UnitX stays UnitX.
                    this.connectedAxis = Vector3.TransformNormal(this.axis, m);
                }

                this.frameB = this.GetFrameX(ref this.connectedAxis, ref this.connectedAnchor, ref scaleB);
            }

            // Frames reach a live joint here. With no joint yet, they wait in frameA and frameB
            // for FillJointDef.
            this.joint?.SetFrames(this.frameA, this.frameB);
        }

        private void RefreshLinearLimits()
        {
            if (this.joint != null)
            {
                if (this.useLinearLimits)
                {
                    this.joint.LowerLinearLimit = this.lowerLinearLimit;
                    this.joint.UpperLinearLimit = this.upperLinearLimit;
                }
                else
                {
                    // When linear limits are off, an inverted pair (lower 1, upper -1) is sent in
                    // place of the stored limits.
                    this.joint.LowerLinearLimit = 1;
                    this.joint.UpperLinearLimit = -1;
                }
            }
        }

        private void RefreshAngularLimits()
        {
            if (this.joint != null)
            {
                if (this.useAngularLimits)
                {
                    this.joint.LowerAngularLimit = this.lowerAngularLimit;
                    this.joint.UpperAngularLimit = this.upperAngularLimit;
                }
                else
                {
                    // When angular limits are off, the same inverted pair is sent as for linear
                    // limits, and the stored angular limits stay untouched.
                    this.joint.LowerAngularLimit = 1;
                    this.joint.UpperAngularLimit = -1;
                }
            }
        }

        private void RefreshLinearMotor()
        {
            if (this.joint != null)
            {
                this.joint.LowerAngularLimit = this.lowerAngularLimit;
                this.joint.UpperAngularLimit = this.upperAngularLimit;
            }
        }
    }
}
