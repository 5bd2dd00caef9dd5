using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;

namespace WaveEngine.Framework.Physics2D
{
    [DataContract(Namespace = "WaveEngine.Framework.Physics2D")]
    public sealed class RigidBody2D : Behavior, IDisposable
    {
        /// <summary>
        /// Shared by all instances only to make each default component name unique.
        /// </summary>
        private static int instances = 0;

        public delegate void Physic2DEventHandler(object sender, Physic2DCollisionEventArgs args);

        public delegate void Physic2DSeparationEventHandler(object sender, Physic2DSeparationEventArgs args);

        /// <summary>
        /// Stored here but not read anywhere in this class.
        /// </summary>
        private bool activeNotification = true;

        public event EventHandler OnSetTransform;

        [RequiredComponent]
        public Transform2D Transform2D;

        private IRigidBody2D rigidBody;

        private RigidBodyDef2D rigidBodyDefinition;

        /// <summary>
        /// Cleared on the first Update, after which the transform events are detached.
        /// </summary>
        private bool firstUpdate;

        public RigidBody2D()
            : base("RigidBody2D" + instances++, FamilyType.PhysicsBehavior)
        {
        }

        public IRigidBody2D RigidBody
        {
            get
            {
                return this.rigidBody;
            }
        }

        [DataMember]
        [RenderProperty(Tooltip = "Bodies sleep thru few seconds of inactivity, you can query or set the awake state from this property.")]
        public bool Awake
        {
            get
            {
                if (this.rigidBody != null)
                {
                    return this.rigidBody.Awake;
                }

                // Before the body exists, the value comes from the definition that will create it;
                // the same holds for the properties below.
                return this.rigidBodyDefinition.Awake;
            }

            set
            {
                // Written to the definition as well, so a value set early survives into the body
                // built in Initialize.
                this.rigidBodyDefinition.Awake = value;

                if (this.rigidBody != null)
                {
                    this.rigidBody.Awake = value;
                }
            }
        }

        [DataMember]
        [RenderProperty(Tooltip = "Set this flag to false if this body should never fall asleep. Note that this increases CPU usage.")]
        public bool AllowSleep
        {
            get
            {
                if (this.rigidBody != null)
                {
                    return this.rigidBody.AllowSleep;
                }

                return this.rigidBodyDefinition.AllowSleep;
            }

            set
            {
                this.rigidBodyDefinition.AllowSleep = value;

                if (this.rigidBody != null)
                {
                    this.rigidBody.AllowSleep = value;
                }
            }
        }
        
        [DataMember]
        [RenderProperty(Tooltip = "The linear velocity of the body's origin in world co-ordinates.")]
        public Vector2 LinearVelocity
        {
            get
            {
                if (this.rigidBody != null)
                {
                    return this.rigidBody.LinearVelocity;
                }

                return this.rigidBodyDefinition.LinearVelocity;
            }

            set
            {
                this.rigidBodyDefinition.LinearVelocity = value;

                if (this.rigidBody != null)
                {
                    this.rigidBody.LinearVelocity = value;
                }
            }
        }

        [DataMember]
        [RenderProperty(Tooltip = "The angular velocity of the body.")]
        public float AngularVelocity
        {
            get
            {
                if (this.rigidBody != null)
                {
                    return this.rigidBody.AngularVelocity;
                }

                return this.rigidBodyDefinition.AngularVelocity;
            }

            set
            {
                this.rigidBodyDefinition.AngularVelocity = value;

                if (this.rigidBody != null)
                {
                    this.rigidBody.AngularVelocity = value;
                }
            }
        }
        
        [DataMember]
        [RenderProperty(Tooltip = "Should this body be prevented from rotating? Useful for characters.")]
        public bool FixedRotation
        {
            get
            {
                if (this.rigidBody != null)
                {
                    return this.rigidBody.FixedRotation;
                }

                return this.rigidBodyDefinition.FixedRotation;
            }

            set
            {
                this.rigidBodyDefinition.FixedRotation = value;

                if (this.rigidBody != null)
                {
                    this.rigidBody.FixedRotation = value;
                }
            }
        }

