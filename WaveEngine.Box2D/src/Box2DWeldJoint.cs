using Box2D;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Box2D
{
    /// <summary>
    /// Box2D weld joint representation.
    /// </summary>
    public class Box2DWeldJoint : Box2DJoint<b2WeldJoint, WeldJointDef2D, b2WeldJointDef>, IWeldJoint2D
    {
        /// <summary>
        /// Gets the reference angle in radians.
        /// </summary>
        /// <value>The reference angle.</value>
        public float ReferenceAngle
        {
            get
            {
                // Read-only because the reference angle only goes to the library when the joint is
                // created.
                return this.def.ReferenceAngle;
            }
        }

        /// <summary>
        /// Gets or sets the frequency in Hertz.
        /// </summary>
        /// <value>The frequency in Hertz.</value>
        public float FrequencyHz
        {
            get
            {
                return this.def.FrequencyHz;
            }

            set
            {
                // Stored first so the value survives until creation, then sent to the live joint
                // if it exists.
                this.def.FrequencyHz = value;
                if (this.Joint != null)
                {
                    this.Joint.SetFrequency(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the damping ratio.
        /// </summary>
        /// <value>The damping ratio.</value>
        public float DampingRatio
        {
            get
            {
                return this.def.DampingRatio;
            }

            set
            {
                this.def.DampingRatio = value;
                if (this.Joint != null)
                {
                    this.Joint.SetDampingRatio(value);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Box2DWeldJoint" /> class.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        /// <param name="def">The definition.</param>
        public Box2DWeldJoint(Box2DSimulation simulation, WeldJointDef2D def)
            : base(simulation, def)
        {
        }

        /// <summary>
        /// Copies the stored settings when the joint is created; the reference angle is set only
        /// here.
        /// </summary>
        protected override void FillJointDefinition(b2WeldJointDef b2Def)
        {
            base.FillJointDefinition(b2Def);
            
            b2Def.referenceAngle = this.def.ReferenceAngle;
            // Spring values are passed through unscaled; only the anchor positions below use the
            // world scale.
            b2Def.dampingRatio = this.def.DampingRatio;
            b2Def.frequencyHz = this.def.FrequencyHz;

            b2Def.localAnchorA = Box2DConverters.ToBox2D(def.LocalAnchorA, simulation.WorldScale);
            b2Def.localAnchorB = Box2DConverters.ToBox2D(def.LocalAnchorB, simulation.WorldScale);
        }
    }
}
