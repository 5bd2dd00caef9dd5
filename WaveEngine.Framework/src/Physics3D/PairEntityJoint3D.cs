using System;
using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Attributes;
using WaveEngine.Physics;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Constraint with two body object.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public abstract class PairEntityJoint3D : SingleEntityJoint3D
    {
        /// <summary>
        /// The entity B rigid body
        /// </summary>
        protected RigidBody3D entityBRigidBody;

        /// <summary>
        /// The entity B
        /// </summary>
        private Entity entityB;

        /// <summary>
        /// The entity path B
        /// </summary>
        [DataMember]
        private string entityPathB;

        /// <summary>
        /// Gets or sets the entity B.
        /// </summary>
        /// <value> EntityB </value>
        [DontRenderProperty]
        public Entity EntityB
        {
            get
            {
                return this.entityB;
            }

            set
            {
                this.entityB = value;
                // The path is kept in sync so the connection survives serialization; a null entity
                // clears the path to an empty string.
                this.entityPathB = value != null ? value.EntityPath : string.Empty;

                // Refresh
                if (this.physicsJoint3D != null)
                {
                    this.RefreshJoint();
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the entity path B.
        /// </summary>
        /// <value> EntityPathB </value>
        [RenderPropertyAsEntity(new string[] { "WaveEngine.Framework.Physics3D.RigidBody3D" })]
        public string EntityPathB
        {
            get
            {
                return this.entityPathB;
            }

            set
            {
                this.entityPathB = value;
                // The cached entity is dropped so ScheduleInitialization resolves it again from
                // the new path.
                this.entityB = null;

                // Refresh
                if (this.physicsJoint3D != null)
                {
                    this.RefreshJoint();
                }
            }
        }

        /// <summary>
        /// Remove the joint from WaveEngine.
        /// </summary>
        /// <param name="simulation3D">The simulation3D.</param>
        public override void RemoveJoint(Simulation3D simulation3D)
        {
            base.RemoveJoint(simulation3D);
            // Detaching also clears EntityB and its path, so a removed joint does not keep the
            // connected entity.
            this.EntityB = null;
        }

        /// <summary>
        /// Schedule the initialization.
        /// </summary>
        protected internal override void ScheduleInitialization()
        {
            // Only entityPathB is serialized, so after loading the entity is resolved by path,
            // relative to EntityA.
            if (this.entityB == null && !string.IsNullOrEmpty(this.entityPathB))
            {
                this.entityB = this.entityManager.Find(this.entityPathB, this.EntityA);
            }

            // With no connected entity the joint is never initialized, so no physics joint is
            // created.
            if (this.entityB != null)
            {
                if (this.entityB.IsInitialized)
                {
                    this.Initialize();
                }
                else
                {
                    // Initialization waits for the connected entity so its RigidBody3D exists when
                    // the joint is built.
                    this.entityB.EntityInitialized += this.EntityBInitialized;
                }
            }
        }

        /// <summary>
        /// Entities the b initialized.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void EntityBInitialized(object sender, EventArgs e)
        {
            // Unsubscribing first makes this a one-shot handler.
            this.entityB.EntityInitialized -= this.EntityBInitialized;
            this.Initialize();
        }

        /// <summary>
        /// Initialize the constraint.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            if (this.entityB != null)
            {
                // Like entity A, a missing rigid body leaves entityBRigidBody null and no physics
                // joint is created.
                this.entityBRigidBody = this.EntityB.FindComponent<RigidBody3D>(true);
            }
        }
    }
}
