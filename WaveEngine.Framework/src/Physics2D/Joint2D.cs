/*
 * Base component that builds a native 2D physics joint from serialized settings and keeps it in
 * step with the scene. Initialize resolves the connected entity by path. BaseCreateJoint then
 * makes a fresh definition, lets FillJointDef (extended by subclasses) copy bodies, anchors and
 * flags into it, and asks the scene's 2D simulation for the joint. Properties that change the
 * joint's structure go through RefreshJointValue, which after initialization tears the joint down
 * and builds a new one, while breakpoint and activity are written straight onto the live joint.
 * The native break notification is relayed as OnBroke.
 */
using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Framework.Physics2D
{
    /// <summary> Joint type Component. </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics2D")]
    public abstract class Joint2D<T, K> : Component
        where T : IJoint2D
        where K : JointDef2D<T>
    {
        public delegate void OnBrokeEventHandler(object sender, float jointError);

        /// <summary>
        /// Raised with the native joint's error value when the joint breaks. This component, not
        /// the native joint, is the sender.
        /// </summary>
        public event OnBrokeEventHandler OnBroke;

        /// <summary>
        /// The break point of the joint.
        /// </summary>
        [DataMember]
        protected float breakpoint;

        /// <summary>
        /// Holds the default (null) value whenever no joint has been created, which every
        /// write-through setter checks first.
        /// </summary>
        protected T joint;

        /// <summary>
        /// The body
        /// </summary>
        [RequiredComponent]
        protected RigidBody2D rigidBody;

        [DataMember]
        private string connectedEntityPath;

        /// <summary>
        /// Resolved from connectedEntityPath by RefreshConnectedEntity. It is null when the path is
        /// empty or matches no entity.
        /// </summary>
        private Entity connectedEntity;

        [DataMember]
        private bool collideConnected;

        /// <summary>
        /// The RigidBody2D found on the connected entity. It can be null even when the entity
        /// itself was found.
        /// </summary>
        protected RigidBody2D connectedBody;

        [DataMember]
        protected Vector2 anchor;

        [DataMember]
        protected Vector2 connectedAnchor;

        [DataMember]
        protected bool isActive;

        /// <summary>
        /// Gets the body associated to this joint
        /// </summary>
        [DontRenderProperty]
        public RigidBody2D RigiBody
        {
            get
            {
                return this.rigidBody;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is active; otherwise, <c>false</c>.
        /// </value>
        [RenderProperty(Tooltip = "Indicating whether the joint is active.")]
        public bool IsActive
        {
            get
            {
                if (this.joint != null)
                {
                    // The native joint can change its own active state, so the getter copies it
                    // back into the serialized field.
                    this.isActive = this.joint.IsActive;
                }

                return this.isActive;
            }

            set
            {
                this.isActive = value;

                if (this.joint != null)
                {
                    this.joint.IsActive = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets The connected entity path
        /// </summary>
        /// <value>The connected entity path</value>
        [RenderPropertyAsEntity(ComponentsFilter = new string[] { "WaveEngine.Framework.Physics2D.RigidBody2D" })]
        public virtual string ConnectedEntityPath
        {
            get
            {
                return this.connectedEntityPath;
            }

            set
            {
                // Changing the connection rebuilds the joint once the component is initialized.
                this.RefreshJointValue(ref this.connectedEntityPath, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether attached bodies should collide themselves
        /// </summary>
        /// <value>if attached bodies should collide themselves</value>
        [RenderProperty(Tooltip = "Indicating whether the attached bodies should collide themselves.")]
        public bool CollideConnected
        {
            get
            {
                return this.collideConnected;
            }

            set
            {
                this.RefreshJointValue(ref this.collideConnected, value);
            }
        }

        /// <summary>
        /// Gets or sets The Anchor
        /// </summary>
        /// <value>The local anchor point relative to the body</value>
        [RenderProperty(Tooltip = "The local anchor point relative to the body.")]
        public Vector2 Anchor
        {
            get
            {
                return this.anchor;
            }

            set
            {
                this.RefreshJointValue(ref this.anchor, value);
            }
        }

        /// <summary>
        /// Gets or sets The ConnectedAnchor
        /// </summary>
        /// <value>The local anchor point relative to connected body</value>
        [RenderProperty(Tooltip = "The local anchor point relative to connected body.")]
        public Vector2 ConnectedAnchor
        {
            get
            {
                return this.connectedAnchor;
            }

            set
            {
                this.RefreshJointValue(ref this.connectedAnchor, value);
            }
        }

        /// <summary>
        /// Gets or sets The BreakPoint
        /// </summary>
        /// <value>Joint Breakpoint Property. MaxValue by default</value>
        [RenderProperty(Tooltip = "Joint Breakpoint Property. MaxValue by default")]
        public float BreakPoint
        {
            get
            {
                return this.breakpoint;
            }

            set
            {
                this.breakpoint = value;

                if (this.joint != null)
                {
                    this.joint.BreakPoint = this.breakpoint;
                }
            }
        }

        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.isActive = true;
        }

        protected internal override void DeleteDependencies()
        {
            // The native joint is removed from the simulation before the base class releases its
            // own dependencies.
            this.RemoveJoint();
            base.DeleteDependencies();
        }

        protected override void Initialize()
        {
            base.Initialize();

            this.RefreshConnectedEntity();

            // If the connected entity is not yet initialized, creation waits for its
            // EntityInitialized event so its rigid body is ready. Without a connected entity the
            // joint is attempted at once, and FillJointDef decides whether it can be built.
            if (this.connectedEntity != null)
            {
                if (this.connectedEntity.IsInitialized)
                {
                    this.BaseCreateJoint();
                }
                else
                {
                    this.connectedEntity.EntityInitialized += this.OnConnectedEntityInitialized;
                }
            }
            else
            {
                this.BaseCreateJoint();
            }
        }

        protected void RefreshConnectedEntity()
        {
            // Both are reset first, so a stale entity or body never survives a changed or cleared
            // path.
            this.connectedEntity = null;
            this.connectedBody = null;

            if (!string.IsNullOrEmpty(this.connectedEntityPath))
            {
                this.connectedEntity = EntityManager.Find(this.connectedEntityPath, this.Owner);

                if (this.connectedEntity != null)
                {
                    this.connectedBody = this.connectedEntity.FindComponent<RigidBody2D>(true);
                }
                else
                {
                    // A path that resolves to nothing is cleared, so later refreshes stop looking
                    // for it.
                    this.connectedEntityPath = null;
                }
            }
        }

        /// <summary>
        /// Fills the joint definition.
        /// </summary>
        /// <param name="jointDef">The joint definition.</param>
        protected virtual bool FillJointDef(K jointDef)
        {
            // A body already placed on the definition, for example by an override before calling
            // base, is kept. Otherwise this component's own body must exist with a native rigid
            // body, or no joint is created.
            if (jointDef.BodyA == null)
            {
                if (this.rigidBody == null || this.rigidBody.RigidBody == null)
                {
                    return false;
                }
            }

            if (jointDef.BodyB == null)
            {
                if (this.connectedBody == null || this.connectedBody.RigidBody == null)
                {
                    return false;
                }
            }

            // A body cannot be jointed to itself.
            if (this.connectedBody == this.rigidBody)
            {
                return false;
            }

            if (jointDef.BodyA == null)
            {
                jointDef.BodyA = this.rigidBody.RigidBody;
            }

            // LocalAnchorB is derived only when this method supplies BodyB. A prefilled BodyB
            // keeps whatever anchor the definition already holds.
            if (jointDef.BodyB == null)
            {
                jointDef.BodyB = this.connectedBody.RigidBody;

                if (jointDef.BodyB != null)
                {
                    jointDef.LocalAnchorB = this.CalculateAnchor(this.connectedBody, this.connectedAnchor);
                }
            }

            jointDef.IsActive = this.isActive;
            jointDef.BreakPoint = this.breakpoint;
            jointDef.CollideConnected = this.collideConnected;
            // LocalAnchorA is always recomputed from this component's anchor, unlike LocalAnchorB.
            jointDef.LocalAnchorA = this.CalculateAnchor(this.rigidBody, this.anchor);

            return true;
        }

        /// <summary>
        /// Creates the joint.
        /// </summary>
        /// <param name="jointDef">The joint definition.</param>
        /// <returns></returns>
        protected virtual T CreateJoint(K jointDef)
        {
            // Overrides may create the joint another way. A null result leaves no joint and no
            // OnBroke subscription.
            return this.Owner.Scene.PhysicsManager.PhysicSimulation2D.CreateJoint<T, K>(jointDef);
        }

        protected void RefreshJoint()
        {
            // Order matters: the connection is resolved again, the old joint is removed, and then
            // a new one is built from the current values.
            this.RefreshConnectedEntity();
            this.RemoveJoint();
            this.BaseCreateJoint();
        }

        private void RemoveJoint()
        {
            if (this.joint != null)
            {
                // Unsubscribing first stops a removed joint from raising OnBroke on this
                // component.
                this.joint.OnBroke -= this.OnBox2DBroke;
                this.Owner.Scene.PhysicsManager.PhysicSimulation2D.RemoveJoint(this.joint);
                this.joint = default(T);
            }
        }

        private void BaseCreateJoint()
        {
            // A new definition is made every time, so nothing from a previous joint carries over.
            // K needs a parameterless constructor for Activator.
            var jointDef = Activator.CreateInstance<K>();
            if (this.FillJointDef(jointDef))
            {
                this.joint = this.CreateJoint(jointDef);
                if (this.joint != null)
                {
                    this.joint.OnBroke += this.OnBox2DBroke;
                }
            }
        }

        private void OnConnectedEntityInitialized(object sender, EventArgs e)
        {
            if (this.connectedEntity != null)
            {
                this.BaseCreateJoint();

                // The handler runs once: it detaches itself after building the joint.
                this.connectedEntity.EntityInitialized -= this.OnConnectedEntityInitialized;
            }
        }

        private void OnBodyAChanged(object sender, EventArgs e)
        {
            // Any change to either body rebuilds the whole joint.
            this.RefreshJoint();
        }

        private void OnBodyBChanged(object sender, EventArgs e)
        {
            this.RefreshJoint();
        }

        private Vector2 CalculateAnchor(RigidBody2D rigidBody, Vector2 anchor)
        {
            // The anchor is scaled per axis by the body's scale: anchor (1,2) on a body with scale
            // (2,3) becomes (2,6).
            return anchor * rigidBody.Transform2D.Scale;
        }

        protected void RefreshJointValue<V>(ref V variable, V newValue)
        {
            variable = newValue;

            // Before initialization the value is only stored, and Initialize builds the joint from
            // it later.
            if (this.isInitialized)
            {
                this.RefreshJoint();
            }
        }

        private void OnBox2DBroke(object sender, float jointError)
        {
            if (OnBroke != null)
            {
                OnBroke(this, jointError);
            }
        }
    }
}
