using BEPUphysics;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionShapes;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Constraints.TwoEntity.Motors;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.MathExtensions;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.PositionUpdating;
using System;
using System.Collections.Generic;
using WaveEngine.Common.Math;

namespace WaveEngine.Physics
{
    /// <summary>
    /// Physic 3d body
    /// </summary>
    public class PhysicsBody3D
    {
        /// <summary>
        /// The physics entity
        /// </summary>
        internal Entity PhysicsEntity;

        /// <summary>
        /// The static collidable
        /// </summary>
        internal StaticCollidable StaticCollidable;

        private Vector3 rotation;
        private float mass;
        private Vector3 internalCenter;

        /// <summary>
        /// Collision3D event handler
        /// </summary>
        /// <param name="args">Collision3D event arguments</param>
        public delegate void Collision3DEventHandler(Collision3DEventArgs args);

        /// <summary>
        /// Occurs when [on collision].
        /// </summary>
        public event Collision3DEventHandler OnCollision;

        /// <summary>
        /// Gets the internal center.
        /// </summary>
        /// <value>
        /// The internal center.
        /// </value>
        public Vector3 InternalCenter
        {
            get { return this.internalCenter; }
        }

        /// <summary>
        /// Gets or sets the material.
        /// </summary>
        /// <value>
        /// The material.
        /// </value>
        internal BEPUphysics.Materials.Material Material
        {
            get
            {
                if (this.PhysicsEntity != null)
                {
                    return this.PhysicsEntity.Material;
                }

                // A body built from a shape has either an entity or a static mesh, so this branch
                // serves static meshes.
                return this.StaticCollidable.Material;
            }
        }

        /// <summary>
        /// Gets the collision rules.
        /// </summary>
        /// <value>
        /// The collision rules.
        /// </value>
        internal CollisionRules CollisionRules
        {
            get
            {
                if (this.PhysicsEntity != null)
                {
                    return this.PhysicsEntity.CollisionInformation.CollisionRules;
                }
                else if (this.StaticCollidable != null)
                {
                    return this.StaticCollidable.CollisionRules;
                }

                // Null only when neither an entity nor a static collidable exists, in which case
                // SetCollisionGroup would throw.
                return null;
            }
        }

