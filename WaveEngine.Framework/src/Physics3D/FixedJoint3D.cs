/*
 * Welds this entity's rigid body to a connected body by giving the simulation two frames, one for
 * each body, built from an axis and an anchor. RefreshAxes builds frame A from Axis and Anchor.
 * When a connected body exists, it also builds frame B from ConnectedAxis and ConnectedAnchor,
 * first deriving those from A's values while AutoConfigureConnected is set. Every axis or anchor
 * setter, each scale change on either body, and InitJoint rerun it. The frames reach the joint
 * through FillJointDef at creation and through SetFrames afterwards.
 */
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Framework.Physics3D
{
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class FixedJoint3D : Joint3D<IFixedJoint3D, FixedJointDef3D>
    {
        [DataMember]
        private Vector3 axis, anchor, connectedAxis, connectedAnchor;

        /// <summary>
        /// Not serialized and identity until RefreshAxes first runs, so a definition filled before
        /// that carries identity frames; InitJoint then sends the computed frames through
        /// SetFrames.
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

        public FixedJoint3D() : base() { }

        protected override void DefaultValues()
        {
            base.DefaultValues();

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
            this.RefreshAxes();
        }

        protected override void BodyAChanged()
        {
            this.RefreshAxes();
        }

        protected override void BodyBChanged()
        {
            this.RefreshAxes();
        }

        protected override bool FillJointDef(FixedJointDef3D jointDef)
        {
            bool result = base.FillJointDef(jointDef);

            jointDef.AFrame = this.frameA;
            jointDef.BFrame = this.frameB;

            return result;
        }

        private void RefreshAxes()
        {
            Vector3 scale = this.transform3D.Scale;
            this.frameA = this.GetFrameZ(ref this.axis, ref this.anchor, ref scale);

            if (this.connectedBody != null && this.connectedBody.Transform3D != null)
            {
                scale = this.connectedBody.Transform3D.Scale;

                // Writes the fields rather than the setters, so RefreshAxes does not call itself;
                // while this flag is true, any ConnectedAxis or ConnectedAnchor set by hand is
                // overwritten here.
                if (this.AutoConfigureConnected)
                {
                    Matrix conversion = this.transform3D.WorldTransform * this.connectedBody.Transform3D.WorldInverseTransform;
                    this.connectedAnchor = Vector3.Transform(this.anchor, conversion);
                    this.connectedAxis = Vector3.TransformNormal(this.axis, conversion);
                }

                this.frameB = this.GetFrameZ(ref this.connectedAxis, ref this.connectedAnchor, ref scale);
            }
            // With no live joint the frames are only kept for the next FillJointDef.
            this.joint?.SetFrames(this.frameA, this.frameB);
        }
    }
}
