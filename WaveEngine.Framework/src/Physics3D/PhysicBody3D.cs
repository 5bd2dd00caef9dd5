using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;
using WaveEngine.Framework.Graphics;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Base of the 3D physic body components: the body of the 3D simulation that moves the
    /// entity, the collision events of the body, and its contact queries. The colliders of the
    /// entity and of its children add their shapes to the body.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public abstract class PhysicBody3D : Behavior, IDisposable
    {
        /// <summary>
        /// The transform of the entity.
        /// </summary>
        [RequiredComponent]
        public Transform3D Transform3D;

        /// <summary>
        /// Initializes a new instance of the <see cref="PhysicBody3D"/> class.
        /// </summary>
        protected PhysicBody3D()
            : base("PhysicBody3D" + instances++, FamilyType.PhysicsBehavior)
        {
        }

        /// <summary>
        /// Occurs when the body begins to touch another body.
        /// </summary>
        public event EventHandler<CollisionInfo3D> BeginCollision;

        /// <summary>
        /// Occurs on each step while the body touches another body.
        /// </summary>
        public event EventHandler<CollisionInfo3D> UpdateCollision;

        /// <summary>
        /// Occurs when the body stops touching another body.
        /// </summary>
        public event EventHandler<CollisionInfo3D> EndCollision;

        /// <summary>
        /// Gets the body of the simulation, or null while it is not created.
        /// </summary>
        public abstract IPhysicBody3D InternalBody { get; }

        /// <summary>
        /// Gets a value indicating whether the simulation must find the collisions of the body
        /// on each step: only while someone listens to its collision events.
        /// </summary>
        public bool ProcessCollision
        {
            get
            {
                return this.BeginCollision != null || this.UpdateCollision != null || this.EndCollision != null;
            }
        }

        /// <summary>
        /// The instance count.
        /// </summary>
        private static int instances;

        /// <summary>
        /// Checks whether a point is inside the shapes of the body.
        /// </summary>
        /// <param name="position">The point, in world space.</param>
        /// <returns>True if the point is inside.</returns>
        public bool PointTest(Vector3 position)
        {
            if (this.InternalBody == null || this.Owner == null)
            {
                return false;
            }

            return this.Owner.Scene.PhysicsManager.Simulation3D.PointTest(this.InternalBody, position);
        }

        /// <summary>
        /// Finds the bodies that touch this body now, and adds one collision for each of them.
        /// </summary>
        /// <param name="collisions">The list that receives the collisions.</param>
        public void ContactTest(IList<CollisionInfo3D> collisions)
        {
            if (this.InternalBody == null || this.Owner == null)
            {
                return;
            }

            var store = new CollisionInfoStore3D(this);
            this.Owner.Scene.PhysicsManager.Simulation3D.ContactTest(this.InternalBody, store);
            foreach (CollisionInfo3D collision in store.Collisions)
            {
                collisions.Add(collision);
            }
        }

        /// <summary>
        /// Finds whether another body touches this body now.
        /// </summary>
        /// <param name="other">The other body.</param>
        /// <returns>The collision, or null if the bodies do not touch.</returns>
        public CollisionInfo3D ContactPairTest(PhysicBody3D other)
        {
            if (this.InternalBody == null || other == null || other.InternalBody == null || this.Owner == null)
            {
                return null;
            }

            var store = new SimpleCollisionInfoStore3D();
            this.Owner.Scene.PhysicsManager.Simulation3D.ContactPairTest(this.InternalBody, other.InternalBody, store);
            return store.CollisionInfo;
        }

        /// <summary>
        /// Removes the body from the simulation.
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Raises <see cref="BeginCollision"/>.
        /// </summary>
        /// <param name="collision">The collision.</param>
        internal void FireBeginCollision(CollisionInfo3D collision)
        {
            this.BeginCollision?.Invoke(this, collision);
        }

        /// <summary>
        /// Raises <see cref="UpdateCollision"/>.
        /// </summary>
        /// <param name="collision">The collision.</param>
        internal void FireUpdateCollision(CollisionInfo3D collision)
        {
            this.UpdateCollision?.Invoke(this, collision);
        }

        /// <summary>
        /// Raises <see cref="EndCollision"/>.
        /// </summary>
        /// <param name="collision">The collision.</param>
        internal void FireEndCollision(CollisionInfo3D collision)
        {
            this.EndCollision?.Invoke(this, collision);
        }
    }

    /// <summary>
    /// A 3D physic body component of a given kind of simulation body, built from its body
    /// definition. Values set before the body exists are kept in the definition.
    /// </summary>
    /// <typeparam name="T">The kind of simulation body.</typeparam>
    /// <typeparam name="K">The body definition.</typeparam>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public abstract class PhysicBody3D<T, K> : PhysicBody3D
        where T : class, IPhysicBody3D
        where K : PhysicBodyDef3D<T>, new()
    {
        /// <summary>
        /// The body of the simulation.
        /// </summary>
        protected T physicBody;

        /// <summary>
        /// The body definition.
        /// </summary>
        protected K bodyDefinition;

        /// <summary>
        /// Gets the body of the simulation, or null while it is not created.
        /// </summary>
        public override IPhysicBody3D InternalBody
        {
            get { return this.physicBody; }
        }

        /// <summary>
        /// Removes the body from the simulation.
        /// </summary>
        public override void Dispose()
        {
            this.RemovePhysicBody();
        }

        /// <summary>
        /// Sets the default values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.Family = FamilyType.PhysicsBehavior;
            this.bodyDefinition = new K();
        }

        /// <summary>
        /// Listens to the transform, so moving the entity moves the body.
        /// </summary>
        protected internal override void ResolveDependencies()
        {
            base.ResolveDependencies();

            this.Transform3D.TransformChanged -= this.OnTransformChanged;
            this.Transform3D.TransformChanged += this.OnTransformChanged;
        }

        /// <summary>
        /// Removes the body before the dependencies are cleared.
        /// </summary>
        protected internal override void DeleteDependencies()
        {
            this.RemovePhysicBody();

            base.DeleteDependencies();
        }

        /// <summary>
        /// Removes the body when the component is removed.
        /// </summary>
        protected override void Removed()
        {
            base.Removed();
            this.RemovePhysicBody();
        }

        /// <summary>
        /// Creates the body in the simulation of the scene, at the place of the entity.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // UserData leads from the simulation body back to this component; the store gives
            // the contacts of each step to this component's collision events.
            this.bodyDefinition.Position = this.Transform3D.Position;
            this.bodyDefinition.Orientation = this.Transform3D.Orientation;
            this.bodyDefinition.UserData = this;
            this.bodyDefinition.CollisionStore = new CollisionInfoStore3D(this);

            if (this.Owner != null)
            {
                var simulation = this.Owner.Scene.PhysicsManager.Simulation3D;
                this.physicBody = simulation.CreatePhysicBody<T, K>(this.bodyDefinition);
                simulation.AddPhysicBody(this.physicBody);
                this.OnTransformChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The body moves the entity once the simulation runs, so there is nothing to do here.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        protected override void Update(TimeSpan gameTime)
        {
        }

        /// <summary>
        /// Moves the body to the place of the entity.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        protected void OnTransformChanged(object sender, EventArgs e)
        {
            if (this.physicBody != null)
            {
                this.physicBody.SetTransform(this.Transform3D.Position, this.Transform3D.Orientation, this.Transform3D.Scale);
            }
        }

        /// <summary>
        /// Stops listening to the transform and removes the body from the simulation.
        /// </summary>
        private void RemovePhysicBody()
        {
            if (this.Transform3D != null)
            {
                this.Transform3D.TransformChanged -= this.OnTransformChanged;
            }

            if (this.physicBody != null)
            {
                if (this.Owner != null && this.Owner.Scene != null)
                {
                    this.Owner.Scene.PhysicsManager.Simulation3D.RemovePhysicBody(this.physicBody);
                }

                this.physicBody = null;
            }
        }
    }
}
