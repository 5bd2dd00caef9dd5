using Box2D;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Box2D
{
    /// <summary>
    /// Box2D rope joint representation.
    /// </summary>
    public class Box2DRopeJoint : Box2DJoint<b2RopeJoint, RopeJointDef2D, b2RopeJointDef>, IRopeJoint2D
    {
        /// <summary>
        /// Gets or sets the maximum allowable length of this joint.
        /// </summary>
        /// <value>The maximum allowed length.</value>
        public float MaxLength
        {
            get
            {
                return this.def.MaxLength;
            }

            set
            {
                this.def.MaxLength = value;
                if (this.Joint != null)
                {
                    // The stored length stays in engine units and only the value sent to the
                    // library is scaled, so the getter returns what was set.
                    this.Joint.SetMaxLength(Box2DConverters.ToBox2D(value, this.simulation.WorldScale));
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Box2DRopeJoint" /> class.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        /// <param name="def">The definition.</param>
        public Box2DRopeJoint(Box2DSimulation simulation, RopeJointDef2D def)
            : base(simulation, def)
        {
        }

        protected override void FillJointDefinition(b2RopeJointDef b2Def)
        {
            base.FillJointDefinition(b2Def);

            // Scaled like the anchors so the rope length matches the anchor spacing in the
            // library's units.
            b2Def.maxLength = Box2DConverters.ToBox2D(def.MaxLength, simulation.WorldScale);

            b2Def.localAnchorA = Box2DConverters.ToBox2D(def.LocalAnchorA, simulation.WorldScale);
            b2Def.localAnchorB = Box2DConverters.ToBox2D(def.LocalAnchorB, simulation.WorldScale);
        }
    }
}
