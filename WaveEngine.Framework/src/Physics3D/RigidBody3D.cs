using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;
using WaveEngine.Framework.Graphics;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// A component that represent a physical body to simulate it into the physics manager.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public sealed class RigidBody3D : PhysicBody3D<IRigidBody3D, RigidBodyDef3D>
    {
        /// <summary>
        /// Stays true from DefaultValues until the first Update, which detaches the
        /// transform-changed handler once and clears it; after that the body drives the entity
        /// transform.
        /// </summary>
        private bool firstUpdate;

        /// <summary>
        ///     Gets a <see cref="Vector3" /> representing the linear velocity of the body's
        ///     origin in world co-ordinates.
        /// </summary>
        [DataMember]
        [RenderProperty(Tooltip = "The linear velocity of the body's origin in world co-ordinates.")]
        public Vector3 LinearVelocity
        {
            get
            {
                // Before the simulation body exists, reads come from the definition, so values set
                // early are kept and returned.
                if (this.physicBody != null)
                {
                    return this.physicBody.LinearVelocity;
                }

                return this.bodyDefinition.LinearVelocity;
            }

            set
            {
                // The definition is written even when the live body exists, so the value survives
                // a rebuild of the body from the definition.
                this.bodyDefinition.LinearVelocity = value;

                if (this.physicBody != null)
                {
                    this.physicBody.LinearVelocity = value;
                }
            }
        }

        /// <summary>
        ///     Gets or sets a <see cref="Vector3" /> representing the angular velocity
        ///     of the body.
        /// </summary>
        [DataMember]
        [RenderProperty(Tooltip = "The angular velocity of the body.")]
        public Vector3 AngularVelocity
        {
            get
            {
                // Same rule as LinearVelocity: the live body wins once created, the definition
                // answers before that.
                if (this.physicBody != null)
                {
                    return this.physicBody.AngularVelocity;
                }

                return this.bodyDefinition.AngularVelocity;
            }

            set
            {
                this.bodyDefinition.AngularVelocity = value;

                if (this.physicBody != null)
                {
                    this.physicBody.AngularVelocity = value;
                }
            }
        }

        /// <summary>
        ///     Gets or sets a <see cref="Vector3" /> representing the scaling that is
        ///     applied to the linear movement of the body. Use this to restrict the body's
        ///     movement along an axis. Note: not recommended for kinematic bodies.
        /// </summary>
        [DataMember]
        [RenderProperty(Tooltip = "Should this body be prevented from rotating? Useful for characters.")]
        public Vector3 LinearFactor
        {
            get
            {
                // A component of zero on an axis stops linear motion along it, one leaves it
                // unchanged; the value is stored in the definition first, then pushed to the live
                // body.
                if (this.physicBody != null)
                {
                    return this.physicBody.LinearFactor;
                }

                return this.bodyDefinition.LinearFactor;
            }

            set
            {
                this.bodyDefinition.LinearFactor = value;

                if (this.physicBody != null)
                {
                    this.physicBody.LinearFactor = value;
                }
            }
        }

        /// <summary>
        ///     Gets or sets a <see cref="Vector3" /> representing the scaling that is
        ///     applied to the angular movement of the body. Use this to restrict the body's
        ///     rotation around an axis. Note: not recommended for kinematic bodies.
        /// </summary>
        [DataMember]
        [RenderProperty(Tooltip = "Should this body be prevented from rotating? Useful for characters.")]
        public Vector3 AngularFactor
        {
            get
            {
                // Same scaling rule as LinearFactor, applied to rotation about each axis.
                if (this.physicBody != null)
                {
                    return this.physicBody.AngularFactor;
                }

                return this.bodyDefinition.AngularFactor;
            }

            set
            {
                this.bodyDefinition.AngularFactor = value;

                if (this.physicBody != null)
                {
                    this.physicBody.AngularFactor = value;
                }
            }
        }

        /// <summary>
        ///     Gets or sets the rigid body <see cref="RigidBodyType3D" />.
        /// </summary>
        [DataMember]
        [RenderProperty(Tooltip = "The body type: static, kinematic, or dynamic. Note: if a dynamic body would have zero mass, the mass is set to one.")]
        public RigidBodyType3D PhysicBodyType
        {
            // Reads and writes only the definition and never touches the live body, so a change
            // here is not pushed to an already created body.
            get { return this.bodyDefinition.Type; }
            set { this.bodyDefinition.Type = value; }
        }

        /// <summary>
        ///     Gets or sets a <see cref="float" /> representing the body's mass.
        /// </summary>
        /// <remarks>
        ///     It is given in arbitrary mass units that can be chosen freely, but
        ///     relate to how the simulation interacts with various objects.
        /// </remarks>
        [DataMember]
        public float Mass
        {
            get
            {
                // Both mass values are read and written together so a later rebuild from the
                // definition keeps the same mass.
                if (this.physicBody != null)
                {
                    return this.physicBody.Mass;
                }

                return this.bodyDefinition.Mass;
            }

            set
            {
                this.bodyDefinition.Mass = value;

                if (this.physicBody != null)
                {
                    this.physicBody.Mass = value;
                }
            }
        }

        /// <summary>
        ///     Get or set the RigidBody3D OverrideGravity flag.
        /// </summary>
        [DataMember]
        [RenderProperty(Tag = 1, Tooltip = "Scale the gravity applied to this body.")]
        public bool OverrideGravity
        {
            get
            {
                return this.bodyDefinition.OverrideGravity;
            }

            set
            {
                // Setting the same value again does nothing, so the live gravity is not reset
                // needlessly.
                if (value != this.bodyDefinition.OverrideGravity)
                {
                    this.bodyDefinition.OverrideGravity = value;
                    if (value)
                    {
                        // Override global gravity.  We must override the bodyDefinition gravity with the simulation current gravity in physicBody
                        if (this.physicBody != null)
                        {
                            // Turning the override on copies the stored per-body gravity into the
                            // live body.
                            this.physicBody.Gravity = this.bodyDefinition.Gravity;
                        }
                    }
                    else
                    {
                        // Use global gravity
                        if (this.physicBody != null)
                        {
                            // Turning it off restores the scene gravity; this path reads
                            // Owner.Scene, so a live body here implies an owner in a scene.
                            this.physicBody.Gravity = this.Owner.Scene.PhysicsManager.Simulation3D.Gravity;
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Get or set the RigidBody3D Gravity vector.
        /// </summary>
        [DataMember]
        [RenderProperty(AttatchToTag = 1, AttachToValue = true, Tooltip = "Scale the gravity applied to this body.")]
        public Vector3 Gravity
        {
            get
            {
                // With the override on, the stored value is returned even if the live body holds
                // another.
                if (this.OverrideGravity)
                {
                    // Return overridden value
                    return this.bodyDefinition.Gravity;
                }
                else
                {
                    // Return global value
                    // As we are not sure that physicBody is not null, we choose to return safely by this.Owner.Scene.PhysicsManager.Simulation3D.Gravity
                    if (this.physicBody != null)
                    {
                        return this.physicBody.Gravity;
                    }
                    else if (this.Owner != null)
                    {
                        // Without a body, the owner's scene gravity is reported; with neither body
                        // nor owner, zero is returned.
                        return this.Owner.Scene.PhysicsManager.Simulation3D.Gravity;
                    }
                    else
                    {
                        return Vector3.Zero;
                    }
                }
            }

            set
            {
                // The value is always stored, so turning the override on later applies it even if
                // set while the override was off.
                this.bodyDefinition.Gravity = value;
                if (this.physicBody != null)
                {
                    // With the override off the live body keeps the scene gravity, and the value
                    // set here is only stored.
                    if (this.OverrideGravity)
                    {
                        // Update overridden value
                        this.physicBody.Gravity = value;
                    }
                    else
                    {
                        // Update global gravity. Although is not made by user, is done to be consistent with this.Gravity getter
                        this.physicBody.Gravity = this.Owner.Scene.PhysicsManager.Simulation3D.Gravity;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the physic body local moment of inertia.
        /// </summary>
        public Vector3 LocalInertia
        {
            get
            {
                // Inertia exists only once the simulation body is built, so zero is returned
                // before that.
                if (this.physicBody != null)
                {
                    return this.physicBody.LocalInertia;
                }

                return Vector3.Zero;
            }
        }

        /// <summary>
        /// Linear damping is use to reduce the linear velocity. The damping parameter can be larger than 1.0f but the damping effect becomes sensitive to the time step when the damping parameter is large.
        /// </summary>
        [DataMember]
        [RenderProperty(Tooltip = "Linear damping is use to reduce the linear velocity. The damping parameter can be larger than 1.0f but the damping effect becomes sensitive to the time step when the damping parameter is large.")]
        public float LinearDamping
        {
            get
            {
                if (this.physicBody != null)
                {
                    return this.physicBody.LinearDamping;
                }

                return this.bodyDefinition.LinearDamping;
            }

            set
            {
                this.bodyDefinition.LinearDamping = value;

                if (this.physicBody != null)
                {
                    // The engine sets both dampings in one call, so the current angular value is
                    // passed back with the new linear value.
                    this.physicBody.SetDamping(value, this.AngularDamping);
                }
            }
        }

        /// <summary>
        /// Angular damping is use to reduce the angular velocity. The damping parameter can be larger than 1.0f but the damping effect becomes sensitive to the time step when the damping parameter is large.
        /// </summary>
        [DataMember]
        [RenderProperty(Tooltip = "Angular damping is use to reduce the angular velocity. The damping parameter can be larger than 1.0f but the damping effect becomes sensitive to the time step when the damping parameter is large.")]
        public float AngularDamping
        {
            get
            {
                if (this.physicBody != null)
                {
                    return this.physicBody.AngularDamping;
                }

                return this.bodyDefinition.AngularDamping;
            }

            set
            {
                this.bodyDefinition.AngularDamping = value;

                if (this.physicBody != null)
                {
                    // Reads LinearDamping through the property, so with a live body the engine's
                    // current linear value is kept.
                    this.physicBody.SetDamping(this.LinearDamping, value);
                }
            }
        }

        /// <summary>
        ///     Sets default values to contructed object.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            // Bodies start dynamic; a dynamic body is simulated and moved by forces.
            this.bodyDefinition.Type = RigidBodyType3D.Dynamic;

            // Makes the first Update detach the transform listener, see Update.
            this.firstUpdate = true;
        }

        /// <summary>
        ///     Forces the body to be active.
        /// </summary>
        /// <remarks>
        ///     Activates the body. Planets, for example, don’t normally move. A planetary object never goes to sleep.
        ///     Otherwise its gravitational effects on rocks and people on the ground would stop whenever it stopped moving.
        ///     The RigidBody keeps track of how long the body has been still. If the body doesn’t move for some amount of
        ///     time, Bullet puts it to sleep.
        /// </remarks>
        public void WakeUp()
        {
            // All force and impulse calls do nothing while the body is not yet created.
            this.physicBody?.WakeUp();
        }

        /// <summary>
        ///     Applies the force.
        /// </summary>
        /// <param name="force">The new force.</param>
        public void ApplyForce(Vector3 force)
        {
            this.physicBody?.ApplyCentralForce(force);
        }

        /// <summary>
        ///     Applies the torque.
        /// </summary>
        /// <param name="torque">The torque.</param>
        public void ApplyTorque(Vector3 torque)
        {
            this.physicBody?.ApplyTorque(torque);
        }

        /// <summary>
        /// Applies a force at a world position.
        /// </summary>
        /// <param name="force">The force</param>
        /// <param name="position">
        /// The location to apply the force, in world coordinates
        /// </param>
        public void ApplyForceAtPosition(Vector3 force, Vector3 position)
        {
            if (this.physicBody != null)
            {
                // The engine takes the point relative to the body origin, so the entity position
                // is subtracted; e.g. position (3,1,0) with the body at (1,1,0) gives an arm of
                // (2,0,0).
                Vector3 realpos = position - this.Transform3D.Position;
                this.physicBody.ApplyForce(force, realpos);
            }
        }

        /// <summary>
        ///     Applies the impulse.
        /// </summary>
        /// <param name="impulse">The new impulse.</param>
        public void ApplyImpulse(Vector3 impulse)
        {
            this.physicBody?.ApplyCentralImpulse(impulse);
        }
        
        /// <summary>
        /// Applies the torque impulse.
        /// </summary>
        /// <param name="torque">The torque.</param>
        public void ApplyTorqueImpulse(Vector3 torque)
        {
            this.physicBody?.ApplyTorqueImpulse(torque);
        }

        /// <summary>
        /// Applies an impulse at a world position.
        /// </summary>
        /// <param name="impulse">The impulse</param>
        /// <param name="position">
        /// The location to apply the impulse, in world coordinates
        /// </param>
        public void ApplyImpulseAtPosition(Vector3 impulse, Vector3 position)
        {
            if (this.physicBody != null)
            {
                // Same conversion as ApplyForceAtPosition: world point minus entity position.
                Vector3 realpos = position - this.Transform3D.Position;
                this.physicBody.ApplyImpulse(impulse, realpos);
            }
        }

        /// <summary>
        ///     Clears the forces applied to the body.
        /// </summary>
        public void ClearForces() 
        {
            this.physicBody?.ClearForces();
        }

        protected override void Update(TimeSpan gameTime)
        {
            base.Update(gameTime);

            // Until the first update the entity transform may still be moved into place; after it
            // the simulation owns position and orientation, so listening to transform changes
            // stops.
            if (this.firstUpdate)
            {
                // We don't need listening to transform change anymore
                this.Transform3D.TransformChanged -= this.OnTransformChanged;
                this.firstUpdate = false;
            }

            // NOTE: Static & Dynamic objects are updated with the same process. It's necessary for collisions between static and dynamic objects (problem of double coordinates).
            Matrix mat = this.InternalBody.Transform;

            // Position and orientation are copied from the simulation every frame for every body
            // type; the scale of the entity is left untouched.
            this.Transform3D.Position = mat.Translation;
            this.Transform3D.Orientation = mat.Orientation;
        }
    }
}
