using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Framework.Physics2D
{
    /// <summary>
    /// A rope joint enforces a maximum distance between two points
    /// on two bodies. It has no other effect. Warning: if you
    /// attempt to change the maximum length during the simulation
    /// you will get some non-physical behavior.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics2D")]
    [AllowMultipleInstances()]
    public class RopeJoint2D : Joint2D<IRopeJoint2D, RopeJointDef2D>
    {
        [DataMember]
        private float maxLength;

        /// <summary>
        /// Gets or sets the maximum length.
        /// </summary>
        /// <value>
        /// The maximum length.
        /// </value>
        [RenderPropertyAsFInput(MinLimit = 0, MaxLimit = float.MaxValue, Tooltip = "The maximum length of the rope. Warning: this must be larger than b2_linearSlop or the joint will have no effect.")]
        public float MaxLength
        {
            get
            {
                return this.maxLength;
            }

            set
            {
                // Changing the length on a live joint takes effect at once, which the class
                // summary warns can look non-physical.
                this.maxLength = value;

                if (this.joint != null)
                {
                    this.joint.MaxLength = value;
                }
            }
        }

        /// <summary>
        /// Defaults the values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();

            this.maxLength = 0;
        }

        /// <summary>
        /// Fills the joint definition.
        /// </summary>
        /// <param name="jointDef">The joint definition.</param>
        /// <returns>
        /// True if fill the joint definition.
        /// </returns>
        protected override bool FillJointDef(RopeJointDef2D jointDef)
        {
            if (!base.FillJointDef(jointDef))
            {
                return false;
            }

            // Only a length above float epsilon is treated as explicit. Zero, the default, or a
            // negative value falls back to the distance between the two bodies' positions at
            // creation.
            if (maxLength > 1.1920929E-07f)
            {
                jointDef.MaxLength = this.maxLength;
            }
            else
            {
                // This fallback dereferences both rigidBody and connectedBody. For example,
                // positions (0,0) and (3,4) give a maximum length of 5.
                jointDef.MaxLength = Vector2.Distance(this.rigidBody.Transform2D.Position, this.connectedBody.Transform2D.Position);
            }
            
            return true;
        }
    }
}
