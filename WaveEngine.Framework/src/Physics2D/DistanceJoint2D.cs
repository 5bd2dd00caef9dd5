/*
 * Configures a distance joint that keeps the anchor points of this entity's 2D rigid body and a
 * connected body at a set length, with optional spring softness. The three serialized fields are
 * copied into a DistanceJointDef2D by FillJointDef when the base class builds the joint. After the
 * joint exists, the setters write straight onto the live joint instead of rebuilding it. A
 * distance of zero or less makes the length be measured from the current anchor positions when the
 * joint is created.
 */
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Framework.Physics2D
{
    /// <summary> DistanceJoint2D </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics2D")]
    [AllowMultipleInstances]
    public class DistanceJoint2D : Joint2D<IDistanceJoint2D, DistanceJointDef2D>
    {
        [DataMember]
        private float distance;
        [DataMember]
        private float dampingRatio;
        [DataMember]
        private float frequencyHz;

        /// <summary>
        /// Gets or sets the Distance
        /// </summary>
        /// <value>Distance between anchor points</value>
        [RenderPropertyAsFInput(MinLimit = 0, MaxLimit = float.MaxValue, Tooltip = "The natural length between the anchor points.")]
        public float Distance
        {
            get
            {
                return this.distance;
            }

            set
            {
                // The value is mirrored onto the live joint when one exists, without recreating
                // it, unlike base-class properties that go through RefreshJointValue. Before
                // creation it is only stored, and FillJointDef picks it up later.
                this.distance = value;

                if (this.joint != null)
                {
                    this.joint.Distance = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the DampingRatio
        /// </summary>
        /// <remarks>0 = no damping, 1 = critical damping</remarks>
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
        /// Gets or sets The FrequencyHz
        /// </summary>
        /// <value><remarks>Set this value to 0 to disable softness</remarks></value>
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
        /// Create a default instance of <see cref="DistanceJoint2D" />.
        /// </summary>
        public DistanceJoint2D()
            : base()
        {
        }

        protected override void DefaultValues()
        {
            base.DefaultValues();

            // Zero means no fixed length, so FillJointDef measures the current gap between the
            // anchors instead.
            this.distance = 0;
        }

        protected override bool FillJointDef(DistanceJointDef2D jointDef)
        {
            if (!base.FillJointDef(jointDef))
            {
                return false;
            }

            // Lengths at or below this tiny positive threshold count as unset, so zero and
            // negative values fall through to the measured distance.
            if (this.distance > 1.1920929e-07f)
            {
                jointDef.Lenght = this.distance;
            }
            else
            {
                // Example: anchor (1,0) on a body at (0,0) with scale (2,2) and no rotation lands
                // at (2,0). A connected body at (5,0) with anchor (0,0) then gives a length of 3.
                jointDef.Lenght = this.CalculateDistance();
            }

            jointDef.DampingRatio = this.dampingRatio;
            jointDef.FrequencyHz = this.frequencyHz;

            return true;
        }

        private float CalculateDistance()
        {
            // This is reached only after base.FillJointDef returned true, which on a fresh
            // definition requires both rigidBody and connectedBody to be set.
            Graphics.Transform2D transformA = this.rigidBody.Transform2D;
            Graphics.Transform2D transformB = this.connectedBody.Transform2D;

            // The anchors are scaled and placed along the transform's world right and up axes; each
            // anchor is scaled by its own body's scale.
            Vector2 posA = transformA.Position + (this.anchor.X * transformA.Scale.X) * transformA.WorldTransform.Right.ToVector2() + (this.anchor.Y * transformA.Scale.Y) * transformA.WorldTransform.Up.ToVector2();
            Vector2 posB = transformB.Position + (this.connectedAnchor.X * transformB.Scale.X) * transformB.WorldTransform.Right.ToVector2() + (this.connectedAnchor.Y * transformB.Scale.Y) * transformB.WorldTransform.Up.ToVector2();
            return Vector2.Distance(posA, posB);
        }
    }
}