        [DataMember]
        [RenderProperty(Tooltip = "The body type: static, kinematic, or dynamic. Note: if a dynamic body would have zero mass, the mass is set to one.")]
        public RigidBodyType2D PhysicBodyType
        {
            // Always read from the definition, because the setter keeps it in step with the live
            // body.
            get
            {
                return this.rigidBodyDefinition.Type;
            }

            set
            {
                this.rigidBodyDefinition.Type = value;

                if (this.rigidBody != null)
                {
                    this.rigidBody.Type = value;
                }
            }
        }

        [DataMember]
        [RenderProperty(Tooltip = "Whether IsBullet is false fast-moving entities, such as bullets or falling objects, can pass right through a wall or floor.")]
        public bool IsBullet
        {
            get
            {
                if (this.rigidBody != null)
                {
                    return this.rigidBody.Bullet;
                }

                return this.rigidBodyDefinition.Bullet;
            }

            set
            {
                this.rigidBodyDefinition.Bullet = value;

                if (this.rigidBody != null)
                {
                    this.rigidBody.Bullet = value;
                }
            }
        }
        
        [DataMember]
        [RenderProperty(Tooltip = "Scale the gravity applied to this body.")]
        public float GravityScale
        {
            get
            {
                if (this.rigidBody != null)
                {
                    return this.rigidBody.GravityScale;
                }

                return this.rigidBodyDefinition.GravityScale;
            }

            set
            {
                this.rigidBodyDefinition.GravityScale = value;

                if (this.rigidBody != null)
                {
                    this.rigidBody.GravityScale = value;
                }
            }
        }

        public float Mass
        {
            get
            {
                if (this.rigidBody != null)
                {
                    return this.rigidBody.Mass;
                }

                // Zero until the body is created.
                return 0;
            }
        }
      
        public float Inertia
        {
            get
            {
                if (this.rigidBody != null)
                {
                    return this.rigidBody.Inertia;
                }

                return 0;
            }
        }

        [DontRenderProperty]
        public RigidBodyMassData2D MassData
        {
            get
            {
                if (this.rigidBody != null)
                {
                    return this.rigidBody.MassData;
                }

                // No body yet, so an empty mass data is returned; the setter ignores values in
                // that state.
                return new RigidBodyMassData2D();
            }

            set
            {
                if (this.rigidBody != null)
                {
                    this.rigidBody.MassData = value;
                }
            }
        }

