using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Attributes.Converters;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Framework.Physics2D
{
    /// <summary>
    /// A weld joint essentially glues two bodies together. A weld
    /// joint may distort somewhat because the island constraint
    /// solver is approximate.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics2D")]
    [AllowMultipleInstances()]
    public class WeldJoint2D : Joint2D<IWeldJoint2D, WeldJointDef2D>
    {
        [DataMember]
        private float referenceAngle;

        [DataMember]
        private float dampingRatio;

        [DataMember]
        private float frequencyHz;

        /// <summary>
        /// Gets or sets the reference angle.
        /// </summary>
        /// <value>
        /// The reference angle.
        /// </value>
        [RenderProperty(typeof(FloatRadianToDegreeConverter))]
        public float ReferenceAngle
        {
            get
            {
                return this.referenceAngle;
            }

            set
            {
                // The reference angle goes through RefreshJointValue instead of a direct setter on
                // the joint.
                this.RefreshJointValue(ref this.referenceAngle, value);
            }
        }

        /// <summary>
        /// Gets or sets the DampingRatio value.
        /// </summary>
        /// <value>
        /// The DampingRatio value.
        /// </value>
        [RenderPropertyAsSlider(0, 1, 0.01f)]
        public float DampingRatio
        {
            get
            {
                return this.dampingRatio;
            }

            set
            {
                // Damping and frequency have no defaults here beyond zero, so a new weld uses
                // whatever zero means to the underlying joint.
                this.dampingRatio = value;
                if (this.joint != null)
                {
                    this.joint.DampingRatio = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the FrequencyHz value.
        /// </summary>
        /// <value>
        /// The FrequencyHz value.
        /// </value>
        [RenderPropertyAsFInput(MinLimit = 0, MaxLimit = float.MaxValue)]
        public float FrequencyHz
        {
            get
            {
                return this.frequencyHz;
            }

            set
            {
                this.frequencyHz = value;
                if (this.joint != null)
                {
                    this.joint.FrequencyHz = value;
                }
            }
        }

        /// <summary>
        /// Defaults the values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
        }

        /// <summary>
        /// Fills the joint definition.
        /// </summary>
        /// <param name="jointDef">The joint definition.</param>
        /// <returns>
        /// True if fill the joint definition.
        /// </returns>
        protected override bool FillJointDef(WeldJointDef2D jointDef)
        {
            if (!base.FillJointDef(jointDef))
            {
                return false;
            }

            jointDef.ReferenceAngle = this.referenceAngle;
            jointDef.DampingRatio = this.dampingRatio;
            jointDef.FrequencyHz = this.frequencyHz;

            return true;
        }
    }
}
