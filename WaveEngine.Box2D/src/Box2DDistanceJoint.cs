namespace WaveEngine.Box2D
{
    using global::Box2D;
    using WaveEngine.Common.Physics2D;

    /// <summary>
    /// Wave Distance Joint
    /// </summary>
    public class Box2DDistanceJoint : Box2DJoint<b2DistanceJoint, DistanceJointDef2D, b2DistanceJointDef>, IDistanceJoint2D
    {
        /// <summary>
        /// Gets or sets the distance.
        /// </summary>
        /// <value>
        /// The distance.
        /// </value>
        public float Distance
        {
            get
            {
                return this.def.Lenght;
            }

            set
            {
                this.def.Lenght = value;

                if (this.Joint != null)
                {
                    // Before the joint exists only the stored setting changes; once created, the
                    // running joint also gets the length converted from engine units by the world
                    // scale.
                    this.Joint.SetLength(Box2DConverters.ToBox2D(value, this.simulation.WorldScale));
                }
            }
        }

        /// <summary>
        /// Gets or sets the frequency hz.
        /// </summary>
        /// <value>
        /// The frequency hz.
        /// </value>
        public float FrequencyHz
        {
            get
            {
                return this.def.FrequencyHz;
            }

            set
            {
                this.def.FrequencyHz = value;

                if (this.Joint != null)
                {
                    // Frequency passes through unscaled because it is a rate, not a distance.
                    this.Joint.SetFrequency(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the damping ratio.
        /// </summary>
        /// <value>
        /// The damping ratio.
        /// </value>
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
                    // The damping ratio has no units, so it goes to the running joint as given.
                    this.Joint.SetDampingRatio(value);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Box2DDistanceJoint" /> class.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        /// <param name="def">The definition.</param>
        public Box2DDistanceJoint(Box2DSimulation simulation, DistanceJointDef2D def)
         : base(simulation, def)
        {
        }

        /// <summary>
        /// Fills the specified b2 definition.
        /// </summary>
        /// <param name="b2Def">The b2 definition.</param>
        protected override void FillJointDefinition(b2DistanceJointDef b2Def)
        {
            // The base fill runs first so the distance-specific fields below are written on top of
            // whatever it sets.
            base.FillJointDefinition(b2Def);

            b2Def.dampingRatio = this.def.DampingRatio;
            b2Def.frequencyHz = this.def.FrequencyHz;
            // Length and both anchors are in engine units here and must be divided into physics
            // units by the world scale; a wrong scale changes the rest length of every joint.
            b2Def.length = Box2DConverters.ToBox2D(this.def.Lenght, this.simulation.WorldScale);
            b2Def.localAnchorA = Box2DConverters.ToBox2D(this.def.LocalAnchorA, this.simulation.WorldScale);
            b2Def.localAnchorB = Box2DConverters.ToBox2D(this.def.LocalAnchorB, this.simulation.WorldScale);
        }
    }
}
