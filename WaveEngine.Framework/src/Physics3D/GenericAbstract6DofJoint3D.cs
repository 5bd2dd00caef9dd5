/*
 * Shared base for six-degree-of-freedom joints. It fixes one frame on each body from an axis and
 * anchor pair, and bounds rotation and translation per component. RefreshAxes builds frame A from
 * Axis and Anchor, and frame B from the connected pair, which it derives from A's values while
 * AutoConfigureConnected is set. RefreshAngularLimits and RefreshLinearLimits send either the
 * stored limit vectors or a reversed range to the joint. Setters call the matching refresh,
 * InitJoint runs all three once the joint exists, and scale changes on either body rerun
 * RefreshAxes.
 */
using System.Runtime.Serialization;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework;
using WaveEngine.Common.Math;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Attributes.Converters;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Framework.Physics3D
{
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public abstract class GenericAbstract6DofJoint3D<T, K> : Joint3D<T, K>
        where T : IGeneric6DofJoint3D
        where K : GenericAbstract6DofJointDef3D<T>
    {
        [DataMember]
        private Vector3 axis, anchor, connectedAxis, connectedAnchor;

        /// <summary>
        /// The flags only choose what is sent to the joint; the limit vectors stay stored either
        /// way, so re-enabling a flag restores them.
        /// </summary>
        [DataMember]
        private bool useAngularLimits, useLinearLimits;

        [DataMember]
        private Vector3 lowerAngularLimit, upperAngularLimit;

        [DataMember]
        private Vector3 lowerLinearLimit, upperLinearLimit;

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
                this.RefreshAngularLimits();
            }
        }

        [RenderProperty(AttachToValue = true, AttatchToTag = 2, ConverterType = typeof(Vector3RadianToDegreeConverter))]
        public Vector3 LowerAngularLimit
        {
            get { return this.lowerAngularLimit; }
            set
            {
                this.lowerAngularLimit = value;
                this.RefreshAngularLimits();
            }
        }

        [RenderProperty(AttachToValue = true, AttatchToTag = 2, ConverterType = typeof(Vector3RadianToDegreeConverter))]
        public Vector3 UpperAngularLimit
        {
            get { return this.upperAngularLimit; }
            set
            {
                this.upperAngularLimit = value;
                this.RefreshAngularLimits();
            }
        }

        [RenderProperty(Tag = 3)]
        public bool UseLinearLimit
        {
            get { return this.useLinearLimits; }
            set
            {
                this.useLinearLimits = value;
                this.RefreshLinearLimits();
            }
        }

        [RenderProperty(AttachToValue = true, AttatchToTag = 3)]
        public Vector3 LowerLinearLimit
        {
            get { return this.lowerLinearLimit; }
            set
            {
                this.lowerLinearLimit = value;
                this.RefreshLinearLimits();
            }
        }

        [RenderProperty(AttachToValue = true, AttatchToTag = 3)]
        public Vector3 UpperLinearLimit
        {
            get { return this.upperLinearLimit; }
            set
            {
                this.upperLinearLimit = value;
                this.RefreshLinearLimits();
            }
        }

        public GenericAbstract6DofJoint3D() : base() { }

        protected override void DefaultValues()
        {
            base.DefaultValues();

            // With identity frames, a definition filled before RefreshAxes runs carries no offset
            // or rotation; InitJoint then replaces them through SetFrames.
            this.frameA = Matrix.Identity;
            this.frameB = Matrix.Identity;
            this.AutoConfigureConnected = true;

            this.axis = Vector3.UnitX;
            this.connectedAxis = Vector3.UnitX;
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void InitJoint()
        {
            base.InitJoint();

            // Limits are not part of the definition, so they are sent only here, after creation;
            // before a joint exists both limit refreshes do nothing.
            this.RefreshAxes();
            this.RefreshAngularLimits();
            this.RefreshLinearLimits();
        }

        protected override void BodyAChanged()
        {
            this.RefreshAxes();
        }

        protected override void BodyBChanged()
        {
            this.RefreshAxes();
        }

        protected override bool FillJointDef(K jointDef)
        {
            bool result = base.FillJointDef(jointDef);

            jointDef.AFrame = this.frameA;
            jointDef.BFrame = this.frameB;

            return result;
        }

        private void RefreshAngularLimits()
        {
            // Without a live joint nothing is sent; InitJoint sends the stored values once the
            // joint exists.
            if (this.joint != null)
            {
                if (this.useAngularLimits)
                {
                    this.joint.AngularLowerLimit = this.lowerAngularLimit;
                    this.joint.AngularUpperLimit = this.upperAngularLimit;
                }
                else
                {
                    // A disabled range is sent as a lower bound above the upper one, 1 against -1
                    // on each component, instead of the stored vectors.
                    this.joint.AngularLowerLimit = Vector3.One;
                    this.joint.AngularUpperLimit = -Vector3.One;
                }
            }
        }

        private void RefreshLinearLimits()
        {
            if (this.joint != null)
            {
                if (this.useLinearLimits)
                {
                    this.joint.LinearLowerLimit = this.lowerLinearLimit;
                    this.joint.LinearUpperLimit = this.upperLinearLimit;
                }
                else
                {
                    // Same reversed range as the angular case.
                    this.joint.LinearLowerLimit = Vector3.One;
                    this.joint.LinearUpperLimit = -Vector3.One;
                }
            }
        }

        private void RefreshAxes()
        {
            Vector3 scale = this.transform3D.Scale;
            this.frameA = this.GetFrameZ(ref this.axis, ref this.anchor, ref scale);

            // Frame B is rebuilt only when a connected body with a transform exists; otherwise it
            // keeps its last value.
            if (this.connectedBody != null && this.connectedBody.Transform3D != null)
            {
                scale = this.connectedBody.Transform3D.Scale;

                if (this.AutoConfigureConnected)
                {
                    // Maps A's anchor and axis into the connected body's local space, through this
                    // entity's world transform and then the inverse of the connected one. Example:
                    // both unrotated and unscaled, this entity at (0,0,0) and the other at
                    // (5,0,0), anchor (1,0,0) becomes (-4,0,0). Transform applies the translation
                    // to the anchor; TransformNormal leaves translation out of the axis.
                    Matrix conversion = this.transform3D.WorldTransform * this.connectedBody.Transform3D.WorldInverseTransform;
                    this.connectedAnchor = Vector3.Transform(this.anchor, conversion);
                    // Writes the fields rather than the setters, so RefreshAxes does not call
                    // itself; hand-set connected values are replaced while the flag is true.
                    this.connectedAxis = Vector3.TransformNormal(this.axis, conversion);
                }

                this.frameB = this.GetFrameZ(ref this.connectedAxis, ref this.connectedAnchor, ref scale);
            }

            // With no live joint the frames are only stored for the next FillJointDef.
            this.joint?.SetFrames(this.frameA, this.frameB);
        }
    }
}
