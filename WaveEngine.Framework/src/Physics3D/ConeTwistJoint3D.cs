/*
 * Connects this entity's body to a connected body with a cone twist constraint. Settings are kept
 * in serialized fields and copied onto the physics joint whenever it exists. RefreshAxes turns the
 * axis and anchor of each side into the frames handed to the joint, and can derive the connected
 * side from the current world transforms; RefreshLimits pushes the swing and twist limits. Setters
 * store first and forward only when the joint exists, and InitJoint replays every stored value
 * once the base has made the joint.
 */
using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Attributes.Converters;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Cone Twist Joint
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class ConeTwistJoint3D : Joint3D<IConeTwistJoint3D, ConeTwistJointDef3D>
    {
        #region Private attributes

        /// <summary>
        /// Axis and anchor are in this body's local space; connectedAxis and connectedAnchor are in
        /// the connected body's local space.
        /// </summary>
        [DataMember]
        private Vector3 axis;
        [DataMember]
        private Vector3 anchor;
        [DataMember]
        private Vector3 connectedAxis;
        [DataMember]
        private Vector3 connectedAnchor;
        /// <summary>
        /// X and Y hold the two swing spans and Z the twist span, in radians, passed in that order
        /// to SetLimit.
        /// </summary>
        [DataMember]
        private Vector3 limits;
        [DataMember]
        private float limitSoftness;
        [DataMember]
        private float limitBiasFactor;
        [DataMember]
        private float limitRelaxationFactor;
        [DataMember]
        private bool angularOnly;
        [DataMember]
        private float damping;
        [DataMember]
        private float fixThresh;
        /// <summary>
        /// The motor fields start off, with a zero impulse, because DefaultValues leaves them
        /// untouched.
        /// </summary>
        [DataMember]
        private bool useMotor;
        [DataMember]
        private Quaternion motorTarget;
        [DataMember]
        private float maxMotorImpulse;

        /// <summary>
        /// The frames are not serialized; RefreshAxes rebuilds them from the axes, anchors and
        /// scales.
        /// </summary>
        private Matrix frameA;
        private Matrix frameB;
        #endregion

        #region Public properties

        /// <summary>
        /// The joint axis (UnitX by default).
        /// </summary>
        public Vector3 Axis
        {
            get
            {
                return this.axis;
            }

            set
            {
                this.axis = value;
                // Rebuilds both frames, since the connected side may be derived from this axis.
                this.RefreshAxes();
            }
        }

        /// <summary>
        /// The joint anchor.
        /// </summary>
        public Vector3 Anchor
        {
            get
            {
                return this.anchor;
            }

            set
            {
                this.anchor = value;
                this.RefreshAxes();
            }
        }

        /// <summary>
        /// Determines whether the ConnectedAnchor and ConnectedAxis properties are taken automatically.
        /// </summary>
        [DataMember]
        [RenderProperty(Tag = 1)]
        public bool AutoConfigureConnected { get; set; }

        /// <summary>
        /// Gets or sets the connected joint axis.
        /// </summary>
        [RenderProperty(AttatchToTag = 1, AttachToValue = false)]
        public Vector3 ConnectedAxis
        {
            get
            {
                return this.connectedAxis;
            }

            set
            {
                // With AutoConfigureConnected on, the next RefreshAxes call, including the one
                // just below, overwrites this value from Axis, Anchor and the world transforms. A
                // hand-set value sticks only when that flag is off.
                this.connectedAxis = value;
                this.RefreshAxes();
            }
        }

        /// <summary>
        /// Gets or sets the connected joint anchor.
        /// </summary>
        [RenderProperty(AttatchToTag = 1, AttachToValue = false)]
        public Vector3 ConnectedAnchor
        {
            get
            {
                return this.connectedAnchor;
            }

            set
            {
                // As with ConnectedAxis, a hand-set value is kept only when AutoConfigureConnected
                // is off.
                this.connectedAnchor = value;
                this.RefreshAxes();
            }
        }

        /// <summary>
        /// The cone twist joint settings (swing spans of PI/4 and twist span of 2 PI by default).
        /// </summary>
        [RenderProperty(ConverterType = typeof(Vector3RadianToDegreeConverter))]
        public Vector3 ConeTwistSettings
        {
            get
            {
                return this.limits;
            }

            set
            {
                this.limits = value;
                // Any change to one limit resends all six limit values together through
                // RefreshLimits.
                this.RefreshLimits();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether only the angular position is restricted using the cone twist (false by default).
        /// </summary>
        public bool AngularOnly
        {
            get
            {
                return this.angularOnly;
            }

            set
            {
                this.angularOnly = value;
                // Before the joint exists the value is only stored; InitJoint forwards it later.
                if (this.joint != null)
                {
                    this.joint.AngularOnly = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the damping.
        /// </summary>
        public float Damping
        {
            get
            {
                return this.damping;
            }

            set
            {
                this.damping = value;
                if (this.joint != null)
                {
                    this.joint.Damping = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the fix threshold (0.05f by default).
        /// </summary>
        public float FixThresh
        {
            get
            {
                return this.fixThresh;
            }

            set
            {
                this.fixThresh = value;
                if (this.joint != null)
                {
                    this.joint.FixThresh = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the limit softness (1.0f by default).
        /// </summary>
        [RenderPropertyAsSlider(0, 1, 100, AttachToValue = true, AttatchToTag = 2)]
        public float LimitSoftness
        {
            get
            {
                return this.limitSoftness;
            }

            set
            {
                this.limitSoftness = value;
                this.RefreshLimits();
            }
        }

        /// <summary>
        /// Gets or sets the limit bias factor.
        /// </summary>
        [RenderPropertyAsSlider(0, 1, 100)]
        public float LimitBiasFactor
        {
            get
            {
                return this.limitBiasFactor;
            }

            set
            {
                this.limitBiasFactor = value;
                this.RefreshLimits();
            }
        }

        /// <summary>
        /// Gets or sets the relaxation factor.
        /// </summary>
        [RenderPropertyAsSlider(0, 1, 100)]
        public float LimitRelaxationFactor
        {
            get
            {
                return this.limitRelaxationFactor;
            }

            set
            {
                this.limitRelaxationFactor = value;
                this.RefreshLimits();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether use the motor functionality.
        /// </summary>
        [RenderProperty(Tag = 2)]
        public bool UseMotor
        {
            get
            {
                return this.useMotor;
            }

            set
            {
                // Turning the motor on or off is forwarded at once when the joint exists;
                // MotorTarget and MaxMotorImpulse are forwarded by their own setters.
                this.useMotor = value;
                if (this.joint != null)
                {
                    this.joint.IsMotorEnabled = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the motor target.
        /// </summary>
        [DontRenderProperty]
        public Quaternion MotorTarget
        {
            get
            {
                return this.motorTarget;
            }

            set
            {
                this.motorTarget = value;
                if (this.joint != null)
                {
                    this.joint.MotorTarget = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the motor target as a UVW rotation vector
        /// </summary>
        [RenderProperty(typeof(Vector3RadianToDegreeConverter), AttachToValue = true, AttatchToTag = 2)]
        public Vector3 MotorTargetRotation
        {
            get => Quaternion.ToEuler(this.motorTarget);
            // Y is taken as yaw, X as pitch and Z as roll. Assigning through MotorTarget also
            // forwards the result to the joint.
            set { this.MotorTarget = Quaternion.CreateFromYawPitchRoll(value.Y, value.X, value.Z); }
        }

        /// <summary>
        /// Gets or sets the maximum motor impulse.
        /// </summary>
        [RenderProperty(AttachToValue = true, AttatchToTag = 2)]
        public float MaxMotorImpulse
        {
            get
            {
                return this.maxMotorImpulse;
            }

            set
            {
                this.maxMotorImpulse = value;
                if (this.joint != null)
                {
                    this.joint.MaxMotorImpulse = value;
                }
            }
        }
        #endregion

        #region Initialize

        /// <inheritdoc />
        protected override void DefaultValues()
        {
            base.DefaultValues();
            // The frames start as identity; frameB keeps that value until a connected body with a
            // transform is present.
            this.frameA = Matrix.Identity;
            this.frameB = Matrix.Identity;
            this.AutoConfigureConnected = true;
            this.axis = Vector3.UnitX;
            this.connectedAxis = Vector3.UnitX;
            this.limitSoftness = 1f;
            this.limitBiasFactor = 0.3f;
            this.limitRelaxationFactor = 1f;
            // Swing spans of a quarter turn each (about 0.785 rad) and a full-turn twist span
            // (about 6.283 rad).
            this.limits = new Vector3((float)Math.PI * 0.25f, (float)Math.PI * 0.25f, (float)Math.PI * 2);
            this.angularOnly = false;
            this.damping = 0.01f;
            // Values are written to fields directly, so nothing is forwarded to a joint here.
            this.fixThresh = 0.05f;
        }

        /// <inheritdoc />
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <inheritdoc />
        protected override void InitJoint()
        {
            base.InitJoint();

            // Frames and limits are resent first. Then each remaining property is assigned its own
            // stored value, so its setter forwards it to the newly made joint.
            this.RefreshAxes();
            this.RefreshLimits();

            this.FixThresh = this.fixThresh;
            this.AngularOnly = this.angularOnly;
            this.Damping = this.damping;
            this.UseMotor = this.useMotor;
            this.MotorTarget = this.motorTarget;
            this.MaxMotorImpulse = this.maxMotorImpulse;
        }

        /// <inheritdoc />
        protected override void BodyAChanged()
        {
            // The frames depend on both bodies' transforms, so a change to either body recomputes
            // them.
            this.RefreshAxes();
        }

        /// <inheritdoc />
        protected override void BodyBChanged()
        {
            // Same reason as BodyAChanged.
            this.RefreshAxes();
        }

        /// <inheritdoc />
        protected override bool FillJointDef(ConeTwistJointDef3D jointDef)
        {
            var result = base.FillJointDef(jointDef);
            // The definition receives the frames as computed by the last RefreshAxes call.
            jointDef.AFrame = this.frameA;
            jointDef.BFrame = this.frameB;
            return result;
        }
        #endregion

        #region Private methods

        private void RefreshAxes()
        {
            // This side's frame comes from the base GetFrameX, using Axis, Anchor and this
            // transform's scale.
            var scaleA = this.transform3D.Scale;
            this.frameA = this.GetFrameX(ref this.axis, ref this.anchor, ref scaleA);

            // Without a connected body that has a transform, frameB is left at its previous value.
            if (this.connectedBody != null && this.connectedBody.Transform3D != null)
            {
                var scaleB = this.connectedBody.Transform3D.Scale;
                if (this.AutoConfigureConnected == true)
                {
                    // A's world matrix followed by B's inverse world matrix maps points in A's
                    // local space into B's local space.
                    var bodyAtoBTransform = this.transform3D.WorldTransform * this.connectedBody.Transform3D.WorldInverseTransform;
                    // Example: with no rotation or scale, A at world (2,0,0), B at the origin and
                    // Anchor (1,0,0), the anchor lies at world (3,0,0), so ConnectedAnchor becomes
                    // (3,0,0). The axis uses TransformNormal, which ignores translation, so UnitX
                    // stays UnitX.
                    this.connectedAnchor = Vector3.Transform(this.anchor, bodyAtoBTransform);
                    this.connectedAxis = Vector3.TransformNormal(this.axis, bodyAtoBTransform);
                }

                // The connected frame uses B's scale, whether the connected values were derived or
                // set by hand.
                this.frameB = this.GetFrameX(ref this.connectedAxis, ref this.connectedAnchor, ref scaleB);
            }

            if (this.joint != null)
            {
                // Both frames are sent together even if only one changed.
                this.joint.SetFrames(this.frameA, this.frameB);
            }
        }

        private void RefreshLimits()
        {
            // Without a joint the limits are only kept in fields; InitJoint calls this again once
            // the joint exists.
            if (this.joint != null)
            {
                this.joint.SetLimit(this.limits.X, this.limits.Y, this.limits.Z, this.limitSoftness, this.limitBiasFactor, this.limitRelaxationFactor);
            }
        }
        #endregion
    }
}