        /// <summary>
        /// Gets or sets the damping.
        /// </summary>
        /// <value>
        /// The damping.
        /// </value>
        public float Damping
        {
            get
            {
                if (this.PhysicsEntity != null)
                {
                    return this.PhysicsEntity.LinearDamping;
                }

                return 0;
            }

            set
            {
                if (this.PhysicsEntity != null)
                {
                    // One value drives both linear and angular damping; the getter reports only
                    // the linear one.
                    this.PhysicsEntity.LinearDamping = value;
                    this.PhysicsEntity.AngularDamping = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the static friction.
        /// </summary>
        /// <value>
        /// The static friction.
        /// </value>
        public float StaticFriction
        {
            get
            {
                return this.Material.StaticFriction;
            }

            set
            {
                this.Material.StaticFriction = value;
            }
        }

        /// <summary>
        /// Gets or sets the kinetic friction.
        /// </summary>
        /// <value>
        /// The kinetic friction.
        /// </value>
        public float KineticFriction
        {
            get
            {
                return this.Material.KineticFriction;
            }

            set
            {
                this.Material.KineticFriction = value;
            }
        }

        /// <summary>
        /// Gets or sets the restitution.
        /// </summary>
        /// <value>
        /// The restitution.
        /// </value>
        public float Restitution
        {
            get
            {
                return this.Material.Bounciness;
            }

            set
            {
                this.Material.Bounciness = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is kinectic.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is kinectic; otherwise, <c>false</c>.
        /// </value>
        public bool IsKinectic
        {
            get
            {
                if (this.PhysicsEntity != null)
                {
                    return !this.PhysicsEntity.IsDynamic;
                }
                else
                {
                    // Static meshes have no entity and are reported as kinematic; setting this on
                    // them does nothing.
                    return true;
                }
            }

            set
            {
                if (this.PhysicsEntity != null)
                {
                    if (value)
                    {
                        this.PhysicsEntity.BecomeKinematic();
                    }
                    else
                    {
                        // The cached mass is passed because turning kinematic discards the
                        // entity's mass.
                        this.PhysicsEntity.BecomeDynamic(this.Mass);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the mass.
        /// </summary>
        /// <value>
        /// The mass.
        /// </value>
        public float Mass
        {
            get
            {
                return this.mass;
            }

            set
            {
                // Stored here as well so BecomeDynamic can later restore the value after the body
                // was kinematic.
                this.mass = value;
                if (this.PhysicsEntity != null)
                {
                    this.PhysicsEntity.Mass = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        public Vector3 Position
        {
            get
            {
                if (this.PhysicsEntity != null)
                {
                    return this.PhysicsEntity.Position;
                }
                else
                {
                    return Vector3.Zero;
                }
            }

            set
            {
                if (this.PhysicsEntity != null)
                {
                    this.PhysicsEntity.Position = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the rotation.
        /// </summary>
        /// <value>
        /// The rotation.
        /// </value>
        public Vector3 Rotation
        {
            get
            {
                if (this.PhysicsEntity != null)
                {
                    // Euler angles are read back from the matrix; near X = ±90 degrees the Y and Z
                    // results become unreliable.
                    Matrix m = this.PhysicsEntity.WorldTransform;
                    this.rotation.X = (float)Math.Asin((-m.M32));
                    this.rotation.Y = (float)Math.Atan2(m.M31, m.M33);
                    this.rotation.Z = (float)Math.Atan2(m.M12, m.M22);
                }

                // For static meshes this returns whatever value was last set, not the mesh's real
                // orientation.
                return this.rotation;
            }

            set
            {
                this.rotation = value;
                if (this.PhysicsEntity != null)
                {
                    // Rotation is applied as Z, then X, then Y.
                    Matrix m = Matrix.CreateRotationZ(this.rotation.Z) * Matrix.CreateRotationX(this.rotation.X) * Matrix.CreateRotationY(this.rotation.Y);
                    this.PhysicsEntity.Orientation = Quaternion.CreateFromRotationMatrix(m);
                }
            }
        }

        /// <summary>
        /// Gets the world transform.
        /// </summary>
        /// <value>
        /// The world transform.
        /// </value>
        public Matrix WorldTransform
        {
            get
            {
                // Throws for static meshes, which have no entity.
                return this.PhysicsEntity.WorldTransform;
            }
        }

        /// <summary>
        /// Gets or sets the orientation.
        /// </summary>
        /// <value>
        /// The orientation.
        /// </value>
        public Quaternion Orientation
        {
            get
            {
                if (this.PhysicsEntity != null)
                {
                    return this.PhysicsEntity.Orientation;
                }

                return Quaternion.Identity;
            }

            set
            {
                if (this.PhysicsEntity != null)
                {
                    this.PhysicsEntity.Orientation = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enable continous contact].
        /// </summary>
        /// <value>
        /// <c>true</c> if [enable continous contact]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableContinousContact
        {
            get
            {
                if (this.PhysicsEntity != null)
                {
                    return this.PhysicsEntity.PositionUpdateMode == PositionUpdateMode.Continuous;
                }

                return false;
            }

            set
            {
                if (this.PhysicsEntity != null)
                {
                    if (value)
                    {
                        this.PhysicsEntity.PositionUpdateMode = PositionUpdateMode.Continuous;
                    }
                    else
                    {
                        this.PhysicsEntity.PositionUpdateMode = PositionUpdateMode.Discrete;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the linear velocity.
        /// </summary>
        /// <value>
        /// The linear velocity.
        /// </value>
        public Vector3 LinearVelocity
        {
            get
            {
                if (this.PhysicsEntity != null)
                {
                    return this.PhysicsEntity.LinearVelocity;
                }

                return Vector3.Zero;
            }

            set
            {
                if (this.PhysicsEntity != null)
                {
                    this.PhysicsEntity.LinearVelocity = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the angular velocity.
        /// </summary>
        /// <value>
        /// The angular velocity.
        /// </value>
        public Vector3 AngularVelocity
        {
            get
            {
                if (this.PhysicsEntity != null)
                {
                    return this.PhysicsEntity.AngularVelocity;
                }

                return Vector3.Zero;
            }

            set
            {
                if (this.PhysicsEntity != null)
                {
                    this.PhysicsEntity.AngularVelocity = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the user data.
        /// </summary>
        /// <value>
        /// The user data.
        /// </value>
        public object UserData { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PhysicsBody3D" /> class.
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <exception cref="System.ArgumentException">Invalid shape..</exception>
        internal PhysicsBody3D(PhysicsShape shape)
        {
            var p = shape.Properties;
            this.rotation = Vector3.Zero;
            this.internalCenter = Vector3.Zero;
            float rad;
            float len;
            switch (shape.ShapeType)
            {
                case ShapeType.Box:
                    this.PhysicsEntity = new Box(Vector3.Zero, (float)p[PhysicsShape.PropertyType.Width], (float)p[PhysicsShape.PropertyType.Height], (float)p[PhysicsShape.PropertyType.Length], 1);
                    break;

                case ShapeType.Sphere:
                    this.PhysicsEntity = new Sphere(Vector3.Zero, (float)p[PhysicsShape.PropertyType.Radius], 1);
                    break;

                case ShapeType.Capsule:
                    rad = (float)p[PhysicsShape.PropertyType.Radius];
                    // The capsule length counts the end caps, while the library wants only the
                    // middle segment: Length 3 with Radius 0.5 gives a segment of 2. A Length
                    // below twice the radius gives a negative segment.
                    len = (float)p[PhysicsShape.PropertyType.Length] - (2.0f * rad);
                    this.PhysicsEntity = new Capsule(Vector3.Zero, len, rad, 1);
                    break;

                case ShapeType.Cylinder:
                    this.PhysicsEntity = new Cylinder(Vector3.Zero, (float)p[PhysicsShape.PropertyType.Length], (float)p[PhysicsShape.PropertyType.Radius], 1);
                    break;

                case ShapeType.Cone:
                    this.PhysicsEntity = new Cone(Vector3.Zero, (float)p[PhysicsShape.PropertyType.Length], (float)p[PhysicsShape.PropertyType.Radius], 1);
                    break;

                case ShapeType.MobileMesh:
                    Vector3[] mobileMeshVertices = (Vector3[])p[PhysicsShape.PropertyType.Vertices];
                    int[] mobileMeshIndices = (int[])p[PhysicsShape.PropertyType.Indices];
                    Vector3 meshScale = (Vector3)p[PhysicsShape.PropertyType.xScale];

                    var affineTransform = new AffineTransform(meshScale, Quaternion.Identity, Vector3.Zero);
                    // Counterclockwise sets which triangle winding faces outward, so the index
                    // order of the mesh matters.
                    this.PhysicsEntity = new MobileMesh(mobileMeshVertices, mobileMeshIndices, affineTransform, MobileMeshSolidity.Counterclockwise);
                    // The library recentres the mesh on its centre of mass; that offset is kept so
                    // callers can line up the visual mesh with the body.
                    this.internalCenter = this.PhysicsEntity.Position;
                    break;

                case ShapeType.StaticMesh:
                    Vector3[] staticMeshVertices = (Vector3[])p[PhysicsShape.PropertyType.Vertices];
                    int[] staticMeshIndices = (int[])p[PhysicsShape.PropertyType.Indices];
                    Vector3 meshPosition = (Vector3)p[PhysicsShape.PropertyType.xOrigin];
                    Quaternion meshRotation = (Quaternion)p[PhysicsShape.PropertyType.Rotation];
                    // The scale variable declared in the mobile mesh case is reused here; C#
                    // switch cases share one scope.
                    meshScale = (Vector3)p[PhysicsShape.PropertyType.xScale];

                    var staticTransform = new AffineTransform(meshScale, meshRotation, meshPosition);
                    this.StaticCollidable = new BEPUphysics.Collidables.StaticMesh(staticMeshVertices, staticMeshIndices, staticTransform);
                    break;

                default:
                    throw new ArgumentException("Invalid shape.");
            }

            if (this.PhysicsEntity != null)
            {
                // Every entity starts at mass 1 and dynamic, and the cached mass field holds the
                // same value.
                this.Mass = 1;
                this.PhysicsEntity.Tag = this;
                // Both tags point to this object so collision handlers can get the wrapper back
                // from either the entity or its collidable.
                this.PhysicsEntity.CollisionInformation.Tag = this;
                // Detaching before attaching keeps the handler from being subscribed twice.
                this.PhysicsEntity.CollisionInformation.Events.ContactCreated -= this.Events_ContactCreated;
                this.PhysicsEntity.CollisionInformation.Events.ContactCreated += this.Events_ContactCreated;
            }
            else if (this.StaticCollidable != null)
            {
                this.StaticCollidable.Tag = this;
            }

            // Every new body joins the shared default group, so group rules made on it apply to
            // all bodies until they are moved.
            this.SetCollisionGroup(Collision3DGroup.DefaulCollisionGroup);
        }

        /// <summary>
        /// Sets the local position of body3d
        /// </summary>
        /// <param name="offset">Local offset.</param>
        public void SetCollisionLocalOffset(Vector3 offset)
        {
            if (this.PhysicsEntity != null)
            {
                this.PhysicsEntity.CollisionInformation.LocalPosition = offset;
            }
        }

        /// <summary>
        /// Sets the collision group.
        /// </summary>
        /// <param name="group">The group.</param>
        public void SetCollisionGroup(Collision3DGroup group)
        {
            // Throws NullReferenceException if group is null.
            this.CollisionRules.Group = group.PhysicGroup;
        }

        /// <summary>
        /// Handles the ContactCreated event of the Events control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="other">The other.</param>
        /// <param name="pair">The pair.</param>
        /// <param name="contact">The contact.</param>
        private void Events_ContactCreated(EntityCollidable sender, Collidable other, CollidablePairHandler pair, BEPUphysics.CollisionTests.ContactData contact)
        {
            if (this.OnCollision != null)
            {
                // Body3DB is null when the other collidable was not made by this class, since its
                // tag is not a PhysicsBody3D.
                this.OnCollision(new Collision3DEventArgs() { Normal = contact.Normal, Position = contact.Position, Body3DA = (PhysicsBody3D)sender.Entity.Tag, Body3DB = (PhysicsBody3D)other.Tag });
            }
        }

        /// <summary>
        /// Applies the angular impulse.
        /// </summary>
        /// <param name="impulse">The impulse.</param>
        public void ApplyAngularImpulse(ref Vector3 impulse)
        {
            if (this.PhysicsEntity != null)
            {
                // Applying an impulse always turns the body dynamic first, so kinematic bodies
                // start moving under physics with the cached mass.
                this.PhysicsEntity.BecomeDynamic(this.Mass);
                this.PhysicsEntity.ApplyAngularImpulse(ref impulse);
            }
        }

        /// <summary>
        /// Applies the force.
        /// </summary>
        /// <param name="force">The force.</param>
        public void ApplyForce(ref Vector3 force)
        {
        }

        /// <summary>
        /// Applies the force.
        /// </summary>
        /// <param name="force">The force.</param>
        /// <param name="position">The position.</param>
        public void ApplyForce(ref Vector3 force, ref Vector3 position)
        {
        }

        /// <summary>
        /// Applies the linear impulse.
        /// </summary>
        /// <param name="impulse">The impulse.</param>
        public void ApplyLinearImpulse(ref Vector3 impulse)
        {
            if (this.PhysicsEntity != null)
            {
                this.PhysicsEntity.BecomeDynamic(this.Mass);
                this.PhysicsEntity.ApplyLinearImpulse(ref impulse);
            }
        }

        /// <summary>
        /// Applies the impulse.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="impulse">The impulse.</param>
        public void ApplyImpulse(ref Vector3 location, ref Vector3 impulse)
        {
            if (this.PhysicsEntity != null)
            {
                this.PhysicsEntity.BecomeDynamic(this.Mass);
                this.PhysicsEntity.ApplyImpulse(location, impulse);
            }
        }

        /// <summary>
        /// Removes from the specified space.
        /// </summary>
        /// <param name="space">The space.</param>
        internal void Remove(Space space)
        {
            if (this.PhysicsEntity != null)
            {
                // The handler is detached before removal so the removed body stops raising
                // collision events.
                this.PhysicsEntity.CollisionInformation.Events.ContactCreated -= this.Events_ContactCreated;
                space.Remove(this.PhysicsEntity);
            }

            if (this.StaticCollidable != null)
            {
                space.Remove(this.StaticCollidable);
            }
        }
    }
}
