/*
 * Wraps a native Box2D joint behind the engine's IJoint2D interface. The generic subclass treats
 * the engine-side definition as the source of truth. Activating builds a native definition of type
 * L, fills it from that definition and creates the native joint; deactivating or destroying
 * removes it from the simulation's world. Joints with a break point above the threshold are
 * registered with the simulation, and CheckJointIntegrity deactivates an overloaded joint and
 * raises OnBroke. User data reaches Box2D as an integer key from the simulation's UserDataStore.
 */
using System;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;
using Box2D;

namespace WaveEngine.Box2D
{
    public abstract partial class Box2DJoint<T, K, L> : Box2DJoint
        where T : b2Joint
        where K : JointDef2D
        where L : b2JointDef
    {
        /// <summary>
        /// Native joint, null while the joint is inactive or destroyed; the members that call into
        /// it check for null first.
        /// </summary>
        internal T Joint;
        /// <summary>
        /// Set from the definition only when a native joint is built, and kept after destruction so
        /// DestroyJoint can test whether either body is gone.
        /// </summary>
        private IRigidBody2D bodyA;
        private IRigidBody2D bodyB;
        protected K def;

        public override object InternalJoint
        {
            get
            {
                return this.Joint;
            }
        }

        public override IRigidBody2D BodyA
        {
            get { return this.bodyA; }
        }

        public override IRigidBody2D BodyB
        {
            get { return this.bodyB; }
        }

        public override Vector2 LocalAnchorA
        {
            get { return this.def.LocalAnchorA; }
        }

        public override Vector2 LocalAnchorB
        {
            get { return this.def.LocalAnchorB; }
        }

        public override Vector2 ReactionForce
        {
            get
            {
                // Zero when no native joint exists; otherwise the simulation's InvLastStep is
                // passed to Box2D.
                if (this.Joint != null)
                {
                    return this.Joint.GetReactionForce(this.simulation.InvLastStep).ToWave();
                }

                return Vector2.Zero;
            }
        }

        public override float ReactionTorque
        {
            get
            {
                if (this.Joint != null)
                {
                    return this.Joint.GetReactionTorque(this.simulation.InvLastStep);
                }

                return 0;
            }
        }

        public override bool IsActive
        {
            get
            {
                return this.def.IsActive;
            }

            set
            {
                // Only a real change acts, so setting the same value twice does not create a
                // second native joint or destroy it twice.
                var change = this.def.IsActive;
                if (change != value)
                {
                    this.def.IsActive = value;
                    if (this.def.IsActive)
                    {
                        this.CreateJoint();
                    }
                    else
                    {
                        this.DestroyJoint();
                    }
                }
            }
        }

        public override float BreakPoint
        {
            get
            {
                return this.def.BreakPoint;
            }

            set
            {
                if (value != this.def.BreakPoint)
                {
                    // The old value is compared before it is overwritten, so the simulation is
                    // told only when the threshold is crossed: 0 to 5 registers, 5 to 10 changes
                    // nothing, and 5 to 0 unregisters.
                    if (this.def.BreakPoint <= 1.1920929E-07f && value > 1.1920929E-07f)
                    {
                        this.simulation.RegisterBreakableJoint(this);
                    }
                    else if (this.def.BreakPoint > 1.1920929E-07f && value <= 1.1920929E-07f)
                    {
                        this.simulation.UnregisterBreakableJoint(this);
                    }

                    this.def.BreakPoint = value;
                }
            }
        }

        public Box2DJoint(Box2DSimulation simulation, K def)
            : base(simulation, def)
        {
            this.def = def;

            // The base constructor has already stored the simulation, which CreateJoint needs for
            // its user data store.
            if (this.def.IsActive)
            {
                this.CreateJoint();
            }
        }

        private void CreateJoint()
        {
            // L needs a public parameterless constructor, and the definition is filled before the
            // native joint is created from it.
            L b2Def = Activator.CreateInstance<L>();
            this.FillJointDefinition(b2Def);
            this.CreateBox2DJoint(b2Def);
        }

        /// <summary>
        /// Overrides that add joint-specific fields should still run this, since it sets the bodies
        /// and user data. Both bodies must be Box2DRigidBody instances, and each call stores the
        /// user data under a fresh key.
        /// </summary>
        protected virtual void FillJointDefinition(L b2Def)
        {
            this.bodyA = this.def.BodyA;
            this.bodyB = this.def.BodyB;
            b2Def.bodyA = (this.def.BodyA as Box2DRigidBody).Body;
            b2Def.bodyB = (this.def.BodyB as Box2DRigidBody).Body;
            b2Def.collideConnected = this.def.CollideConnected;
            b2Def.userData = (IntPtr)this.simulation.UserDataStore.StoreUserData(this.def.UserData);
        }

        public override void DestroyJoint()
        {
            if (this.Joint != null)
            {
                // BreakPoint is read while the joint still exists, which keeps the simulation's
                // breakable list in step with the registration made by the setter.
                if (this.BreakPoint > 1.1920929E-07f)
                {
                    this.simulation.UnregisterBreakableJoint(this);
                }

                var bodyA = this.bodyA as Box2DRigidBody;
                var bodyB = this.bodyB as Box2DRigidBody;
                // Box2D removes a body's joints when that body is destroyed, so the native call is
                // skipped if either body is already gone.
                if (!bodyA.IsDestroyed && !bodyB.IsDestroyed)
                {
                    this.simulation.World.DestroyJoint(this.Joint);
                }

                this.Joint = default(T);
            }

            // Set even when no native joint existed; deactivating through IsActive also comes
            // through here.
            this.isDestroyed = true;
        }

        public override void RegenerateJoint()
        {
            // Rebuilds only a missing native joint and leaves an existing one untouched.
            if (this.Joint == null)
            {
                this.CreateJoint();
            }
        }

        public override void CheckJointIntegrity()
        {
            if (this.Joint != null)
            {
                // Breaks only when the force length is strictly above BreakPoint. With BreakPoint
                // 50, a force of (30, 40) has length 50 and holds, while (30, 41) breaks. The
                // joint is deactivated before OnBroke fires, so handlers already see it inactive.
                var reactionForce = this.ReactionForce.Length();
                if (reactionForce > this.BreakPoint)
                {
                    this.IsActive = false;
                    this.FireOnBrokeEvent(reactionForce);
                }
            }
        }
    }

