/*
 * Binds one collider on a rigid body to an array of native Box2D fixtures, one per native shape of
 * its collider shape. Density, friction, restitution, the sensor flag and the collision filter are
 * cached in fields and pushed to every live fixture on each set. Because the cached values are
 * kept, they carry over when the fixture list is rebuilt after the shape raises its change event.
 * User data is registered in the simulation's store, and the resulting integer key is passed to
 * native fixtures as a pointer. DestroyCollider unsubscribes from the shape, destroys the fixtures
 * and releases the store entry.
 */
using System;
using Box2D;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Box2D
{
    public class Box2DFixture : ICollider2D
    {
        Box2DRigidBody body;
        /// <summary>
        /// Null before creation, after ClearFixtureList, or when the shape produced no native
        /// shapes; a slot stays null where the shape array held null.
        /// </summary>
        internal b2Fixture[] Fixtures;
        object userData;
        /// <summary>
        /// Zero means no store entry; otherwise the key handed to native fixtures as their user
        /// data pointer.
        /// </summary>
        int userDataKey;
        internal Box2DColliderShape ColliderShape;
        bool isSensor;
        /// <summary>
        /// Placeholder defaults; the constructor overwrites them from the collider definition.
        /// </summary>
        float density = 1.0f;
        float friction = 0.2f;
        float restitution;
        /// <summary>
        /// One filter shared by all fixtures: each filter setter changes a single field and
        /// re-sends the whole struct to every fixture.
        /// </summary>
        b2Filter filterData;

        public event ContactDelegate BeginCollision;
        public event ContactDelegate EndCollision;

        public float Density
        {
            get
            {
                return density;
            }

            set
            {
                // The cached value is also used when CreateFixtureList rebuilds the fixtures, so
                // it persists across shape changes.
                density = value;
                if (Fixtures != null)
                {
                    for (int i = 0; i < Fixtures.Length; i++)
                    {
                        Fixtures[i].SetDensity(value);
                    }
                }
            }
        }

        public float Friction
        {
            get
            {
                return friction;
            }

            set
            {
                friction = value;
                if (Fixtures != null)
                {
                    for (int i = 0; i < Fixtures.Length; i++)
                    {
                        Fixtures[i].SetFriction(value);
                    }
                }
            }
        }

        public bool IsSensor
        {
            get
            {
                return isSensor;
            }

            set
            {
                isSensor = value;
                if (Fixtures != null)
                {
                    for (int i = 0; i < Fixtures.Length; i++)
                    {
                        Fixtures[i].SetSensor(value);
                    }
                }
            }
        }

        public float Restitution
        {
            get
            {
                return restitution;
            }

            set
            {
                restitution = value;
                if (Fixtures != null)
                {
                    for (int i = 0; i < Fixtures.Length; i++)
                    {
                        Fixtures[i].SetRestitution(value);
                    }
                }
            }
        }

        public IColliderShape2D Shape
        {
            get { return ColliderShape; }
        }

        public IRigidBody2D RigidBody
        {
            get { return body; }
        }

        public short GroupIndex
        {
            get
            {
                return filterData.groupIndex;
            }

            set
            {
                filterData.groupIndex = value;
                if (Fixtures != null)
                {
                    for (int i = 0; i < Fixtures.Length; i++)
                    {
                        Fixtures[i].SetFilterData(filterData);
                    }
                }
            }
        }

        public ColliderCategory2D CollisionCategories
        {
            get
            {
                // Category and mask bits are 16-bit natively; when set, any enum bits above the
                // low 16 are dropped by the cast.
                return (ColliderCategory2D)filterData.categoryBits;
            }

            set
            {
                filterData.categoryBits = (ushort)value;
                if (Fixtures != null)
                {
                    for (int i = 0; i < Fixtures.Length; i++)
                    {
                        Fixtures[i].SetFilterData(filterData);
                    }
                }
            }
        }

        public ColliderCategory2D MaskBits
        {
            get
            {
                return (ColliderCategory2D)filterData.maskBits;
            }

            set
            {
                filterData.maskBits = (ushort)value;
                if (Fixtures != null)
                {
                    for (int i = 0; i < Fixtures.Length; i++)
                    {
                        Fixtures[i].SetFilterData(filterData);
                    }
                }
            }
        }

        public object UserData
        {
            get
            {
                return this.userData;
            }

            set
            {
                // Releases the previous value first: it removes its store entry and sets every
                // fixture's user data to zero before the new value is stored.
                if (this.userData != null)
                {
                    this.userData = null;
                    if (this.userDataKey > 0)
                    {
                        this.body.Simulation2D.UserDataStore.RemoveUserData(this.userDataKey);
                        this.userDataKey = 0;
                    }

                    if (Fixtures != null)
                    {
                        for (int i = 0; i < Fixtures.Length; i++)
                        {
                            Fixtures[i].SetUserData(IntPtr.Zero);
                        }
                    }
                }

                this.userData = value;
                this.userDataKey = 0;
                if (value != null)
                {
                    // Stores the fixture itself, not the value, so a key read back from a native
                    // fixture leads to this wrapper. A null value leaves the key at 0.
                    this.userDataKey = this.body.Simulation2D.UserDataStore.StoreUserData(this);
                }

                if (Fixtures != null)
                {
                    // With a null value the key is 0, so the fixtures end up with a zero pointer.
                    IntPtr userDataPtr = new IntPtr(this.userDataKey);
                    for (int i = 0; i < Fixtures.Length; i++)
                    {
                        Fixtures[i].SetUserData(userDataPtr);
                    }
                }
            }
        }

        public object InternalCollider => Fixtures;

        /// <summary>
        /// UserData is assigned before the fixtures are built, so CreateFixtureList already has the
        /// key to put in each fixture definition. When the definition carries user data, the setter
        /// reaches the store through body.Simulation2D, so body must be set first.
        /// </summary>
        public Box2DFixture(Box2DRigidBody body, ColliderDef2D colliderDef)
        {
            this.body = body;
            filterData = new b2Filter();
            this.UserData = colliderDef.UserData;
            this.density = colliderDef.Density;
            this.friction = colliderDef.Friction;
            this.isSensor = colliderDef.IsSensor;
            this.restitution = colliderDef.Restitution;
            var shapes = (colliderDef.Shape as Box2DColliderShape).GetAllShapes();
            this.ColliderShape = colliderDef.Shape as Box2DColliderShape;
            if (this.ColliderShape != null)
            {
                // Subscribing lets a later geometry change rebuild this collider's fixtures
                // through RefreshCollider.
                this.ColliderShape.OnShapeChanged += this.OnShapeChanged;
            }

            this.CreateFixtureList();
        }

        public void ComputeDistance(ref Vector2 point, ref Vector2 shapePosition, float shapeAngle, out float distance, out Vector2 normal)
        {
            distance = 0;
            normal = Vector2.Zero;
        }

        /// <summary>
        /// Unsubscribes first so that a late shape change cannot recreate fixtures. Setting
        /// UserData to null then frees the store entry.
        /// </summary>
        internal void DestroyCollider()
        {
            if (this.ColliderShape != null)
            {
                this.ColliderShape.OnShapeChanged -= this.OnShapeChanged;
            }

            this.ClearFixtureList();

            this.UserData = null;
        }

        /// <summary>
        /// Rebuilds from scratch: the old fixtures are destroyed and new ones are created with the
        /// cached material and filter values.
        /// </summary>
        private void RefreshCollider()
        {
            if (this.ColliderShape == null)
            {
                return;
            }

            this.ClearFixtureList();
            this.CreateFixtureList();
        }

        void ClearFixtureList()
        {
            // Fixtures are destroyed through the owning native body. The array is cleared even
            // when the body is missing.
            if (body != null && Fixtures != null)
            {
                for (int i = 0; i < Fixtures.Length; i++)
                {
                    body.Body.DestroyFixture(Fixtures[i]);
                }
            }

            this.Fixtures = null;
        }

        /// <summary>
        /// If the shape yields no native shapes, the method returns without creating an array,
        /// which leaves Fixtures null after a clear.
        /// </summary>
        private void CreateFixtureList()
        {
            var shapes = this.ColliderShape.GetAllShapes();
            if (shapes == null || shapes.Length == 0)
            {
                return;
            }

            IntPtr userDataPtr = new IntPtr(this.userDataKey);

            this.Fixtures = new b2Fixture[shapes.Length];
            for (int i = 0; i < Fixtures.Length; i++)
            {
                if (shapes[i] != null)
                {
                    b2FixtureDef fixtureDef = new b2FixtureDef
                    {
                        density = this.density,
                        friction = this.friction,
                        isSensor = this.isSensor,
                        restitution = this.restitution,
                        shape = shapes[i],
                        userData = userDataPtr,
                    };

                    Fixtures[i] = body.Body.CreateFixture(fixtureDef);
                    // The fixture definition here carries no filter, so the cached filter is
                    // applied right after creation.
                    Fixtures[i].SetFilterData(this.filterData);
                }
            }
        }

        private void OnShapeChanged(object sender, EventArgs e)
        {
            this.RefreshCollider();
        }

        /// <summary>
        /// Forwards a contact to this collider's own subscribers; it does nothing when there are
        /// none.
        /// </summary>
        internal void NotifyBeginContact(Box2DContact contact)
        {
            if (this.BeginCollision != null)
            {
                this.BeginCollision(contact);
            }
        }

        internal void NotifyEndContact(Box2DContact contact)
        {
            if (this.EndCollision != null)
            {
                this.EndCollision(contact);
            }
        }
    }
}
