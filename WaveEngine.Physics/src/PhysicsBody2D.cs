using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using WaveEngine.Common.Math;

namespace WaveEngine.Physics
{
	/// <summary>
	/// Wraps a Farseer body. Shape sizes and the creation position are given in display units.
	/// Property getters and setters such as Position and LinearVelocity pass simulation units
	/// straight through.
	/// </summary>
	public class PhysicsBody2D
	{
		/// <summary>
		/// Delegate used to handle collisions.
		/// </summary>
		/// <param name="args">Collision2D event arguments.</param>
		public delegate void Collision2DEventHandler(Collision2DEventArgs args);

		/// <summary>
		/// Fires when a collision occur between two bodys
		/// </summary>
		public event Collision2DEventHandler OnCollision;

		/// <summary>
		/// Delegate used to handle separations.
		/// </summary>
		/// <param name="args">Separation2D event arguments.</param>
		public delegate void Separation2DEventHandler(Separation2DEventArgs args);

		/// <summary>
		/// Fires when two bodies separate.
		/// </summary>
		public event Separation2DEventHandler OnSeparation;

		/// <summary>
		/// Every body is created with this instance as its user data, so fixture.UserData can be
		/// cast back to PhysicsBody2D in the contact handlers.
		/// </summary>
		internal Body PhysicsEntity;