    public abstract class Box2DJoint : IJoint2D
    {
        public event OnBrokeEventHandler OnBroke;
        protected Box2DSimulation simulation;
        protected bool isDestroyed;

        public abstract object InternalJoint { get; }
        public abstract IRigidBody2D BodyA { get; }
        public abstract IRigidBody2D BodyB { get; }
        public abstract Vector2 LocalAnchorA { get; }
        public abstract Vector2 LocalAnchorB { get; }
        public abstract Vector2 ReactionForce { get; }
        public abstract float ReactionTorque { get; }
        public abstract bool IsActive { get; set; }
        public abstract float BreakPoint { get; set; }

        public abstract void DestroyJoint();
        public abstract void RegenerateJoint();

        public abstract void CheckJointIntegrity();

        public bool IsDestroyed
        {
            get
            {
                return this.isDestroyed;
            }
        }

        /// <summary>
        /// The definition is not used here; the generic subclass keeps its own reference to it.
        /// </summary>
        public Box2DJoint(Box2DSimulation simulation, JointDef2D def)
        {
            this.simulation = simulation;
        }

        protected void FireOnBrokeEvent(float jointError)
        {
            // Does nothing when no handler is attached; otherwise the joint is passed as sender
            // together with the value that broke it.
            if (this.OnBroke != null)
            {
                this.OnBroke(this, jointError);
            }
        }
    }
}
