/*
 * Wraps a native Box2D contact, given as a raw pointer, behind the engine's collision-info
 * interface. Friction, restitution, enabled state and tangent speed forward to the native contact,
 * and tangent speed is converted with the simulation's WorldScale. Each collider is resolved from
 * the integer id in its fixture's user data through the simulation's UserDataStore and cached
 * against that id. Points and Normal read a shared world manifold that is recomputed from the
 * contact on every access.
 */
using System;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Box2D
{
    internal class Box2DContact : ICollisionInfo2D
    {
        internal global::Box2D.b2Contact B2Contact;

        private Box2DSimulation simulation;

        /// <summary>
        /// Ids of the colliders currently cached in colliderA and colliderB; they start at -1.
        /// </summary>
        private int idColliderA;
        private int idColliderB;

        private ICollider2D colliderA;
        private ICollider2D colliderB;

        private Vector2[] contactPoints;

        /// <summary>
        /// Created once on first use and then refilled in place on every read of WorldManifold.
        /// </summary>
        private global::Box2D.b2WorldManifold worldManifold;

        /// <inheritdoc/>
        public bool IsEnabled
        {
            get => this.B2Contact.IsEnabled();
            set => this.B2Contact.SetEnabled(value);
        }

        /// <inheritdoc/>
        public bool IsTouching => this.B2Contact.IsTouching();

        /// <inheritdoc/>
        public float Friction
        {
            get => this.B2Contact.GetFriction();
            set => this.B2Contact.SetFriction(value);
        }

        /// <inheritdoc/>
        public float Restitution
        {
            get => this.B2Contact.GetRestitution();
            set => this.B2Contact.SetRestitution(value);
        }

        /// <inheritdoc/>
        public float TangentSpeed
        {
            get => Box2DConverters.ToWave(this.B2Contact.GetTangentSpeed(), this.simulation.WorldScale);
            set => this.B2Contact.SetTangentSpeed(Box2DConverters.ToBox2D(value, this.simulation.WorldScale));
        }

        /// <inheritdoc/>
        public ICollider2D ColliderA
        {
            get
            {
                // The id is read from the fixture on each access, so the cached collider is
                // replaced when this contact's fixture carries a different id.
                int colliderId = this.B2Contact.GetFixtureA().GetUserData().ToInt32();
                // The null check forces the first lookup even if the fixture id happens to equal
                // the initial -1.
                if (this.colliderA == null || colliderId != this.idColliderA)
                {
                    this.idColliderA = colliderId;
                    this.colliderA = this.simulation.UserDataStore.GetUserData<ICollider2D>(colliderId);
                }

                return this.colliderA;
            }
        }

        /// <inheritdoc/>
        public ICollider2D ColliderB
        {
            get
            {
                int colliderId = this.B2Contact.GetFixtureB().GetUserData().ToInt32();
                if (this.colliderB == null || colliderId != this.idColliderB)
                {
                    this.idColliderB = colliderId;
                    this.colliderB = this.simulation.UserDataStore.GetUserData<ICollider2D>(colliderId);
                }

                return this.colliderB;
            }
        }

        /// <summary>
        /// Null when the collider is not a Box2DFixture; the contact listener checks for that
        /// before notifying.
        /// </summary>
        internal Box2DFixture FixtureA => this.ColliderA as Box2DFixture;

        internal Box2DFixture FixtureB => this.ColliderB as Box2DFixture;

        /// <inheritdoc/>
        public Vector2[] Points
        {
            get
            {
                // Only the first pointCount entries of the manifold are valid. With pointCount 1,
                // a one-element array is built and only points[0] is converted.
                int pointsCount = this.B2Contact.GetManifold().pointCount;
                // A new array is made on every read, so a caller may keep the result, but each
                // access allocates.
                this.contactPoints = new Vector2[pointsCount];

                global::Box2D.b2Vec2[] points = this.WorldManifold.points;
                for (int i = 0; i < pointsCount; i++)
                {
                    this.contactPoints[i] = Box2DConverters.ToWave(points[i], this.simulation.WorldScale);
                }

                return this.contactPoints;
            }
        }

        /// <inheritdoc/>
        public Vector2 Normal => Box2DConverters.ToWave(this.WorldManifold.normal);

        private global::Box2D.b2WorldManifold WorldManifold
        {
            get
            {
                if (this.worldManifold == null)
                {
                    this.worldManifold = new global::Box2D.b2WorldManifold();
                }

                // Refilled on every access so the points and normal reflect the contact's current
                // state rather than the moment of first use.
                this.B2Contact.GetWorldManifold(this.worldManifold);
                return this.worldManifold;
            }
        }

        public Box2DContact(IntPtr ptr, Box2DSimulation simulation)
        {
            // The wrapper is built over the given pointer; the false argument is passed through to
            // the native wrapper constructor.
            this.B2Contact = new global::Box2D.b2Contact(ptr, false);
            this.simulation = simulation;

            this.idColliderA = this.idColliderB = -1;
        }

        /// <inheritdoc/>
        public void FlagForFiltering()
        {
        }

        /// <inheritdoc/>
        public void ResetFriction()
        {
            this.B2Contact.ResetFriction();
        }

        /// <inheritdoc/>
        public void ResetRestitution()
        {
            this.B2Contact.ResetRestitution();
        }
    }
}
