// Stand-in for the BulletSharp binding's collision objects that WaveEngine.Bullet uses
// (CollisionObject, BroadphaseProxy, PairCachingGhostObject, RigidBody, RigidBodyConstructionInfo,
// MotionState, DefaultMotionState). Objects keep and return what is set on them; a rigid body's
// forces, impulses and velocities follow the plain rigid-body equations, and the world moves it.
using System;
using System.Runtime.InteropServices;
using WaveEngine.Common.Math;

namespace BulletSharp
{
    /// <summary>
    /// Collision filter of an object in the world.
    /// </summary>
    public class BroadphaseProxy
    {
        public int CollisionFilterGroup { get; set; }

        public int CollisionFilterMask { get; set; }
    }

    /// <summary>
    /// An object the world can collide: a shape at a transform.
    /// </summary>
    public class CollisionObject : IDisposable
    {
        // Activation values besides ActiveTag.
        internal const ActivationState IslandSleeping = (ActivationState)2;
        internal const ActivationState DisableDeactivation = (ActivationState)4;
        internal const ActivationState DisableSimulation = (ActivationState)5;

        private GCHandle handle;
        private Matrix worldTransform = BM.Identity();

        public CollisionObject()
        {
            this.handle = GCHandle.Alloc(this, GCHandleType.Weak);
            this.BroadphaseHandle = new BroadphaseProxy { CollisionFilterGroup = 1, CollisionFilterMask = -1 };
            this.InterpolationWorldTransform = this.worldTransform;
        }

        ~CollisionObject()
        {
            this.Dispose();
        }

        /// <summary>
        /// Gets the pointer-sized id the world's native-style result records carry.
        /// </summary>
        internal IntPtr Handle => GCHandle.ToIntPtr(this.handle);

        public CollisionShape CollisionShape { get; set; }

        public object UserObject { get; set; }

        public virtual Matrix WorldTransform
        {
            get => this.worldTransform;
            set => this.worldTransform = value;
        }

        public CollisionFlags CollisionFlags { get; set; }

        public ActivationState ActivationState { get; set; } = ActivationState.ActiveTag;

        public float Friction { get; set; } = 0.5f;

        public float Restitution { get; set; }

        public float RollingFriction { get; set; }

        public float SpinningFriction { get; set; }

        public Vector3 AnisotropicFriction { get; set; } = BM.One;

        public float CcdMotionThreshold { get; set; }

        public float CcdSweptSphereRadius { get; set; }

        public int CompanionId { get; set; } = -1;

        public int IslandTag { get; set; } = -1;

        /// <summary>
        /// Gets the contact damping; the stand-in keeps the engine's default.
        /// </summary>
        public float ContactDamping { get; } = 0.1f;

        /// <summary>
        /// Gets the contact stiffness; the stand-in keeps the engine's default.
        /// </summary>
        public float ContactStiffness { get; } = 1e18f;

        public float ContactProcessingThreshold { get; set; } = 1e18f;

        public float DeactivationTime { get; set; }

        public float HitFraction { get; set; } = 1;

        public Vector3 InterpolationAngularVelocity { get; set; }

        public Vector3 InterpolationLinearVelocity { get; set; }

        public Matrix InterpolationWorldTransform { get; set; }

        public bool HasContactResponse => (this.CollisionFlags & CollisionFlags.NoContactResponse) == 0;

        /// <summary>
        /// Gets whether the object is awake: neither asleep nor taken out of the simulation.
        /// </summary>
        public bool IsActive => this.ActivationState != IslandSleeping && this.ActivationState != DisableSimulation;

        public BroadphaseProxy BroadphaseHandle { get; }

        /// <summary>
        /// Gets the object a result record's id stands for.
        /// </summary>
        public static CollisionObject GetManaged(IntPtr obj)
        {
            return obj == IntPtr.Zero ? null : GCHandle.FromIntPtr(obj).Target as CollisionObject;
        }

        public void GetWorldTransform(out Matrix transform)
        {
            transform = this.WorldTransform;
        }

