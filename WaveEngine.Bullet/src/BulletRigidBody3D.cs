/*
 * Wraps a BulletSharp RigidBody behind the engine's IRigidBody3D interface. Body stays null until
 * InstantiateCollisionObject builds it from a RigidBodyDef3D, and the properties and methods check
 * for that, returning neutral defaults such as zero vectors, identity matrices or false, or doing
 * nothing. Mass and type are kept in local fields and pushed to Bullet by RefreshMassProps, which
 * reruns whenever the type, mass, collider set or transform changes, so mass and inertia follow
 * the current shape. The force, torque and impulse methods activate the body first, so a body that
 * has gone to sleep is simulated again.
 */
using BulletSharp;
using System;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    public sealed class BulletRigidBody3D : BulletPhysicBody3D, IRigidBody3D
    {
        /// <summary>
        /// Requested mass; RefreshMassProps passes it to Bullet only while the type is dynamic and
        /// sends 0 otherwise.
        /// </summary>
        float mass;
        /// <summary>
        /// Cached body type read by RefreshMassProps, so it has to be assigned before that method
        /// runs.
        /// </summary>
        RigidBodyType3D type;

        /// <summary>
        /// Null until InstantiateCollisionObject runs; the same object is also stored in physicBody
        /// for the base class.
        /// </summary>
        internal RigidBody Body;

        //  Properties
        public ActivationState ActivationState
        {
            // With no Bullet body yet this reports ActiveTag, and the setter below ignores writes.
            get
            {
                if (this.Body != null)
                {
                    return this.Body.ActivationState;
                }

                return ActivationState.ActiveTag;
            }

            set
            {
                if (this.Body != null)
                {
                    this.Body.ActivationState = value;
                }
            }
        }

        public RigidBodyType3D Type
        {
            get
            {
                return this.type;
            }

            set
            {
                // The field is written first because RefreshMassProps at the end reads it.
                this.type = value;

                if (this.Body != null)
                {
                    // Kinematic bodies get Bullet's KinematicObject flag; every other type has
                    // that flag cleared, so switching back from kinematic undoes it.
                    if (this.type == RigidBodyType3D.RigidBodyKinematic)
                    {
                        this.Body.CollisionFlags |= CollisionFlags.KinematicObject;
                    }
                    else
                    {
                        this.Body.CollisionFlags &= ~CollisionFlags.KinematicObject;
                    }
                }

                // Recomputes mass for the new type; for example switching a body with Mass 5 from
                // dynamic to kinematic sends mass 0 to Bullet, with inertia taken from the shape
                // at that mass.
                this.RefreshMassProps();
            }
        }

        public float Mass
        {
            get
            {
                return this.mass;
            }

            set
            {
                // Stored even when the body is not dynamic; it only reaches Bullet once the type
                // is dynamic.
                this.mass = value;
                this.RefreshMassProps();
            }
        }

        public RigidBody3DFlags RigidBodyFlags
        {
            get
            {
                if (this.Body == null)
                {
                    return RigidBody3DFlags.None;
                }

                // A direct numeric cast between the two flag enums, so each engine flag has to
                // share its bit value with the Bullet flag it stands for; the setter below relies
                // on the same match.
                return (RigidBody3DFlags)this.Body.Flags;
            }

            set
            {
                if (this.Body != null)
                {
                    this.Body.Flags = (RigidBodyFlags)value;
                }
            }
        }

        public Vector3 Gravity
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector3.Zero;
                }

                return this.Body.Gravity;
            }

            set
            {
                if (this.Body != null)
                {
                    this.Body.Gravity = value;
                }
            }
        }

        /// <summary>
        /// Damping and sleeping thresholds are read-only here and change through SetDamping and
        /// SetSleepingThresholds.
        /// </summary>
        public float LinearDamping
        {
            get
            {
                if (this.Body == null)
                {
                    return 0;
                }

                return this.Body.LinearDamping;
            }
        }

        public float AngularDamping
        {
            get
            {
                if (this.Body == null)
                {
                    return 0;
                }

                return this.Body.AngularDamping;
            }
        }

        public float LinearSleepingThreshold
        {
            get
            {
                if (this.Body == null)
                {
                    return 0;
                }

                return this.Body.LinearSleepingThreshold;
            }
        }

        public float AngularSleepingThreshold
        {
            get
            {
                if (this.Body == null)
                {
                    return 0;
                }

                return this.Body.AngularSleepingThreshold;
            }
        }

        public Vector3 LinearFactor
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector3.One;
                }

                return this.Body.LinearFactor;
            }

            set
            {
                if (this.Body != null)
                {
                    this.Body.LinearFactor = value;
                }
            }
        }

        public Vector3 LinearVelocity
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector3.Zero;
                }

                return this.Body.LinearVelocity;
            }

            set
            {
                if (this.Body != null)
                {
                    this.Body.LinearVelocity = value;
                }
            }
        }

        public Vector3 AngularVelocity
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector3.Zero;
                }

                return this.Body.AngularVelocity;
            }

            set
            {
                if (this.Body != null)
                {
                    this.Body.AngularVelocity = value;
                }
            }
        }

        /// <summary>
        /// Bullet's inverse mass; it is 0 for every non-dynamic type because RefreshMassProps hands
        /// Bullet a mass of 0 for them.
        /// </summary>
        public float InvMass
        {
            get
            {
                if (this.Body == null)
                {
                    return 0f;
                }

                return this.Body.InvMass;
            }
        }

        public Matrix InvInertiaTensorWorld
        {
            get
            {
                if (this.Body == null)
                {
                    return Matrix.Identity;
                }

                return this.Body.InvInertiaTensorWorld;
            }
        }

        public Matrix CenterOfMassTransform
        {
            get
            {
                if (this.Body == null)
                {
                    return Matrix.Identity;
                }

                return this.Body.CenterOfMassTransform;
            }

            set
            {
                if (this.Body != null)
                {
                    this.Body.CenterOfMassTransform = value;
                }
            }
        }

        public Vector3 CenterOfMassPosition
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector3.Zero;
                }

                return this.Body.CenterOfMassPosition;
            }
        }

        public Vector3 TotalForce
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector3.Zero;
                }

                return this.Body.TotalForce;
            }
        }

        public Vector3 TotalTorque
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector3.Zero;
                }

                return this.Body.TotalTorque;
            }
        }

        public Vector3 InvInertiaDiagLocal
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector3.Zero;
                }

                return this.Body.InvInertiaDiagLocal;
            }

            // Writes Bullet's local inverse inertia directly; the next RefreshMassProps call
            // replaces it with values computed from the shape.
            set
            {
                if (this.Body != null)
                {
                    this.Body.InvInertiaDiagLocal = value;
                }
            }
        }

        public Quaternion Orientation
        {
            get
            {
                if (this.Body == null)
                {
                    return Quaternion.Identity;
                }

                return this.Body.Orientation;
            }
        }

        public BoundingBox Aabb
        {
            get
            {
                if (this.Body == null)
                {
                    return new BoundingBox();
                }

                return this.Body.Aabb;
            }
        }

        public Vector3 AngularFactor
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector3.Zero;
                }

                return this.Body.AngularFactor;
            }

            set
            {
                if (this.Body != null)
                {
                    this.Body.AngularFactor = value;
                }
            }
        }

        public Vector3 LocalInertia
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector3.Zero;
                }

                return this.Body.LocalInertia;
            }
        }

        public bool IsInWorld
        {
            get
            {
                if (this.Body == null)
                {
                    return false;
                }

                return this.Body.IsInWorld;
            }
        }

        //  Constructor
        public BulletRigidBody3D(BulletSimulation3D simulation3D, RigidBodyDef3D rigidBodyDef)
            : base(simulation3D, rigidBodyDef)
        { }

        #region Public Methods

        /// <summary>
        /// Recalculates mass and inertia after the base class has updated the colliders, using
        /// whatever shape the body then has.
        /// </summary>
        public override void AddColliderShape(IColliderShape3D shape)
        {
            base.AddColliderShape(shape);
            this.RefreshMassProps();
        }

        public override void RemoveColliderShape(IColliderShape3D shape)
        {
            base.RemoveColliderShape(shape);
            this.RefreshMassProps();
        }

        /// <summary>
        /// Mass properties are refreshed only once a body exists, after the base class has applied
        /// the new transform.
        /// </summary>
        public override void SetTransform(Vector3 position, Quaternion orientation, Vector3 scale)
        {
            base.SetTransform(position, orientation, scale);

            if (this.Body != null)
            {
                this.RefreshMassProps();
            }
        }

        /// <summary>
        /// Sends mass and inertia straight to Bullet without touching the mass field, so any later
        /// change of type, mass, colliders or transform overwrites them through RefreshMassProps.
        /// </summary>
        public void ResetMassProperty(float mass, Vector3 inertia)
        {
            this.Body?.SetMassProps(mass, inertia);
        }

        public void WakeUp()
        {
            this.Body?.Activate();
        }

        public void ApplyGravity()
        {
            this.Body?.ApplyGravity();
        }

        public void ApplyDamping(float step)
        {
            this.Body?.ApplyDamping(step);
        }

        /// <summary>
        /// Activates the body first, as the force and impulse methods below also do, so a sleeping
        /// body is integrated again.
        /// </summary>
        public void IntegrateVelocities(float step)
        {
            if (this.Body != null)
            {
                this.Body.Activate();
                this.Body.IntegrateVelocities(step);
            }
        }

        public void ApplyCentralForce(Vector3 force)
        {
            if (this.Body != null)
            {
                this.Body.Activate();
                this.Body.ApplyCentralForce(force);
            }
        }

        public void ApplyTorque(Vector3 torque)
        {
            if (this.Body != null)
            {
                this.Body.Activate();
                this.Body.ApplyTorque(torque);
            }
        }

        public void ApplyForce(Vector3 force, Vector3 relativePosition)
        {
            if (this.Body != null)
            {
                this.Body.Activate();
                this.Body.ApplyForce(force, relativePosition);
            }
        }

        public void ApplyCentralImpulse(Vector3 impulse)
        {
            if (this.Body != null)
            {
                this.Body.Activate();
                this.Body.ApplyCentralImpulse(impulse);
            }
        }

        public void ApplyTorqueImpulse(Vector3 torque)
        {
            if (this.Body != null)
            {
                this.Body?.Activate();
                this.Body?.ApplyTorqueImpulse(torque);
            }
        }

        /// <summary>
        /// The null-conditional calls stand in for an explicit check; with no body both are
        /// skipped.
        /// </summary>
        public void ApplyImpulse(Vector3 impulse, Vector3 relativePosition)
        {
            this.Body?.Activate();
            this.Body?.ApplyImpulse(impulse, relativePosition);
        }

        public void ClearForces()
        {
            this.Body?.ClearForces();
        }

        public void UpdateInertiaTensor()
        {
            this.Body?.UpdateInertiaTensor();
        }

        /// <summary>
        /// relativePosition is measured from the center of mass, following Bullet's convention;
        /// with no body the velocity is zero.
        /// </summary>
        public Vector3 GetVelocityInLocalPoint(Vector3 relativePosition)
        {
            if (this.Body != null)
            {
                return this.Body.GetVelocityInLocalPoint(relativePosition);
            }

            return Vector3.Zero;
        }

        /// <summary>
        /// With no body the result is 0, so a caller dividing by it has to check for that first.
        /// </summary>
        public float ComputeImpulseDenominator(Vector3 pos, Vector3 normal)
        {
            if (this.Body != null)
            {
                return this.Body.ComputeImpulseDenominator(pos, normal);
            }

            return 0;
        }

        public float ComputeAngularImpulseDenominator(Vector3 axis)
        {
            if (this.Body != null)
            {
                return this.Body.ComputeAngularImpulseDenominator(axis);
            }

            return 0;
        }

        public void UpdateDeactivation(float step)
        {
            this.Body?.UpdateDeactivation(step);
        }

        /// <summary>
        /// False whenever there is no body, since the &amp;&amp; short-circuits before calling
        /// Bullet.
        /// </summary>
        public bool WantsSleeping()
        {
            return this.Body != null && this.Body.WantsSleeping();
        }

        public Vector3 ComputeGyroscopicImpulseImplicit_World(float step)
        {
            if (this.Body != null)
            {
                return this.Body.ComputeGyroscopicImpulseImplicitWorld(step);
            }

            return Vector3.Zero;
        }

        public Vector3 ComputeGyroscopicImpulseImplicit_Body(float step)
        {
            if (this.Body != null)
            {
                return this.Body.ComputeGyroscopicImpulseImplicitBody(step);
            }

            return Vector3.Zero;
        }

        public Vector3 ComputeGyroscopicForceExplicit(float step)
        {
            if (this.Body != null)
            {
                return this.Body.ComputeGyroscopicForceExplicit(step);
            }

            return Vector3.Zero;
        }

        public void SetDamping(float linearDamping, float angularDamping)
        {
            this.Body?.SetDamping(linearDamping, angularDamping);
        }

        public void SetSleepingThresholds(float linear, float angular)
        {
            this.Body?.SetSleepingThresholds(linear, angular);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Hides the body from Bullet's debug drawing unless every collider has DebugDraw enabled:
        /// a single collider with DebugDraw false sets DisableVisualizeObject, while an empty
        /// collider list leaves the flag cleared and the body visible.
        /// </summary>
        private void RefreshDebugDrawFlag()
        {
            if (this.Body == null)
            {
                return;
            }

            bool debugDrawActive = true;
            foreach (BulletCollider3D collider in this.colliders)
            {
                debugDrawActive &= collider.DebugDraw;
            }

            if (!debugDrawActive)
            {
                this.Body.CollisionFlags |= CollisionFlags.DisableVisualizeObject;
            }
            else
            {
                this.Body.CollisionFlags &= ~CollisionFlags.DisableVisualizeObject;
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Builds the Bullet body from the definition; bodyDef has to be a RigidBodyDef3D, because
        /// the as-cast yields null otherwise and the first field read would throw.
        /// </summary>
        protected override void InstantiateCollisionObject(PhysicBodyDef3D bodyDef)
        {
            RigidBodyDef3D bodyDef3d = bodyDef as RigidBodyDef3D;
            this.mass = bodyDef3d.Mass;
            this.type = bodyDef3d.Type;
            // The motion state starts from the definition's position and orientation with unit
            // scale, plus the definition's center-of-mass offset.
            DefaultMotionState motionState = new DefaultMotionState(Matrix.CreateFromTRS(bodyDef3d.Position, bodyDef3d.Orientation, Vector3.One), bodyDef3d.CenterOfMassOffset);

            // The raw mass goes in here even for kinematic or static types; RefreshMassProps below
            // corrects it, so a kinematic definition with Mass 10 ends up with mass 0 in Bullet.
            RigidBodyConstructionInfo rbInfo = new RigidBodyConstructionInfo(this.mass, motionState, this.collider.InternalShape)
            {
                LinearDamping = bodyDef3d.LinearDamping,
                AngularDamping = bodyDef3d.AngularDamping,
                Friction = bodyDef3d.Friction,
                RollingFriction = bodyDef3d.RollingFriction,
                Restitution = bodyDef3d.Restitution,
                LinearSleepingThreshold = bodyDef3d.LinearSleepingThreshold,
                AngularSleepingThreshold = bodyDef3d.AngularSleepingThreshold,
                AdditionalDamping = bodyDef3d.AdditionalDamping,
                AdditionalDampingFactor = bodyDef3d.AdditionalDampingFactor,
                AdditionalLinearDampingThresholdSqr = bodyDef3d.AdditionalLinearDampingThresholdSqr,
                AdditionalAngularDampingThresholdSqr = bodyDef3d.AdditionalAngularDampingThresholdSqr,
                AdditionalAngularDampingFactor = bodyDef3d.AdditionalAngularDampingFactor
            };
            // UserObject points back at this wrapper so code that receives the Bullet object can
            // reach the engine body.
            this.Body = new RigidBody(rbInfo)
            {
                UserObject = this
            };
            this.physicBody = this.Body;

            this.RefreshMassProps();

            // These property setters skip their work while Body is null, so they only take effect
            // because they run after the body has been created.
            this.LinearVelocity = bodyDef3d.LinearVelocity;
            this.AngularVelocity = bodyDef3d.AngularVelocity;

            this.AngularFactor = bodyDef3d.AngularFactor;
            this.LinearFactor = bodyDef3d.LinearFactor;

            this.CcdMotionThreshold = bodyDef3d.CcdMotionThreshold;
            this.CcdSweptSphereRadius = bodyDef3d.CcdSweptSphereRadius;

            // Gravity is only written when the definition asks to override it; otherwise the body
            // keeps the gravity Bullet gives it.
            if (bodyDef3d.OverrideGravity)
            {
                this.Body.Gravity = bodyDef3d.Gravity;
            }
        }

        protected override void BaseAddToWorld()
        {
            // Registers the body with its collision categories and mask bits for Bullet's
            // collision filtering; nothing happens when there is no simulation or world.
            this.Simulation3D?.World?.AddRigidBody(this.Body, (int)this.collisionCategories, (int)this.maskBits);
        }

        protected override void BaseRemoveFromWorld()
        {
            this.Simulation3D?.World?.RemoveRigidBody(this.Body);
        }

        /// <summary>
        /// Dynamic bodies get their stored mass and every other type gets 0, which Bullet treats as
        /// an infinite mass that forces cannot move. Inertia is computed from the current collision
        /// shape for that mass, and the world inertia tensor is then updated so rotation uses the
        /// new values straight away.
        /// </summary>
        private void RefreshMassProps()
        {
            if (this.Body != null)
            {
                float realMass = this.type == RigidBodyType3D.RigidBodyDynamic ?
                                                this.mass : 0f;
                Vector3 inertia = this.Body.CollisionShape.CalculateLocalInertia(realMass);
                this.Body.SetMassProps(realMass, inertia);
                this.Body.UpdateInertiaTensor();
            }
        }

        #endregion
    }
}