        [DataMember]
        [RenderProperty(Tooltip = "Linear damping is use to reduce the linear velocity. The damping parameter can be larger than 1.0f but the damping effect becomes sensitive to the time step when the damping parameter is large.")]
        public float LinearDamping
        {
            get
            {
                if (this.rigidBody != null)
                {
                    return this.rigidBody.LinearDamping;
                }

                return this.rigidBodyDefinition.LinearDamping;
            }

            set
            {
                this.rigidBodyDefinition.LinearDamping = value;
                
                if (this.rigidBody != null)
                {
                    this.rigidBody.LinearDamping = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the angular damping of the body.
        /// </summary>
        [DataMember]
        [RenderProperty(Tooltip = "Angular damping is use to reduce the angular velocity. The damping parameter can be larger than 1.0f but the damping effect becomes sensitive to the time step when the damping parameter is large.")]
        public float AngularDamping
        {
            get
            {
                if (this.RigidBody != null)
                {
                    return this.RigidBody.AngularDamping;
                }

                return this.rigidBodyDefinition.AngularDamping;
            }

            set
            {
                this.rigidBodyDefinition.AngularDamping = value;

                if (this.RigidBody != null)
                {
                    this.RigidBody.AngularDamping = value;
                }
            }
        }

        /// <summary>
        /// Set the position in world coordinates.
        /// </summary>
        /// <param name="worldPosition">The new position.</param>
        /// <param name="angle">The new angle.</param>
        public void SetTransform(Vector2 worldPosition, float angle)
        {
            // Throws if called before Initialize has created the body.
            this.rigidBody.SetTransform(worldPosition, angle);

            if (this.OnSetTransform != null)
            {
                this.OnSetTransform(this, null);
            }
        }

        /// <summary>
        /// Resets the position.
        /// </summary>
        /// <param name="worldPosition">The World position.</param>
        /// <param name="angle">The angle.</param>
        public void ResetPosition(Vector2 worldPosition, float angle = 0)
        {
            // The body takes the given position and angle, and both velocities are zeroed.
            this.rigidBody.SetTransform(worldPosition, angle);
            this.rigidBody.LinearVelocity = WaveEngine.Common.Math.Vector2.Zero;
            this.rigidBody.AngularVelocity = 0;
        }

        /// <summary>
        /// Applies a force.
        /// </summary>
        /// <param name="force">The force.</param>
        /// <param name="point">The point.</param>
        /// <param name="wake">if set to <c>true</c> [wake].</param>
        public void ApplyForce(Vector2 force, Vector2 point, bool wake = true)
        {
            this.rigidBody.ApplyForce(force, point, wake);
        }

        /// <summary>
        /// Applies a force to center.
        /// </summary>
        /// <param name="force">The force.</param>
        /// <param name="wake">if set to <c>true</c> [wake].</param>
        public void ApplyForceToCenter(Vector2 force, bool wake = true)
        {
            this.rigidBody.ApplyForceToCenter(force, wake);
        }
        
        /// <summary>
        /// Applies an impulse to a point.
        /// </summary>
        /// <param name="impulse">The impulse.</param>
        /// <param name="point">The point.</param>
        /// <param name="wake">if set to <c>true</c> [wake].</param>
        public void ApplyLinearImpulse(Vector2 impulse, Vector2 point, bool wake = true)
        {
            this.rigidBody.ApplyLinearImpulse(impulse, point, wake);
        }

        /// <summary>
        /// Applies the torque.
        /// </summary>
        /// <param name="torque">The torque.</param>
        /// <param name="wake">if set to <c>true</c> [wake].</param>
        public void ApplyTorque(float torque, bool wake = true)
        {
            this.rigidBody.ApplyTorque(torque, wake);
        }

        /// <summary>
        /// Get the linear velocity of a local point attached to a physics RigidBody in world coordinates.
        /// </summary>
        /// <param name="localPoint">The local point.</param>
        /// <returns>the velocity of a point.</returns>
        public Vector2 GetLinearVelocityFromLocalPoint(Vector2 localPoint)
        {
            return this.rigidBody.GetLinearVelocityFromLocalPoint(localPoint);
        }

        /// <summary>
        /// Get the linear velocity of a world point attached to a physics RigidBody in world coordinates.
        /// </summary>
        /// <param name="worldPoint">The world point.</param>
        /// <returns>the velocity of a point.</returns>
        public Vector2 GetLinearVelocityFromWorldPoint(Vector2 worldPoint)
        {
            return this.rigidBody.GetLinearVelocityFromWorldPoint(worldPoint);
        }

        /// <summary>
        /// Gets the local position of a world position.
        /// </summary>
        /// <param name="worldPoint">The World point.</param>
        /// <returns>The local position.</returns>
        public Vector2 GetLocalPoint(Vector2 worldPoint)
        {
            return this.rigidBody.GetLocalPoint(worldPoint);
        }

        /// <summary>
        /// Gets the local vector of a world vector.
        /// </summary>
        /// <param name="worldVector">The World vector.</param>
        /// <returns>The local vector.</returns>
        public Vector2 GetLocalVector(Vector2 worldVector)
        {
            return this.rigidBody.GetLocalVector(worldVector);
        }

        /// <summary>
        /// Gets the world position of a local point.
        /// </summary>
        /// <param name="localPoint">The local point.</param>
        /// <returns>World position.</returns>
        public Vector2 GetWorldPoint(Vector2 localPoint)
        {
            return this.rigidBody.GetWorldPoint(localPoint);
        }

        /// <summary>
        /// Gets the world position of a local vector.
        /// </summary>
        /// <param name="localVector">The local vector.</param>
        /// <returns>The world position.</returns>
        public Vector2 GetWorldVector(Vector2 localVector)
        {
            return this.rigidBody.GetWorldVector(localVector);
        }

        /// <summary>
        /// Set the active state
        /// </summary>
        /// <param name="active">True if is active</param>
        public override void ActiveNotification(bool active)
        {
            base.ActiveNotification(active);
            this.activeNotification = active;
        }

        /// <summary>
        /// A method to reset mass properties
        /// </summary>
        public void ResetMassData()
        {
            if (this.rigidBody != null)
            {
                this.rigidBody.ResetMassData();
            }
        }

        /// <summary>
        /// Dispose the component
        /// </summary>
        public void Dispose()
        {
            this.RemoveRigidBody();
        }

        /// <summary>
        /// Defines the default values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.firstUpdate = true;

            this.Family = FamilyType.PhysicsBehavior;

            // UserData links the physics body back to this component, so contact callbacks can
            // find it.
            this.rigidBodyDefinition = new RigidBodyDef2D
            {
                UserData = this,
                Type = RigidBodyType2D.Dynamic
            };
        }

        /// <summary>
        /// Resolves the components dependencies.
        /// </summary>
        protected internal override void ResolveDependencies()
        {
            base.ResolveDependencies();

            // Removing first keeps a repeated resolve from attaching each handler twice.
            this.Transform2D.PositionChanged -= this.OnPositionChanged;
            this.Transform2D.ScaleChanged -= this.OnScaleChanged;
            this.Transform2D.OrientationChanged -= this.OnOrientationChanged;

            this.Transform2D.PositionChanged += this.OnPositionChanged;
            this.Transform2D.ScaleChanged += this.OnScaleChanged;
            this.Transform2D.OrientationChanged += this.OnOrientationChanged;
        }

        /// <summary>
        /// Deletes the dependencies.
        /// </summary>
        protected internal override void DeleteDependencies()
        {
            // Detaches from the transform and removes the body before the base clears the
            // dependencies.
            this.RemoveRigidBody();

            base.DeleteDependencies();
        }

        /// <summary>
        /// Removed from the entity.
        /// </summary>
        protected override void Removed()
        {
            base.Removed();
            this.RemoveRigidBody();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // Seeds the body with the transform's pose so it starts where the entity is placed.
            this.rigidBodyDefinition.Position = this.Transform2D.Position;
            this.rigidBodyDefinition.Angle = this.Transform2D.Rotation;

            // Without an owner there is no scene to create the body in, and rigidBody stays null.
            if (this.Owner != null)
            {
                this.rigidBody = this.Owner.Scene.PhysicsManager.PhysicSimulation2D.CreateRigidBody(this.rigidBodyDefinition);
            }
        }

        /// <summary>
        /// Called when orientation has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnOrientationChanged(object sender, EventArgs e)
        {
            this.SetTransform(this.Transform2D.Position, this.Transform2D.Rotation);
        }

        /// <summary>
        /// Called when position has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnPositionChanged(object sender, EventArgs e)
        {
            this.SetTransform(this.Transform2D.Position, this.Transform2D.Rotation);
        }

        /// <summary>
        /// Called when scale has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnScaleChanged(object sender, EventArgs e)
        {
            this.SetTransform(this.Transform2D.Position, this.Transform2D.Rotation);
        }

        /// <summary>
        /// Update logic.
        /// </summary>
        /// <param name="gameTime">Current game time.</param>
        protected override void Update(TimeSpan gameTime)
        {
            // Until the first Update, edits to the transform move the body; after that, the body
            // drives the transform.
            if (this.firstUpdate)
            {
                this.Transform2D.PositionChanged -= this.OnPositionChanged;
                this.Transform2D.ScaleChanged -= this.OnScaleChanged;
                this.Transform2D.OrientationChanged -= this.OnOrientationChanged;

                this.firstUpdate = false;
            }

            // A static body is never simulated into motion, so its transform is left alone.
            if (this.rigidBodyDefinition.Type != RigidBodyType2D.Static)
            {
                this.Transform2D.Position = this.rigidBody.Position;
                this.Transform2D.Rotation = this.rigidBody.Angle;
            }
        }

        /// <summary>
        /// Removes the rigid body.
        /// </summary>
        private void RemoveRigidBody()
        {
            // Safe to call more than once; the null checks let Dispose, Removed and
            // DeleteDependencies all invoke it.
            if (this.Transform2D != null)
            {
                this.Transform2D.PositionChanged -= this.OnPositionChanged;
                this.Transform2D.ScaleChanged -= this.OnScaleChanged;
                this.Transform2D.OrientationChanged -= this.OnOrientationChanged;
            }

            if (this.rigidBody != null)
            {                
                if (this.Owner != null)
                {
                    // Removed from the simulation only while the owner, and so its scene, is still
                    // reachable.
                    this.Owner.Scene.PhysicsManager.PhysicSimulation2D.RemoveRigidBody(this.rigidBody);
                }

                this.rigidBody = null;
            }
        }
    }
}