        /// <summary>
        /// Wakes the object.
        /// </summary>
        public void Activate()
        {
            if (this.ActivationState != DisableDeactivation && this.ActivationState != DisableSimulation)
            {
                this.ActivationState = ActivationState.ActiveTag;
                this.DeactivationTime = 0;
            }
        }

        public void Dispose()
        {
            if (this.handle.IsAllocated)
            {
                this.handle.Free();
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// World bounds of the object's shape.
        /// </summary>
        internal void GetAabb(out Vector3 min, out Vector3 max)
        {
            if (this.CollisionShape == null)
            {
                min = max = BM.GetTranslation(this.WorldTransform);
                return;
            }

            this.CollisionShape.GetAabb(this.WorldTransform, out min, out max);
        }
    }

    /// <summary>
    /// A ghost object. It keeps no pair list: contact queries find what it overlaps when asked.
    /// </summary>
    public class PairCachingGhostObject : CollisionObject
    {
    }

    /// <summary>
    /// Where a rigid body starts.
    /// </summary>
    public abstract class MotionState
    {
        internal abstract Matrix StartTransform { get; }
    }

    /// <summary>
    /// A motion state of a graphics transform whose center of mass sits at an offset.
    /// </summary>
    public class DefaultMotionState : MotionState
    {
        private readonly Matrix graphicsWorldTransform;
        private readonly Matrix centerOfMassOffset;

        public DefaultMotionState(Matrix startTrans, Matrix centerOfMassOffset)
        {
            this.graphicsWorldTransform = startTrans;
            this.centerOfMassOffset = centerOfMassOffset;
        }

        /// <summary>
        /// The center of mass transform: the inverse offset, then the graphics transform.
        /// </summary>
        internal override Matrix StartTransform => BM.Mul(BM.Invert(this.centerOfMassOffset), this.graphicsWorldTransform);
    }

    /// <summary>
    /// Values a rigid body is created from.
    /// </summary>
    public class RigidBodyConstructionInfo
    {
        public RigidBodyConstructionInfo(float mass, MotionState motionState, CollisionShape collisionShape)
        {
            this.Mass = mass;
            this.MotionState = motionState;
            this.CollisionShape = collisionShape;
        }

        internal float Mass { get; }

        internal MotionState MotionState { get; }

        internal CollisionShape CollisionShape { get; }

        public float LinearDamping { get; set; }

        public float AngularDamping { get; set; }

        public float Friction { get; set; } = 0.5f;

        public float RollingFriction { get; set; }

        public float Restitution { get; set; }

        public float LinearSleepingThreshold { get; set; } = 0.8f;

        public float AngularSleepingThreshold { get; set; } = 1.0f;

        public bool AdditionalDamping { get; set; }

        public float AdditionalDampingFactor { get; set; } = 0.005f;

        public float AdditionalLinearDampingThresholdSqr { get; set; } = 0.01f;

        public float AdditionalAngularDampingThresholdSqr { get; set; } = 0.01f;

        public float AdditionalAngularDampingFactor { get; set; } = 0.01f;
    }

    /// <summary>
    /// A rigid body. Its world transform is that of its center of mass.
    /// </summary>
    public class RigidBody : CollisionObject
    {
        /// <summary>
        /// Seconds a body must stay slow before it wants to sleep.
        /// </summary>
        private const float DeactivationDelay = 2.0f;

        private float inverseMass;
        private Vector3 gravity;
        private bool gravitySet;
        private bool additionalDamping;
        private float additionalDampingFactor;
        private float additionalLinearDampingThresholdSqr;
        private float additionalAngularDampingThresholdSqr;
        private float additionalAngularDampingFactor;
        private Matrix3 invInertiaWorld = new Matrix3();

        public RigidBody(RigidBodyConstructionInfo constructionInfo)
        {
            this.CollisionShape = constructionInfo.CollisionShape;
            this.WorldTransform = constructionInfo.MotionState != null ? constructionInfo.MotionState.StartTransform : BM.Identity();
            this.InterpolationWorldTransform = this.WorldTransform;
            this.Friction = constructionInfo.Friction;
            this.RollingFriction = constructionInfo.RollingFriction;
            this.Restitution = constructionInfo.Restitution;
            this.SetDamping(constructionInfo.LinearDamping, constructionInfo.AngularDamping);
            this.SetSleepingThresholds(constructionInfo.LinearSleepingThreshold, constructionInfo.AngularSleepingThreshold);
            this.additionalDamping = constructionInfo.AdditionalDamping;
            this.additionalDampingFactor = constructionInfo.AdditionalDampingFactor;
            this.additionalLinearDampingThresholdSqr = constructionInfo.AdditionalLinearDampingThresholdSqr;
            this.additionalAngularDampingThresholdSqr = constructionInfo.AdditionalAngularDampingThresholdSqr;
            this.additionalAngularDampingFactor = constructionInfo.AdditionalAngularDampingFactor;
            this.LinearFactor = BM.One;
            this.AngularFactor = BM.One;
            this.SetMassProps(constructionInfo.Mass, BM.Zero);
            this.UpdateInertiaTensor();
        }

        public RigidBodyFlags Flags { get; set; }

        /// <summary>
        /// Gets or sets the gravity acceleration. Until it is set, the body takes the world's.
        /// </summary>
        public Vector3 Gravity
        {
            get => this.gravity;
            set
            {
                this.gravity = value;
                this.gravitySet = true;
            }
        }

        public float LinearDamping { get; private set; }

        public float AngularDamping { get; private set; }

        public float LinearSleepingThreshold { get; private set; }

        public float AngularSleepingThreshold { get; private set; }

        public Vector3 LinearFactor { get; set; }

        public Vector3 AngularFactor { get; set; }

        public Vector3 LinearVelocity { get; set; }

        public Vector3 AngularVelocity { get; set; }

        public float InvMass => this.inverseMass;

        public Vector3 LocalInertia { get; private set; }

        public Vector3 InvInertiaDiagLocal { get; set; }

        public Matrix InvInertiaTensorWorld => this.invInertiaWorld.ToMatrix();

        public Matrix CenterOfMassTransform
        {
            get => this.WorldTransform;
            set
            {
                this.WorldTransform = value;
                this.InterpolationWorldTransform = value;
                this.UpdateInertiaTensor();
            }
        }

        public Vector3 CenterOfMassPosition => BM.GetTranslation(this.WorldTransform);

        public Quaternion Orientation => BM.ToQuaternion(this.WorldTransform);

        public Vector3 TotalForce { get; private set; }

        public Vector3 TotalTorque { get; private set; }

        public BoundingBox Aabb
        {
            get
            {
                Vector3 min;
                Vector3 max;
                this.GetAabb(out min, out max);
                return new BoundingBox(min, max);
            }
        }

        public bool IsInWorld { get; internal set; }

        /// <summary>
        /// Gets whether the world moves this body: it has mass and is not kinematic.
        /// </summary>
        internal bool IsDynamic => this.inverseMass != 0 && (this.CollisionFlags & CollisionFlags.KinematicObject) == 0;

        internal Matrix3 InvInertiaWorld => this.invInertiaWorld;

        /// <summary>
        /// Takes the world's gravity, unless the body's own was set or world gravity is disabled
        /// for it.
        /// </summary>
        internal void TakeWorldGravity(Vector3 worldGravity)
        {
            if (!this.gravitySet && (this.Flags & RigidBodyFlags.DisableWorldGravity) == 0)
            {
                this.gravity = worldGravity;
            }
        }

        /// <summary>
        /// Sets the mass and the diagonal inertia; a zero mass makes the body immovable.
        /// </summary>
        public void SetMassProps(float mass, Vector3 inertia)
        {
            this.inverseMass = mass != 0 ? 1f / mass : 0;
            this.LocalInertia = inertia;
            this.InvInertiaDiagLocal = new Vector3(
                inertia.X != 0 ? 1f / inertia.X : 0,
                inertia.Y != 0 ? 1f / inertia.Y : 0,
                inertia.Z != 0 ? 1f / inertia.Z : 0);
        }

        public void UpdateInertiaTensor()
        {
            this.invInertiaWorld = BM.InertiaWorld(this.WorldTransform, this.InvInertiaDiagLocal);
        }

        public void SetDamping(float linearDamping, float angularDamping)
        {
            this.LinearDamping = Math.Max(0, Math.Min(1, linearDamping));
            this.AngularDamping = Math.Max(0, Math.Min(1, angularDamping));
        }

        public void SetSleepingThresholds(float linear, float angular)
        {
            this.LinearSleepingThreshold = linear;
            this.AngularSleepingThreshold = angular;
        }

        public void ApplyCentralForce(Vector3 force)
        {
            this.TotalForce = BM.Add(this.TotalForce, BM.Mul(force, this.LinearFactor));
        }

        public void ApplyTorque(Vector3 torque)
        {
            this.TotalTorque = BM.Add(this.TotalTorque, BM.Mul(torque, this.AngularFactor));
        }

        public void ApplyForce(Vector3 force, Vector3 relPos)
        {
            this.ApplyCentralForce(force);
            this.ApplyTorque(BM.Cross(relPos, BM.Mul(force, this.LinearFactor)));
        }

        public void ApplyCentralImpulse(Vector3 impulse)
        {
            this.LinearVelocity = BM.Add(this.LinearVelocity, BM.Mul(BM.Mul(impulse, this.LinearFactor), this.inverseMass));
        }

        public void ApplyTorqueImpulse(Vector3 torque)
        {
            this.AngularVelocity = BM.Add(this.AngularVelocity, this.invInertiaWorld * BM.Mul(torque, this.AngularFactor));
        }

        public void ApplyImpulse(Vector3 impulse, Vector3 relPos)
        {
            if (this.inverseMass != 0)
            {
                this.ApplyCentralImpulse(impulse);
                this.ApplyTorqueImpulse(BM.Cross(relPos, BM.Mul(impulse, this.LinearFactor)));
            }
        }

        /// <summary>
        /// Adds the weight (gravity times mass) to the total force.
        /// </summary>
        public void ApplyGravity()
        {
            if (this.IsDynamic)
            {
                this.ApplyCentralForce(BM.Mul(this.gravity, 1f / this.inverseMass));
            }
        }

        /// <summary>
        /// Damps the velocities by (1 - damping) per second; with additional damping, slow bodies
        /// are damped further.
        /// </summary>
        public void ApplyDamping(float timeStep)
        {
            this.LinearVelocity = BM.Mul(this.LinearVelocity, (float)Math.Pow(1 - this.LinearDamping, timeStep));
            this.AngularVelocity = BM.Mul(this.AngularVelocity, (float)Math.Pow(1 - this.AngularDamping, timeStep));
            if (this.additionalDamping
                && BM.LengthSquared(this.AngularVelocity) < this.additionalAngularDampingThresholdSqr
                && BM.LengthSquared(this.LinearVelocity) < this.additionalLinearDampingThresholdSqr)
            {
                this.LinearVelocity = BM.Mul(this.LinearVelocity, 1 - this.additionalDampingFactor);
                this.AngularVelocity = BM.Mul(this.AngularVelocity, 1 - this.additionalAngularDampingFactor);
            }
        }

        /// <summary>
        /// Changes the velocities by the total force and torque over the step.
        /// </summary>
        public void IntegrateVelocities(float step)
        {
            if (!this.IsDynamic)
            {
                return;
            }

            this.LinearVelocity = BM.Add(this.LinearVelocity, BM.Mul(this.TotalForce, this.inverseMass * step));
            this.AngularVelocity = BM.Add(this.AngularVelocity, BM.Mul(this.invInertiaWorld * this.TotalTorque, step));
        }

        public void ClearForces()
        {
            this.TotalForce = BM.Zero;
            this.TotalTorque = BM.Zero;
        }

        public Vector3 GetVelocityInLocalPoint(Vector3 relPos)
        {
            return BM.Add(this.LinearVelocity, BM.Cross(this.AngularVelocity, relPos));
        }

        /// <summary>
        /// Inverse of the effective mass along normal at the world position pos.
        /// </summary>
        public float ComputeImpulseDenominator(Vector3 pos, Vector3 normal)
        {
            Vector3 r0 = BM.Sub(pos, this.CenterOfMassPosition);
            Vector3 c0 = BM.Cross(r0, normal);
            Vector3 vec = BM.Cross(this.invInertiaWorld * c0, r0);
            return this.inverseMass + BM.Dot(normal, vec);
        }

        public float ComputeAngularImpulseDenominator(Vector3 axis)
        {
            return BM.Dot(axis, this.invInertiaWorld * axis);
        }

        /// <summary>
        /// Counts the time the body stays under both sleeping thresholds.
        /// </summary>
        public void UpdateDeactivation(float timeStep)
        {
            if (this.ActivationState == IslandSleeping || this.ActivationState == DisableDeactivation)
            {
                return;
            }

            if (BM.LengthSquared(this.LinearVelocity) < this.LinearSleepingThreshold * this.LinearSleepingThreshold
                && BM.LengthSquared(this.AngularVelocity) < this.AngularSleepingThreshold * this.AngularSleepingThreshold)
            {
                this.DeactivationTime += timeStep;
            }
            else
            {
                this.DeactivationTime = 0;
                this.ActivationState = ActivationState.ActiveTag;
            }
        }

        public bool WantsSleeping()
        {
            if (this.ActivationState == DisableDeactivation)
            {
                return false;
            }

            return this.ActivationState == IslandSleeping || this.DeactivationTime > DeactivationDelay;
        }

        /// <summary>
        /// Gyroscopic torque w x (I w) in world space, its length limited to maxGyroscopicForce.
        /// </summary>
        public Vector3 ComputeGyroscopicForceExplicit(float maxGyroscopicForce)
        {
            Vector3 w = this.AngularVelocity;
            Vector3 force = BM.Cross(w, this.InertiaWorld() * w);
            float length = BM.Length(force);
            return length > maxGyroscopicForce && length > 0 ? BM.Mul(force, maxGyroscopicForce / length) : force;
        }

        /// <summary>
        /// Change of angular velocity from the gyroscopic term over one step, by one Newton step of
        /// implicit Euler in world space.
        /// </summary>
        public Vector3 ComputeGyroscopicImpulseImplicitWorld(float step)
        {
            return ImplicitGyroscopicStep(this.InertiaWorld(), this.AngularVelocity, step);
        }

        /// <summary>
        /// As ComputeGyroscopicImpulseImplicitWorld, worked out in the body's frame (where the
        /// inertia is diagonal) and returned in world space.
        /// </summary>
        public Vector3 ComputeGyroscopicImpulseImplicitBody(float step)
        {
            Matrix rotation = BM.Rotation(this.WorldTransform);
            Matrix toBody = BM.Invert(rotation);
            Vector3 wBody = BM.TransformNormal(this.AngularVelocity, toBody);
            Vector3 delta = ImplicitGyroscopicStep(Matrix3.Diagonal(this.LocalInertia), wBody, step);
            return BM.TransformNormal(delta, rotation);
        }

        private static Vector3 ImplicitGyroscopicStep(Matrix3 inertia, Vector3 w, float step)
        {
            Vector3 iw = inertia * w;
            Vector3 residual = BM.Mul(BM.Cross(w, iw), step);
            Matrix3 jacobian = inertia + (((Matrix3.Skew(w) * inertia) - Matrix3.Skew(iw)) * step);
            return BM.Mul(jacobian.Solve(residual), -1);
        }

        private Matrix3 InertiaWorld()
        {
            return BM.InertiaWorld(this.WorldTransform, this.LocalInertia);
        }
    }
}
