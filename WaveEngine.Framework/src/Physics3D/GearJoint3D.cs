/*
 * Links the rotation of this entity's body to a connected body about one axis on each side, scaled
 * by Ratio, through a gear joint. The axes are kept in serialized fields and copied to the joint
 * whenever it exists. RefreshAxes can derive the connected axis from the current world transforms,
 * and InitJoint replays the stored axes and ratio once the base has created the joint.
 */
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// GearJoint3D
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class GearJoint3D : Joint3D<IGearJoint3D, GearJointDef3D>
    {
        #region Private attributes

        /// <summary>
        /// Axis is in this body's local space; connectedAxis is in the connected body's. Only
        /// directions are used, so there are no anchors.
        /// </summary>
        [DataMember]
        private Vector3 axis;
        [DataMember]
        private Vector3 connectedAxis;
        [DataMember]
        private float ratio;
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
                this.RefreshAxes();
            }
        }

        /// <summary>
        /// Determines whether the ConnectedAxis property is taken automatically.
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
                // With AutoConfigureConnected on, the RefreshAxes call below recomputes this value
                // from Axis, so a hand-set value is kept only when the flag is off.
                this.connectedAxis = value;
                this.RefreshAxes();
            }
        }

        /// <summary>
        /// Gets or sets the ratio.
        /// </summary>
        public float Ratio
        {
            get
            {
                return this.ratio;
            }

            set
            {
                this.ratio = value;
                if (this.joint != null)
                {
                    // The value is always stored, but forwarded only once the joint exists.
                    this.joint.Ratio = this.ratio;
                }
            }
        }
        #endregion

        #region Initialize

        /// <inheritdoc />
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.AutoConfigureConnected = true;
            this.axis = Vector3.UnitX;
            this.connectedAxis = Vector3.UnitX;
            this.ratio = 1;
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

            this.RefreshAxes();
            // Self-assignment runs the Ratio setter, so the stored ratio reaches the new joint.
            this.Ratio = this.ratio;
        }

        /// <inheritdoc />
        protected override void BodyAChanged()
        {
            // The derived connected axis depends on both bodies' world transforms.
            this.RefreshAxes();
        }

        /// <inheritdoc />
        protected override void BodyBChanged()
        {
            this.RefreshAxes();
        }

        /// <inheritdoc />
        protected override bool FillJointDef(GearJointDef3D jointDef)
        {
            var result = base.FillJointDef(jointDef);
            jointDef.AxisInA = this.axis;
            jointDef.AxisInB = this.connectedAxis;
            return result;
        }
        #endregion

        #region Private methods

        private void RefreshAxes()
        {
            if (this.connectedBody != null && this.connectedBody.Transform3D != null)
            {
                if (this.AutoConfigureConnected == true)
                {
                    // Example: if A is rotated 90 degrees about Z and B has no rotation, UnitX in
                    // A's space points along UnitY in B's space, so ConnectedAxis becomes (0, 1,
                    // 0). TransformNormal drops translation, so positions do not matter.
                    var bodyAtoBTransform = this.transform3D.WorldTransform * this.connectedBody.Transform3D.WorldInverseTransform;
                    this.connectedAxis = Vector3.TransformNormal(this.axis, bodyAtoBTransform);
                }
            }

            if (this.joint != null)
            {
                // Both axes are sent together even if only one changed.
                this.joint.AxisInA = this.axis;
                this.joint.AxisInB = this.connectedAxis;
            }
        }
        #endregion
    }
}
