/*
 * Pins a pivot on the owner's body to a pivot on the connected body. Each anchor is kept in its
 * own body's local space and handed to the physics joint scaled by that body's Transform3D.Scale.
 * With AutoConfigureConnected true, which is the default, the connected anchor is derived from the
 * owner's anchor so both pivots start at the same world point. Anchor changes, body changes and
 * joint creation all call RefreshAnchors, and FillJointDef supplies the same scaled pivots when
 * the joint definition is built.
 */
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Framework.Physics3D
{
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class PointToPointJoint3D : Joint3D<IPointToPointJoint3D, PointToPointJointDef3D>
    {
        /// <summary>
        /// Gets or sets a value indicating whether [automatic configure connected].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [automatic configure connected]; otherwise, <c>false</c>.
        /// </value>
        [RenderProperty(Tag = 1)]
        [DataMember]
        public bool AutoConfigureConnected { get; set; }

        [DataMember]
        private Vector3 anchor;

        /// <summary>
        /// Gets or sets the anchor.
        /// </summary>
        /// <value>
        /// The anchor.
        /// </value>
        public Vector3 Anchor
        {
            get { return this.anchor; }
            set
            {
                this.anchor = value;
                this.RefreshAnchors();
            }
        }

        [DataMember]
        private Vector3 connectedAnchor;

        /// <summary>
        /// With AutoConfigureConnected true, a value set here is overwritten by the next
        /// RefreshAnchors that has a joint and a connected body, including the refresh this setter
        /// triggers.
        /// </summary>
        [RenderProperty(AttatchToTag = 1, AttachToValue = false)]
        public Vector3 ConnectedAnchor
        {
            get { return connectedAnchor; }
            set 
            {
                this.connectedAnchor = value;
                this.RefreshAnchors();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointToPointJoint3D" /> class.
        /// </summary>
        public PointToPointJoint3D()
        {
        }

        /// <summary>
        /// Defaults the values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.AutoConfigureConnected = true;
        }

        protected override void InitJoint()
        {
            base.InitJoint();
            this.RefreshAnchors();
        }

        protected override void BodyAChanged()
        {
            this.RefreshAnchors();
        }

        protected override void BodyBChanged()
        {
            this.RefreshAnchors();
        }

        protected override bool FillJointDef(PointToPointJointDef3D jointDef)
        {
            bool result = base.FillJointDef(jointDef);
            // The product is per component: anchor (1, 0, 0) on a body with scale (2, 2, 2) gives
            // pivot (2, 0, 0).
            jointDef.PivotInA = this.anchor * this.transform3D.Scale;
            if (this.connectedBody != null)
            {
                jointDef.PivotInB = this.connectedAnchor * this.connectedBody.Transform3D.Scale;
            }

            return result;
        }

        private void RefreshAnchors()
        {
            // Without a joint, the stored anchors are kept unchanged and are applied later by
            // InitJoint.
            if (this.joint != null)
            {
                this.joint.LocalAnchorA = this.anchor * this.transform3D.Scale;
                if (this.AutoConfigureConnected && this.connectedBody != null)
                {
                    // Maps the owner's local space into the connected body's local space through
                    // world space. For example, with unrotated, unscaled bodies at x = 5 and x =
                    // 2, anchor (1, 0, 0) becomes world (6, 0, 0) and then connected-local (4, 0,
                    // 0).
                    var m = this.transform3D.WorldTransform * this.connectedBody.Transform3D.WorldInverseTransform;
                    this.connectedAnchor = Vector3.Transform(this.anchor, m);
                }

                if (this.connectedBody != null)
                {
                    // As with pivot A and FillJointDef, this value is multiplied by the connected
                    // body's scale.
                    this.joint.LocalAnchorB = this.connectedAnchor * this.connectedBody.Transform3D.Scale;
                }
            }
        }
    }
}
