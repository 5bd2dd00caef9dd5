using Box2D;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Box2D
{
    /// <summary>
    /// Box2D mouse joint representation.
    /// </summary>
    public class Box2DMouseJoint : Box2DJoint<b2MouseJoint, MouseJointDef2D, b2MouseJointDef>, IMouseJoint2D
    {
        /// <summary>
        /// Gets or sets target.
        /// </summary>
        /// <value>The target of the joint.</value>
        public Vector2 Target
        {
            get
            {
                return this.def.Target;
            }

            set
            {
                this.def.Target = value;
                if (this.Joint != null)
                {
                    // The target is a world position, so it is scaled into simulation units just
                    // as it is at creation.
                    this.Joint.SetTarget(Box2DConverters.ToBox2D(value, this.simulation.WorldScale));
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum force loaded in the joint.
        /// </summary>
        /// <value>The maximum force.</value>
        public float MaxForce
        {
            get
            {
                return this.def.MaxForce;
            }

            set
            {
                this.def.MaxForce = value;
                if (this.Joint != null)
                {
                    // The force is passed through unscaled, just as it is at creation.
                    this.Joint.SetMaxForce(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the frequency in Hz.
        /// </summary>
        /// <value>The frequency in Hertz.</value>
        public float FrequencyHz
        {
            get
            {
                // Like the other properties, the value is kept in the definition.
                return this.def.FrequencyHz;
            }

            set
            {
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
                // Read from the definition, which is kept in step with the live joint.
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
        /// Initializes a new instance of the <see cref="Box2DMouseJoint" /> class.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        /// <param name="def">The definition.</param>
        public Box2DMouseJoint(Box2DSimulation simulation, MouseJointDef2D def)
            : base(simulation, def)
        {
        }

        /// <summary>
        /// Frequency and damping are read from the definition here; later changes are stored in
        /// the definition and applied to the live joint.
        /// </summary>
        protected override void FillJointDefinition(b2MouseJointDef b2Def)
        {
            base.FillJointDefinition(b2Def);

            b2Def.target = Box2DConverters.ToBox2D(def.Target, simulation.WorldScale);
            b2Def.maxForce = def.MaxForce;
            b2Def.dampingRatio = def.DampingRatio;
            b2Def.frequencyHz = def.FrequencyHz;
        }
    }
}
