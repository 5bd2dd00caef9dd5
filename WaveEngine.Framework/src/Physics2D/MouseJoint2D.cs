using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Framework.Physics2D
{
    /// <summary>
    /// A mouse joint is used to make a point on a body track a
    /// specified world point. This a soft constraint with a maximum
    /// force. This allows the constraint to stretch and without
    /// applying huge forces. NOTE: this joint is not documented
    /// in the manual because it was developed to be used in the
    /// testbed. If you want to learn how to use the mouse joint,
    /// look at the testbed. 
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics2D")]
    [AllowMultipleInstances()]
    public class MouseJoint2D : Joint2D<IMouseJoint2D, MouseJointDef2D>
    {
        /// <summary>
        /// Serialized fields hold the settings while no joint exists and are the source
        /// FillJointDef reads from.
        /// </summary>
        [DataMember]
        private Vector2 target;

        [DataMember]
        private float maxForce;

        [DataMember]
        private float dampingRatio;

        [DataMember]
        private float frequencyHz;

        /// <summary>
        /// Gets or sets the target value.
        /// </summary>
        /// <value>
        /// The target value.
        /// </value>
        [RenderProperty(Tooltip = "The initial world target point. This is assumed to coincide with the body anchor initially.")]
        public Vector2 Target
        {
            get
            {
                return this.target;
            }

            set
            {
                this.target = value;

                // Until the joint is created, setters only store the value, and FillJointDef
                // copies it across at creation; afterwards they also push it to the live joint.
                if (this.joint != null)
                {
                    this.joint.Target = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the maxForce value.
        /// </summary>
        /// <value>
        /// The maxForce value.
        /// </value>
        [RenderProperty(Tooltip = "The maximum constraint force that can be exerted to move the candidate body. Usually you will express as some multiple of the weight (multiplier * mass * gravity).")]
        public float MaxForce
        {
            get
            {
                return this.maxForce;
            }

            set
            {
                this.maxForce = value;

                if (this.joint != null)
                {
                    this.joint.MaxForce = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the dampingRatio value.
        /// </summary>
        /// <value>
        /// The dampingRatio value.
        /// </value>
        [RenderPropertyAsSlider(0, 1, 0.01f, Tooltip = "The damping ratio. 0 = no damping, 1 = critical damping.")]
        public float DampingRatio
        {
            get
            {
                return this.dampingRatio;
            }

            set
            {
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
        [RenderPropertyAsFInput(MinLimit = 0, MaxLimit = float.MaxValue, Tooltip = "The mass-spring-damper frequency in Hertz. A value of 0 disables softness.")]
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
        /// Gets or sets the path of the ConnectedEntity
        /// </summary>        
        [DontRenderProperty]
        public override string ConnectedEntityPath { get; set; }

        /// <summary>
        /// Defaults the values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();

            this.target = Vector2.Zero;          
            // Defaults give a soft pull: 5 Hz with 0.7 damping and a force cap of 1000, so the
            // body lags behind the target instead of snapping to it.
            this.dampingRatio = 0.7f;
            this.frequencyHz = 5.0f;
            this.maxForce = 1000.0f;
        }

        /// <summary>
        /// Fills the joint definition.
        /// </summary>
        /// <param name="jointDef">The joint definition.</param>
        /// <returns>True if fill the joint definition.</returns>
        protected override bool FillJointDef(MouseJointDef2D jointDef)
        {
            // Body A is always the simulation's static world body, so only the component's own
            // rigid body is dragged; body B is set only when that body exists.
            jointDef.BodyA = this.Owner.Scene.PhysicsManager.PhysicSimulation2D.WorldStaticBody;
            if (this.rigidBody != null)
            {
                jointDef.BodyB = this.rigidBody.RigidBody;
            }

            // The base fill runs after both bodies are assigned, so any check it makes on them
            // sees the mouse joint's own choice of bodies.
            if (!base.FillJointDef(jointDef))
            {
                return false;
            }

            // Target, the initial world target point. This is assumed
            // to coincide with the body anchor initially.
            jointDef.Target = this.target;

            // The maximum constraint force that can be exerted
            // to move the candidate body. Usually you will express
            // as some multiple of the weight (multiplier * mass * gravity).
            jointDef.MaxForce = this.maxForce;

            // The damping ratio.
            jointDef.DampingRatio = this.dampingRatio;

            // The response speed.
            jointDef.FrequencyHz = this.frequencyHz;

            return true;
        }
    }
}
