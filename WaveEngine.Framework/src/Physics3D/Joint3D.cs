/*
 * Builds one simulation joint between this entity's RigidBody3D and a second body found by entity
 * path. Initialize resolves the path and creates the joint at once, or waits for the connected
 * entity's EntityInitialized event if that entity is not yet initialized. Creation makes a fresh
 * definition of type K and lets FillJointDef, extended by subclasses, fill it. It then asks the
 * scene's 3D simulation for the joint and runs InitJoint for per-type setup. Settings baked into
 * the definition rebuild the joint through RefreshJoint; others go straight to the live joint, and
 * scale changes on either transform reach subclasses through BodyAChanged and BodyBChanged.
 */
using System;
using System.Runtime.Serialization;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework;
using WaveEngine.Common.Math;
using WaveEngine.Common.Attributes;
using System.ComponentModel;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Framework.Physics3D
{
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public abstract partial class Joint3D<T, K> : Component, IDisposable
        where T : IJoint3D
        where K : JointDef3D<T>
    {
        /// <summary>
        /// Occurs when a Joint breaks.
        /// </summary>
        public event OnBrokeEventHandler OnBroke;

        public delegate void OnBrokeEventHandler(object sender, float jointError);

        /// <summary>
        /// Kept even with no live joint; FillJointDef copies it into each new definition, so a
        /// rebuilt joint keeps it.
        /// </summary>
        [DataMember]
        protected float breakpoint;

        [DataMember]
        private bool needsFeedback;

        [DataMember]
        private bool collideConnected;

        [DataMember]
        private float debugDrawSize;

        /// <summary>
        /// The live simulation joint, null until BaseCreateJoint succeeds; setters check it and
        /// otherwise only keep their field for the next creation.
        /// </summary>
        protected T joint;

        [RequiredComponent]
        protected RigidBody3D rigidBody;

        [RequiredComponent]
        protected Transform3D transform3D;

        /// <summary>
        /// Resolved against Owner by RefreshConnectedEntity and reset to null when no entity
        /// matches.
        /// </summary>
        [DataMember]
        private string connectedEntityPath;
        private Entity connectedEntity;
        protected RigidBody3D connectedBody;

        [DataMember]
        protected bool isActive;

        /// <summary>
        /// This is √½. A unit vector with |n.Z| at most √½ has n.X²+n.Y² of at least ½, and one
        /// with |n.Z| above it has n.Y²+n.Z² above ½. So whichever branch GetPlaneVectors takes
        /// divides by a length of at least about 0.707.
        /// </summary>
        private const float SIMDSQRT12 = 0.70710677f;

        /// <summary>
        /// Gets or sets break point of this JointBreak.
        /// </summary>
        /// <value>Breakpoit.</value>
        [RenderProperty(Tooltip = "Joint Breakpoint Property. MaxValue by default")]
        public float BreakPoint
        {
            get
            {
                return this.breakpoint;
            }

            // Sent to a live joint as BreakingImpulseThreshold; otherwise it reaches the next
            // joint through FillJointDef.
            set
            {
                this.breakpoint = value;

                if (this.joint != null)
                {
                    this.joint.BreakingImpulseThreshold = this.breakpoint;
                }
            }
        }

        /// <summary>
        /// Gets or sets the debug draw line size.
        /// </summary>
        /// <value>The size of the debug draw.</value>
        [RenderPropertyAsFInput(MinLimit = 0, MaxLimit = float.MaxValue)]
        public float DebugDrawSize
        {
            get
            {
                return this.debugDrawSize;
            }

            // Without a live joint, InitJoint copies the value to the next joint.
            set
            {
                this.debugDrawSize = value;

                if (this.joint != null)
                {
                    this.joint.DebugDrawSize = value;
                }
            }
        }

        [RenderPropertyAsEntity(ComponentsFilter = new string[] { "WaveEngine.Framework.Physics3D.RigidBody3D" })]
        public virtual string ConnectedEntityPath
        {
            get { return this.connectedEntityPath; }
            // After initialization a new path rebuilds the whole joint against the newly resolved
            // body; before that it is only stored.
            set
            {
                this.RefreshJointValue<string>(ref this.connectedEntityPath, value);
            }
        }

        [RenderProperty(Tooltip = "Indicating whether the attached bodies should collide themselves.")]
        public bool CollideConnected
        {
            get { return this.collideConnected; }
            // Copied into the definition, so once initialized a change rebuilds the joint.
            set
            {
                this.RefreshJointValue<bool>(ref this.collideConnected, value);
            }
        }

        public float AppliedImpulse
        {
            get { return this.joint == null ? 0 : this.joint.AppliedImpulse; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this joint should calculate <see cref="JointFeedback"/>.
        /// </summary>
        /// <value><c>true</c> if needs feedback; otherwise, <c>false</c>.</value>
        public bool NeedsFeedback
        {
            get
            {
                return this.needsFeedback;
            }

            set
            {
                this.needsFeedback = value;

                if (this.joint != null)
                {
                    this.joint.NeedsFeedback = value;
                }
            }
        }

        /// <summary>
        /// Gets the joint feedback. Only available if <see cref="NeedsFeedback"/> is true.
        /// </summary>
        /// <value>The joint feedback.</value>
        public IJointFeedback3D JointFeedback
        {
            get { return this.joint == null ? null : this.joint.JointFeedback; }
        }

        /// <summary>
        /// Override the default global value of number solver iterations, for this joint.
        /// </summary>
        /// <remarks>
        /// If 0 is passed, then the global value is used.
        /// </remarks>
        /// <value>The number of iterations.</value>
        public int OverrideNumSolverIterations
        {
            get { return this.joint == null ? 0 : this.joint.OverrideNumSolverIterations; }
            // No backing field: the value goes only to the current joint and is dropped when none
            // exists, and a joint rebuilt by RefreshJoint does not receive it.
            set
            {
                if (this.joint != null)
                {
                    this.joint.OverrideNumSolverIterations = value;
                }
            }
        }

        public Joint3D() : base() { }

        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.isActive = true;
            this.debugDrawSize = 0.3f; // Set by default the internal value
        }

        protected internal override void DeleteDependencies()
        {
            this.RemoveJoint();
            base.DeleteDependencies();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Subscribe to the events of the two bodies, to check if they changes its states.
            this.rigidBody.Transform3D.ScaleChanged += this.OnBodyAChanged;

            // Check if the b body has been initialized.
            this.RefreshConnectedEntity();

            if (this.connectedEntity != null)
            {
                if (this.connectedEntity.IsInitialized)
                {
                    this.BaseCreateJoint();
                }
                else
                {
                    // OnConnectedEntityInitialized creates the joint once that entity finishes
                    // initializing.
                    this.connectedEntity.EntityInitialized += this.OnConnectedEntityInitialized;
                }
            }
            else
            {
                // Creation is still tried with no connected entity; FillJointDef then succeeds
                // only if the fresh definition already carries a BodyB.
                this.BaseCreateJoint();
            }
        }

        protected override void Removed()
        {
            base.Removed();
            this.RemoveJoint();
        }

        protected virtual void BodyAChanged()
        {
        }

        protected virtual void BodyBChanged()
        {
        }

        public virtual void Dispose()
        {
            // Unsuscribe events
            this.transform3D.ScaleChanged -= this.OnBodyAChanged;
            this.RemoveJoint();
        }

        /// <summary>
        /// Stores a value that is baked into the definition and, once initialized, rebuilds the
        /// joint so the simulation sees it.
        /// </summary>
        protected void RefreshJointValue<V>(ref V variable, V newValue)
        {
            variable = newValue;

            if (this.isInitialized)
            {
                this.RefreshJoint();
            }
        }

        /// <summary>
        /// By default the scene PhysicsManager's 3D simulation builds the joint from the filled
        /// definition.
        /// </summary>
        protected virtual T CreateJoint(K jointDef)
        {
            return this.Owner.Scene.PhysicsManager.Simulation3D.CreateJoint<T, K>(jointDef);
        }

        private void OnConnectedEntityInitialized(object sender, EventArgs e)
        {
            if (this.connectedEntity != null)
            {
                this.BaseCreateJoint();
                // Unsubscribing after the first call means this event creates the joint only once.
                this.connectedEntity.EntityInitialized -= this.OnConnectedEntityInitialized;
            }
        }

        private void OnBodyAChanged(object sender, EventArgs e)
        {
            this.BodyAChanged();
        }

        private void OnBodyBChanged(object sender, EventArgs e)
        {
            this.BodyBChanged();
        }

        /// <summary>
        /// The path is resolved again first, so the new definition uses the current connected body,
        /// and the old joint is removed before the new one is made.
        /// </summary>
        protected void RefreshJoint()
        {
            this.RefreshConnectedEntity();
            this.RemoveJoint();
            this.BaseCreateJoint();
        }

        private void BaseCreateJoint()
        {
            // A new definition each time, made with K's parameterless constructor; only what
            // FillJointDef copies from fields carries over.
            K jointDef = Activator.CreateInstance<K>();

            // When FillJointDef returns false, joint is left as it was and InitJoint does not run.
            if (this.FillJointDef(jointDef))
            {
                this.joint = this.CreateJoint(jointDef);
                this.InitJoint();
            }
        }

        protected virtual void InitJoint()
        {
            this.joint.DebugDrawSize = this.debugDrawSize;

            if (this.joint != null)
            {
                this.joint.OnBroke += this.OnInternalBroke;
            }
        }

        protected void RefreshConnectedEntity()
        {
            // Unhooks the previous body B before the fields are cleared, otherwise its scale
            // changes would keep calling BodyBChanged.
            if (this.connectedBody != null)
            {
                this.connectedBody.Transform3D.ScaleChanged -= this.OnBodyBChanged;
            }

            this.connectedEntity = null;
            this.connectedBody = null;

            if (!string.IsNullOrEmpty(this.connectedEntityPath))
            {
                this.connectedEntity = this.Owner.Find(this.connectedEntityPath);

                if (this.connectedEntity != null)
                {
                    // May be null even when the entity is found; FillJointDef then refuses to
                    // build.
                    this.connectedBody = this.connectedEntity.FindComponent<RigidBody3D>(true);
                    this.connectedEntity.FindComponent<Transform3D>(true).ScaleChanged += this.OnBodyBChanged;
                }
                else
                {
                    // An unresolved path is cleared, so later refreshes do not search for it
                    // again.
                    this.connectedEntityPath = null;
                }
            }
        }

        /// <summary>
        /// Returns false, building nothing, when either body is missing or both sides are the same
        /// RigidBody3D. Bodies already set on the definition are kept, and only empty slots are
        /// filled from rigidBody and connectedBody. Subclasses call this first and add their frames
        /// only to the definition it has checked.
        /// </summary>
        protected virtual bool FillJointDef(K jointDef)
        {
            if (jointDef.BodyA == null)
            {
                if (this.rigidBody == null || this.rigidBody.InternalBody == null)
                {
                    // Fail to obtain Body
                    return false;
                }
            }

            if (jointDef.BodyB == null)
            {
                if (this.connectedBody == null || this.connectedBody.InternalBody == null)
                {
                    // Fail to obtain Body
                    return false;
                }
            }

            if (this.connectedBody == this.rigidBody)
            {
                return false;
            }

            if (jointDef.BodyA == null)
            {
                jointDef.BodyA = this.rigidBody.InternalBody as IRigidBody3D;
            }

            if (jointDef.BodyB == null)
            {
                jointDef.BodyB = this.connectedBody.InternalBody as IRigidBody3D;
            }

            jointDef.IsActive = this.isActive;
            jointDef.BreakPoint = this.breakpoint;
            jointDef.NeedsJointFeedback = this.needsFeedback;
            jointDef.CollideConnected = this.collideConnected;

            return true;
        }

        /// <summary>
        /// Raises OnBroke with this component as sender, passing on the simulation's error value.
        /// </summary>
        private void OnInternalBroke(object sender, float jointError)
        {
            if (this.OnBroke != null)
            {
                this.OnBroke(this, jointError);
            }
        }

        // If we assume that RigidBody3D bodyA frame is S, bodyB frame is D,
        // and the joint frame is J, then:
        // JfA = JfS*SfA
        // JfB = JfD*DfB
        protected Matrix GetFrameZ(ref Vector3 a, ref Vector3 offset, ref Vector3 scale)
        {
            // Builds a frame whose third row is the normalized axis and whose first two rows are
            // the perpendicular vectors from GetPlaneVectors, with the anchor offset as
            // translation. Example: axis UnitX gives rows (0,1,0), (0,0,1) and (1,0,0), so the Z
            // row follows the joint axis.
            Matrix frame = Matrix.Identity;
            Vector3 p;
            Vector3 q;
            Vector3 n = a;
            n.Normalize();

            frame.Translation = offset;

            this.GetPlaneVectors(ref n, out p, out q);

            frame.M11 = p.X;
            frame.M12 = p.Y;
            frame.M13 = p.Z;

            frame.M21 = q.X;
            frame.M22 = q.Y;
            frame.M23 = q.Z;

            frame.M31 = n.X;
            frame.M32 = n.Y;
            frame.M33 = n.Z;

            return frame;
        }

        /// <summary>
        /// Same construction as GetFrameZ, but the axis fills the first row and the plane vectors
        /// the second and third, so the X row follows the axis.
        /// </summary>
        protected Matrix GetFrameX(ref Vector3 a, ref Vector3 offset, ref Vector3 scale)
        {
            Matrix frame = Matrix.Identity;
            Vector3 p;
            Vector3 q;
            Vector3 n = a;
            n.Normalize();

            frame.Translation = offset;

            this.GetPlaneVectors(ref n, out p, out q);

            frame.M11 = n.X;
            frame.M12 = n.Y;
            frame.M13 = n.Z;

            frame.M21 = p.X;
            frame.M22 = p.Y;
            frame.M23 = p.Z;

            frame.M31 = q.X;
            frame.M32 = q.Y;
            frame.M33 = q.Z;

            return frame;
        }

        /// <summary>
        /// Produces unit vectors p and q perpendicular to the unit vector n, with q = n × p, so p,
        /// q, n form a right-handed basis.
        /// </summary>
        private void GetPlaneVectors(ref Vector3 n, out Vector3 p, out Vector3 q)
        {
            float a;
            float b;

            // Plane space
            if (Math.Abs(n.Z) > SIMDSQRT12)
            {
                // Example n = (0,0,1): a = 1, b = 1, p = (0,-1,0), q = (1,0,0).
                a = n.Y * n.Y + n.Z * n.Z;
                b = 1.0f / (float)Math.Sqrt(a);
                p.X = 0.0f;
                p.Y = -n.Z * b;
                p.Z = n.Y * b;
                q.X = a * b;
                q.Y = -n.X * p.Z;
                q.Z = n.X * p.Y;
            }
            else
            {
                float c;
                // Example n = (1,0,0): c = 1, invLength = 1, p = (0,1,0), q = (0,0,1).
                c = n.X * n.X + n.Y * n.Y;
                float invLength = 1.0f / (float)Math.Sqrt(c);
                p.X = -n.Y * invLength;
                p.Y = n[0] * invLength;
                p.Z = 0.0f;
                q.X = -n.Z * p.Y;
                q.Y = n.Z * p.X;
                q.Z = c * invLength;
            }
        }
    }
}
