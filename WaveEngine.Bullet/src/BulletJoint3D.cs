/*
 * Provides the shared Bullet joint wrapper. The generic class builds the native constraint through
 * the derived CreateJoint, adds it to the simulation's world and keeps the simulation's
 * breakable-joint registration in step with the break point. The non-generic base exposes the
 * common constraint settings and feedback. It also turns a native disable the user did not request
 * into one OnBroke event.
 */
using WaveEngine.Common.Physics2D;
using WaveEngine.Common.Physics3D;
using BulletSharp;

namespace WaveEngine.Bullet
{
    public abstract class BulletJoint3D<T, K> : BulletJoint3D
        where T : TypedConstraint
        where K : JointDef3D
    {
        /// <summary>
        /// A break point at or below this value counts as unbreakable.
        /// </summary>
        private const float BreakPointEpsilon = 1.1920929e-07f;

        protected T joint;
        protected K def;

        protected abstract T CreateJoint();

        public override float BreakingImpulseThreshold
        {
            set
            {
                // Registration changes only when the value crosses the threshold, comparing the
                // stored break point with the new one. For example, 0 to 5 registers, 5 to 8 does
                // nothing, and 8 to 0 unregisters.
                if (def.BreakPoint <= BreakPointEpsilon && value > BreakPointEpsilon)
                {
                    this.simulation.RegisterBreakableJoint(this);
                }
                else if (def.BreakPoint > BreakPointEpsilon && value <= BreakPointEpsilon)
                {
                    this.simulation.UnregisterBreakableJoint(this);
                }

                this.def.BreakPoint = value;

                // An unbreakable setting becomes float.MaxValue on the native joint, so Bullet
                // never breaks it, while the getter still returns the stored value, such as 0.
                if (value <= BreakPointEpsilon)
                {
                    value = float.MaxValue;
                }

                Joint.BreakingImpulseThreshold = value;
            }

            get => this.def.BreakPoint;
        }

        internal override TypedConstraint Joint => this.joint;

        public override object InternalJoint => this.joint;

        public BulletJoint3D(BulletSimulation3D simulation, K def) : base(simulation)
        {
            // def must be assigned before CreateJoint runs, because every derived CreateJoint
            // reads this.def.
            this.def = def;
            this.joint = this.CreateJoint();
            if (this.joint != null)
            {
                if (this.def.BreakPoint > BreakPointEpsilon)
                {
                    this.simulation.RegisterBreakableJoint(this);
                }

                // Registration already happened just above, and the setter now sees equal old and
                // new values, so it only pushes the threshold to the native joint.
                this.BreakingImpulseThreshold = this.def.BreakPoint;

                // The second argument disables collisions between the linked bodies unless the
                // definition asks them to collide.
                this.simulation.World.AddConstraint(
                    joint,
                    !def.CollideConnected);
            }
        }

        internal override void DestroyJoint()
        {
            if (this.joint != null)
            {
                this.simulation.World.RemoveConstraint(this.joint);
            }
        }
    }

    public abstract class BulletJoint3D : IJoint3D
    {
        private BulletJointFeedback3D jointFeedback;
        protected BulletSimulation3D simulation;

        internal abstract TypedConstraint Joint { get; }

        public abstract object InternalJoint { get; }

        public IRigidBody3D BodyA { get; }

        public IRigidBody3D BodyB { get; }

        public event OnBrokeEventHandler OnBroke;

        public float AppliedImpulse => this.Joint.AppliedImpulse;

        public float DebugDrawSize
        {
            get => this.Joint.DebugDrawSize;
            set => this.Joint.DebugDrawSize = value;
        }

        public bool NeedsFeedback
        {
            get => this.Joint.NeedsFeedback;
            set => this.Joint.EnableFeedback(value);
        }

        /// <summary>
        /// The feedback object always exists but is returned only while feedback is enabled on the
        /// native constraint.
        /// </summary>
        public IJointFeedback3D JointFeedback => this.NeedsFeedback ? this.jointFeedback : null;

        public abstract float BreakingImpulseThreshold { get; set; }

        public int OverrideNumSolverIterations
        {
            get => this.Joint.OverrideNumSolverIterations;
            set => this.Joint.OverrideNumSolverIterations = value;
        }

        public bool IsEnabled
        {
            set
            {
                // Recording the requested state lets CheckJointIntegrity tell a user's disable
                // apart from a break.
                this.desiredIsActive = value;
                this.Joint.IsEnabled = value;
            }

            get => this.Joint.IsEnabled;
        }

        public BulletJoint3D(BulletSimulation3D simulation)
        {
            this.simulation = simulation;
            this.jointFeedback = new BulletJointFeedback3D(this);
        }

        internal abstract void DestroyJoint();

        public virtual void Dispose()
        {
            this.DestroyJoint();
        }

        bool desiredIsActive = true;

        internal void FireOnBroke(float jointError)
        {
            this.OnBroke?.Invoke(this, jointError);
        }

        internal void CheckJointIntegrity()
        {
            // A joint the user wants enabled but the native side has disabled counts as broken.
            // OnBroke gets the last applied impulse, and clearing desiredIsActive stops it firing
            // again until IsEnabled is set true.
            if (this.Joint != null && this.desiredIsActive && !this.Joint.IsEnabled)
            {
                this.FireOnBroke(this.Joint.AppliedImpulse);
                this.desiredIsActive = false;
            }
        }
    }
}