		/// <summary>
		/// Reads shape properties by key and unboxes them to exact types: floats for sizes, origins
		/// and scales, int for Width in texture shapes and Edge. A missing key or a mismatched
		/// boxed type throws.
		/// </summary>
		internal PhysicsBody2D(World world, PhysicsShape shape, Vector2 position)
		{
			Dictionary<PhysicsShape.PropertyType, object> properties = shape.Properties;

			switch (shape.ShapeType)
			{
				case ShapeType.Rectangle:
					// Width and height are converted to meters. The origin and rotation values are
					// passed unconverted.
					PhysicsEntity = FarseerPhysics.Factories.BodyFactory.CreateRectangle(
						world,
						Physic2DConvertUnits.ToSimUnits((float)properties[PhysicsShape.PropertyType.Width]),
						Physic2DConvertUnits.ToSimUnits((float)properties[PhysicsShape.PropertyType.Height]),
						(float)properties[PhysicsShape.PropertyType.xOrigin],
						(float)properties[PhysicsShape.PropertyType.yOrigin],
						1f,
						Physic2DConvertUnits.ToSimUnits(position),
						(float)properties[PhysicsShape.PropertyType.Rotation],
						this);

					// Rotation is set again on the created body after the factory call.
					PhysicsEntity.Rotation = (float)properties[PhysicsShape.PropertyType.Rotation];
					break;

				case ShapeType.Circle:
					PhysicsEntity = FarseerPhysics.Factories.BodyFactory.CreateCircle(
						world,
						Physic2DConvertUnits.ToSimUnits((float)properties[PhysicsShape.PropertyType.Radius]),
						1f,
						Physic2DConvertUnits.ToSimUnits(position),
						(float)properties[PhysicsShape.PropertyType.xOrigin],
						(float)properties[PhysicsShape.PropertyType.yOrigin],
						(float)properties[PhysicsShape.PropertyType.Rotation],
						this);

					PhysicsEntity.Rotation = (float)properties[PhysicsShape.PropertyType.Rotation];
					break;

				case ShapeType.Ellipse:
					// Edge is the vertex count used to approximate the ellipse.
					PhysicsEntity = FarseerPhysics.Factories.BodyFactory.CreateEllipse(
						world,
						Physic2DConvertUnits.ToSimUnits((float)properties[PhysicsShape.PropertyType.xRadius]),
						Physic2DConvertUnits.ToSimUnits((float)properties[PhysicsShape.PropertyType.yRadius]),
						(int)properties[PhysicsShape.PropertyType.Edge],
						1f,
						Physic2DConvertUnits.ToSimUnits(position),
						this);
					break;

				case ShapeType.Polygon:
					// The vertices are converted to meters element by element in a copy, so the
					// shape keeps its display units for the next body made from it.
					var vertices = new FarseerPhysics.Common.Vertices((IList<Vector2>)properties[PhysicsShape.PropertyType.Vertices]);
					for (int i = 0; i < vertices.Count; ++i)
					{
						vertices[i] = Physic2DConvertUnits.ToSimUnits(vertices[i]);
					}

					var points = new FarseerPhysics.Common.Vertices(vertices);
					PhysicsEntity = FarseerPhysics.Factories.BodyFactory.CreatePolygon(
						world,
						points,
						1f,
						Physic2DConvertUnits.ToSimUnits(position),
						this);
					break;

				case ShapeType.Texture:
					// One flag per pixel in row-major order; the texture height is Length / width.
					bool[] alphaChannel = (bool[])properties[PhysicsShape.PropertyType.BooleanArray];
					int width = (int)properties[PhysicsShape.PropertyType.Width];
					float scaleX = (float)properties[PhysicsShape.PropertyType.xScale];
					float scaleY = (float)properties[PhysicsShape.PropertyType.yScale];

					uint[] pf = new uint[alphaChannel.Length];
					for (int i = 0; i < alphaChannel.Length; ++i)
					{
						// Solid pixels become all-ones values and empty ones zero, giving the
						// outline tracer a simple on/off mask.
						pf[i] = alphaChannel[i] ? uint.MaxValue : 0; 
					}

					var p = FarseerPhysics.Common.PolygonTools.CreatePolygon(pf, width, false);
					var scale = new Vector2(scaleX, scaleY);
					p.Scale(ref scale);
					// Shifts the scaled outline so its centre sits at the origin. For example,
					// 6400 flags with width 80 and scale 1 gives a height of 80 and a shift of
					// (-40, -40).
					var center = new Vector2(-(width * scaleX) / 2.0f, -((alphaChannel.Length * scaleY / width) / 2.0f));
					p.Translate(ref center);

					// Points closer than 4 units are merged. This happens while the outline is
					// still in display units, so the threshold is in pixels.
					p = FarseerPhysics.Common.PolygonManipulation.SimplifyTools.ReduceByDistance(p, 4.0f);

					// Decompose to convex polygons
					var list = FarseerPhysics.Common.Decomposition.BayazitDecomposer.ConvexPartition(p);
					// Conversion to meters happens only after decomposition, so every convex piece
					// is scaled the same way.
					for (int i = 0; i < list.Count; i++)
					{
						for (int k = 0; k < list[i].Count; ++k)
						{
							list[i][k] = Physic2DConvertUnits.ToSimUnits(list[i][k]);
						}
					}

					// Create the compound body.
					PhysicsEntity = FarseerPhysics.Factories.BodyFactory.CreateCompoundPolygon(world, list, 1f, Physic2DConvertUnits.ToSimUnits(position), this);
					break;

				default:
					// Any shape type not listed above fails construction, and no body is added.
					throw new ArgumentException("Invalid shape.");
			}

			// Set the default collision CollisionCategories and CollidesWith
			PhysicsEntity.CollisionCategories = FarseerPhysics.Dynamics.Category.Cat1;
			// By default every body is in category 1 and collides with all categories.
			PhysicsEntity.CollidesWith = FarseerPhysics.Dynamics.Category.All;

			// Removing the handler before adding it keeps each handler attached at most once.
			PhysicsEntity.OnCollision -= this.PhysicsEntity_OnCollision;
			PhysicsEntity.OnCollision += this.PhysicsEntity_OnCollision;
			PhysicsEntity.OnSeparation -= this.PhysicsEntity_OnSeparation;
			PhysicsEntity.OnSeparation += this.PhysicsEntity_OnSeparation;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the body is awake.
		/// </summary>
		/// <value>The awake value.</value>
		public bool Awake
		{
			get { return PhysicsEntity.Awake; }
			set { PhysicsEntity.Awake = value; }
		}

		/// <summary>
		/// Gets or sets a value whether the body allow sleeping or not.
		/// </summary>
		/// <value>Al allow sleep value.</value>
		public bool AllowSleep
		{
			get { return PhysicsEntity.SleepingAllowed; }
			set { PhysicsEntity.SleepingAllowed = value; }
		}

		/// <summary>
		/// Gets or sets the body damping.
		/// </summary>
		/// <value>Damping simulation value.</value>
		public float Damping
		{
			// The getter reports only the linear damping. The setter applies one value to both
			// linear and angular damping.
			get { return PhysicsEntity.LinearDamping; }
			set
			{
				PhysicsEntity.LinearDamping = value;
				PhysicsEntity.AngularDamping = value;
			}
		}

		/// <summary>
		/// Gets or sets the body friction.
		/// </summary>
		/// <value>Friction write/read value.</value>
		public float Friction
		{
			get { return PhysicsEntity.Friction; }
			set { PhysicsEntity.Friction = value; }
		}

		/// <summary>
		/// Gets or sets the body restitution.
		/// </summary>
		/// <value>Restitution write/read value.</value>
		public float Restitution
		{
			get { return PhysicsEntity.Restitution; }
			set { PhysicsEntity.Restitution = value; }
		}

		/// <summary>
		/// Gets or sets the body type
		/// </summary>
		/// <value>Body type</value>
		public int BodyType
		{
			// The body type is exposed as Farseer's BodyType enum value cast to an int.
			get { return (int)PhysicsEntity.BodyType; }
			set { PhysicsEntity.BodyType = (FarseerPhysics.Dynamics.BodyType)value; }
		}

		/// <summary>
		/// Gets or sets collision with gravity
		/// </summary>
		/// <value>Boolean for ignore gravity</value>
		public bool IgnoreGravity
		{
			get { return PhysicsEntity.IgnoreGravity; }
			set { PhysicsEntity.IgnoreGravity = value; }
		}

		/// <summary>
		/// Gets or sets body mass
		/// </summary>
		/// <value>Mass to set in body</value>
		public float Mass
		{
			get { return PhysicsEntity.Mass; }
			set { PhysicsEntity.Mass = value; }
		}

		/// <summary>
		/// Gets or sets body position
		/// </summary>
		/// <value>Position from physic</value>
		public Vector2 Position
		{
			get { return PhysicsEntity.Position; }
			set { PhysicsEntity.Position = value; }
		}

		/// <summary>
		/// Gets or sets body rotation
		/// </summary>
		/// <value>Rotation from physic</value>
		public float Rotation
		{
			get { return PhysicsEntity.Rotation; }
			set { PhysicsEntity.Rotation = value; }
		}

		/// <summary>
		/// Gets or sets body continous contact
		/// </summary>
		/// <value>Normally false for body optimization</value>
		public bool EnableContinousContact
		{
			get { return PhysicsEntity.IsBullet; }
			set { PhysicsEntity.IsBullet = value; }
		}

		/// <summary>
		/// Gets or sets the body enabled
		/// </summary>
		/// <value>True for enable body and process</value>
		public bool Enabled
		{
			get { return PhysicsEntity.Enabled; }
			set { PhysicsEntity.Enabled = value; }
		}

		/// <summary>
		/// Gets or sets the body linear velocity
		/// </summary>
		/// <value>Body linear velocity</value>
		public Vector2 LinearVelocity
		{
			get { return PhysicsEntity.LinearVelocity; }
			set { PhysicsEntity.LinearVelocity = value; }
		}

		/// <summary>
		/// Gets or sets the body angular velocity
		/// </summary>
		/// <value>Body angular velocity</value>
		public float AngularVelocity
		{
			get { return PhysicsEntity.AngularVelocity; }
			set { PhysicsEntity.AngularVelocity = value; }
		}

		/// <summary>
		/// Sets the body collision categories.
		/// </summary>
		/// <value>Body collision categories</value>
		public int CollisionCategories
		{
			// Write-only; the int is used as a Farseer Category bit mask.
			set { PhysicsEntity.CollisionCategories = (FarseerPhysics.Dynamics.Category)value; }
		}

		/// <summary>
		/// Sets the body collidesWith.
		/// </summary>
		/// <value>Body collidesWith.</value>
		public int CollidesWith
		{
			set { PhysicsEntity.CollidesWith = (FarseerPhysics.Dynamics.Category)value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the rotation of the body is fixed.
		/// </summary>
		public bool FixedRotation
		{
			get { return PhysicsEntity.FixedRotation; }
			set { PhysicsEntity.FixedRotation = value; }
		}

		/// <summary>
		/// Sets the radius of the body.
		/// </summary>
		/// <remarks>Its only supported for circle shape.</remarks>
		public float Radius
		{
			set
			{
				// Only circle fixtures are resized. Other fixtures are left untouched, and no mass
				// recalculation is done here.
				foreach (var fixture in this.PhysicsEntity.FixtureList)
				{
					if (fixture.Shape.ShapeType == FarseerPhysics.Collision.Shapes.ShapeType.Circle)
					{
						fixture.Shape.Radius = Physic2DConvertUnits.ToSimUnits(value);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the user data.
		/// </summary>
		/// <remarks>Its used to retrieve the Entity associated with the PhysicBody.</remarks>
		public object UserData { get; set; }

		/// <summary>
		/// Handle the physics collision and invoke OnCollision event
		/// </summary>
		/// <param name="fixtureA">Sender body fixture</param>
		/// <param name="fixtureB">Destination body</param>
		/// <param name="contact">Contact</param>
		/// <returns>True if the collision is processed</returns>
		private bool PhysicsEntity_OnCollision(FarseerPhysics.Dynamics.Fixture fixtureA, FarseerPhysics.Dynamics.Fixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact)
		{
			// With no subscribers, no manifold is computed at all.
			if (this.OnCollision != null)
			{
				// Retrieve normal
				Vector2 normal = Vector2.Zero;
				// Both points are always set, even when the manifold has a single contact.
				Vector2 pointA = Vector2.Zero, pointB = Vector2.Zero;
				FarseerPhysics.Common.FixedArray2<Vector2> collisionPoints = new FarseerPhysics.Common.FixedArray2<Vector2>();
				contact.GetWorldManifold(out normal, out collisionPoints);

				pointA = Physic2DConvertUnits.ToDisplayUnits(collisionPoints[0]);
				pointB = Physic2DConvertUnits.ToDisplayUnits(collisionPoints[1]);

				// The value returned by GetWorldManifold works in different way (is inverted), so we need to invert the Y value
				normal.Y *= -1.0f;

				// Fire the event
				Collision2DEventArgs eventArgs = new Collision2DEventArgs()
				{
					Normal = normal,
					PointA = pointA,
					PointB = pointB,
					Body2DA = (PhysicsBody2D)fixtureA.UserData,
					Body2DB = (PhysicsBody2D)fixtureB.UserData
				};
				this.OnCollision(eventArgs);
			}

			// Returning true keeps the contact, so subscribers cannot veto a collision from here.
			return true;
		}

		/// <summary>
		/// Called when two bodies no longer collide.
		/// </summary>
		/// <param name="fixtureA">Sender body fixture.</param>
		/// <param name="fixtureB">Destination body.</param>
		private void PhysicsEntity_OnSeparation(FarseerPhysics.Dynamics.Fixture fixtureA, FarseerPhysics.Dynamics.Fixture fixtureB)
		{
			// With no subscribers, no event arguments are allocated.
			if (this.OnSeparation != null)
			{
				Separation2DEventArgs eventArgs = new Separation2DEventArgs()
				{
					Body2DA = (PhysicsBody2D)fixtureA.UserData,
					Body2DB = (PhysicsBody2D)fixtureB.UserData
				};
				this.OnSeparation(eventArgs);
			}
		}

		/// <summary>
		/// Apply an angular impulse.
		/// </summary>
		/// <param name="impulse">The angular impulse in units of kg*m*m/s</param>
		/// <remarks>Warning: This should be called when the body is awake.</remarks>
		public void ApplyAngularImpulse(float impulse)
		{
			this.PhysicsEntity.ApplyAngularImpulse(impulse);
		}

		/// <summary>
		/// Apply a force at a world point.
		/// </summary>
		/// <param name="force">The world force vector, usually in Newtons (N).</param>
		/// <remarks>If the point is not at the center of gravity, it may also produce a torque.</remarks>
		public void ApplyForce(ref Vector2 force)
		{
			this.PhysicsEntity.ApplyForce(ref force);
		}

		/// <summary>
		/// Apply a force at a world point.
		/// </summary>
		/// <param name="force">The world force vector, usually in Newtons (N).</param>
		/// <param name="point">The world position of the point of application.</param>
		/// <remarks>If the position is not at the center of gravity, it may also produce a torque.</remarks>
		public void ApplyForce(ref Vector2 force, ref Vector2 point)
		{
			this.PhysicsEntity.ApplyForce(ref force, ref point);
		}

		/// <summary>
		/// Apply an impulse at the center of gravity.
		/// </summary>
		/// <param name="impulse">The world impulse vector, usually in N-seconds or kg-m/s.</param>
		public void ApplyLinearImpulse(ref Vector2 impulse)
		{
			this.PhysicsEntity.ApplyLinearImpulse(ref impulse);
		}

		/// <summary>
		/// Apply an impulse at a point. This immediately modifies the velocity.
		/// </summary>
		/// <param name="impulse">The world impulse vector, usually in N-seconds or kg-m/s.</param>
		/// <param name="point">The world position of the point of application.</param>
		public void ApplyLinearImpulse(ref Vector2 impulse, ref Vector2 point)
		{
			this.PhysicsEntity.ApplyLinearImpulse(ref impulse, ref point);
		}

		/// <summary>
		/// Apply a torque. This affects the angular velocity without affecting the linear velocity of the center of gravity.
		/// </summary>
		/// <param name="torque">The torque about the z-axis (out of the screen),
		/// usually in N-m.</param>
		public void ApplyTorque(float torque)
		{
			this.PhysicsEntity.ApplyTorque(torque);
		}

		/// <summary>
		/// Handlers are detached before the body leaves the world, so this instance receives no
		/// further contact callbacks.
		/// </summary>
		internal void Remove(World world)
		{
			this.PhysicsEntity.OnCollision -= this.PhysicsEntity_OnCollision;
			this.PhysicsEntity.OnSeparation -= this.PhysicsEntity_OnSeparation;
			world.RemoveBody(this.PhysicsEntity);
		}
	}
}
