/*
 * Wraps one Farseer joint behind an engine-facing object that the rest of the physics code can
 * hold and configure. The constructor checks both bodies, builds the Farseer joint chosen by the
 * JointType2D value from the params vectors, converting anchor points with
 * Physic2DConvertUnits.ToSimUnits, then applies the stored breakpoint, adds the joint to the
 * simulation's World and subscribes to its Broke event. Every property afterwards works on the
 * single PhysicJoint field and tests its runtime type, so a motor, limit or length setting only
 * reaches the Farseer joint kinds that have it. Those getters fall back to zero or false when the
 * joint is missing or of another kind, while the matching setters throw ArgumentException instead.
 * When Farseer breaks the joint, PhysicJointBroke relays it through OnBroke with this wrapper as
 * the sender.
 */
namespace WaveEngine.Physics
{
    using FarseerPhysics.Dynamics.Joints;
    using System;
    using WaveEngine.Common.Math;

    /// <summary>
    /// The base class for all physic joints.
    /// </summary>
    public class PhysicsJoint2D
    {
        /// <summary>
        /// The breakpoint for the joint, set to the maximum value possible for the data type
        /// </summary>
        private float breakpoint = float.MaxValue;

        /// <summary>
        /// Initializes a new instance of the PhysicsJoint2D class.
        /// </summary>
        /// <param name="jointType">Type of the joint.</param>
        /// <param name="bodyA">The body a.</param>
        /// <param name="bodyB">The body b.</param>
        /// <param name="simulation">The simulation.</param>
        /// <param name="parameters">The parameters.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Error bodyA cannot be null
        /// or
        /// Error bodyB cannot be null
        /// </exception>
        /// <exception cref="System.ArgumentException">Error invalid number of parameters for local revolute joint</exception>
        /// <exception cref="System.NotSupportedException"></exception>
        /// <exception cref="System.ArgumentException">Error invalid number of parameters for local fixed joint</exception>
        public PhysicsJoint2D(JointType2D jointType, PhysicsBody2D bodyA, PhysicsBody2D bodyB, Simulation2D simulation, params Vector2[] parameters)
        {
            // Both bodies are checked before the switch runs, so a null body throws even for joint
            // types that only use bodyA, such as FixedMouseJoint, and no Farseer joint is built or
            // added to the world in that case.
            if (bodyA == null)
            {
                throw new ArgumentNullException("BodyA cannot be null.");
            }

            if (bodyB == null)
            {
                throw new ArgumentNullException("BodyB cannot be null.");
            }

            // The type and both bodies are recorded exactly as given; for FixedMouseJoint BodyB is
            // stored even though only bodyA is handed to Farseer.
            this.JointType = jointType;
            this.BodyA = bodyA;
            this.BodyB = bodyB;

            // Each case builds the matching Farseer joint from the params vectors. How many
            // vectors are needed and what they mean depends on the type, and the cases that take
            // none (Fixed and Angle) ignore whatever is passed.
            switch (jointType)
            {
                case JointType2D.Revolute:
                    // Revolute needs exactly two vectors, the anchor on bodyA and the anchor on
                    // bodyB in engine units; any other count throws before a joint is created,
                    // leaving nothing in the world.
                    if (parameters.Length != 2)
                    {
                        throw new ArgumentException("Error invalid number of parameters");
                    }

                    // Both anchors go through ToSimUnits because Farseer works in its own
                    // simulation units, not the engine's.
                    this.PhysicJoint = new RevoluteJoint(
                        bodyA.PhysicsEntity,
                        bodyB.PhysicsEntity,
                        Physic2DConvertUnits.ToSimUnits(parameters[0]),
                        Physic2DConvertUnits.ToSimUnits(parameters[1]));
                    break;
                case JointType2D.Fixed:
                    // The weld is set up from where the bodies are right now: the first anchor is
                    // zero and the second is A's position minus B's position. For example A at
                    // (2,1) and B at (5,3) give fixedParameter (3,2) and a second anchor of
                    // (-3,-2).
                    Vector2 fixedParameter = bodyB.Position - bodyA.Position;
                    var fixedJoint = new WeldJoint(bodyA.PhysicsEntity, bodyB.PhysicsEntity, Vector2.Zero, -fixedParameter);
                    // With CollideConnected off, the two welded bodies produce no contacts with
                    // each other.
                    fixedJoint.CollideConnected = false;
                    this.PhysicJoint = fixedJoint;
                    break;
                case JointType2D.Prismatic:
                    // Prismatic needs three vectors: the anchor on bodyA, the anchor on bodyB and
                    // the axis of travel. The two anchors are converted to simulation units, while
                    // the axis is only normalised and reflected below.
                    if (parameters.Length != 3)
                    {
                        throw new ArgumentException("Error invalid number of parameters");
                    }

                    // WARNING: We must guarantee that is a normalized vector
                    parameters[2].Normalize();
                    // The axis is normalised in place just above and its X is then negated on the
                    // array element itself, so a caller passing an array sees the changed vector.
                    // For example an axis of (3,4) becomes (0.6,0.8) and then (-0.6,0.8) before
                    // reaching PrismaticJoint.
                    parameters[2].X *= -1;
                    var prismaticJoint = new PrismaticJoint(
                        bodyA.PhysicsEntity,
                        bodyB.PhysicsEntity,
                        Physic2DConvertUnits.ToSimUnits(parameters[0]),
                        Physic2DConvertUnits.ToSimUnits(parameters[1]),
                        parameters[2]);
                    // As with the weld, the two bodies joined by the slide do not collide with
                    // each other.
                    prismaticJoint.CollideConnected = false;
                    this.PhysicJoint = prismaticJoint;
                    break;
                // Line and the other types further down with no builder throw
                // NotSupportedException, so only Revolute, Fixed, Prismatic, Angle, Distance and
                // FixedMouseJoint ever produce a joint.
                case JointType2D.Line:
                    throw new NotSupportedException();
                case JointType2D.Angle:
                    // The angle joint takes no vectors; any that were passed are ignored.
                    this.PhysicJoint = new AngleJoint(bodyA.PhysicsEntity, bodyB.PhysicsEntity);
                    break;
                case JointType2D.Distance:
                    // Distance takes the same two anchors as Revolute, again converted to
                    // simulation units; its length can be changed later through the Length
                    // property.
                    if (parameters.Length != 2)
                    {
                        throw new ArgumentException("Error invalid number of parameters");
                    }

                    this.PhysicJoint = new DistanceJoint(
                        bodyA.PhysicsEntity,
                        bodyB.PhysicsEntity,
                        Physic2DConvertUnits.ToSimUnits(parameters[0]),
                        Physic2DConvertUnits.ToSimUnits(parameters[1]));
                    break;
                case JointType2D.Friction:
                    throw new NotSupportedException();
                case JointType2D.Gear:
                    throw new NotSupportedException();
                case JointType2D.Pulley:
                    throw new NotSupportedException();
                case JointType2D.Slider:
                    throw new NotSupportedException();
                case JointType2D.Rope:
                    throw new NotSupportedException();
                case JointType2D.FixedMouseJoint:
                    // FixedMouseJoint needs exactly one vector, the world point the body is pulled
                    // towards.
                    if (parameters.Length != 1)
                    {
                        throw new ArgumentException("Error invalid number of parameters");
                    }

                    // Only bodyA is attached to the Farseer joint, and the target point is
                    // converted to simulation units.
                    var mouse = new FixedMouseJoint(bodyA.PhysicsEntity, Physic2DConvertUnits.ToSimUnits(parameters[0]));
                    // The force cap grows with the body's mass, so heavier bodies get a higher
                    // limit; a body of mass 2 gets a MaxForce of 2000.
                    mouse.MaxForce = 1000.0f * bodyA.PhysicsEntity.Mass;
                    // Waking the body makes it respond to the pull at once instead of staying
                    // asleep until something else disturbs it.
                    bodyA.PhysicsEntity.Awake = true;
                    this.PhysicJoint = mouse;
                    break;
                // A value outside the enum leaves PhysicJoint null; the object is still built, its
                // getters return their defaults and the motor, limit and length setters throw
                // "Physic Joint not set".
                default:
                    break;
            }

            // Only a joint that was actually built gets the breakpoint, is added to the world and
            // is listened to.
            if (this.PhysicJoint != null)
            {
                // The breakpoint here is the field's value at construction, float.MaxValue. The
                // Simulation2D helpers that accept a breakpoint set BreakPoint in an object
                // initializer after this constructor returns, which reaches the joint through the
                // property setter.
                this.PhysicJoint.Breakpoint = this.breakpoint;
                // simulation.World must already exist, which means CreatePhysicsWorld has been
                // called on the simulation before any joint is created.
                simulation.World.AddJoint(this.PhysicJoint);

                // Removing the handler before adding it keeps PhysicJointBroke attached at most
                // once, so OnBroke is raised a single time per break.
                this.PhysicJoint.Broke -= this.PhysicJointBroke;
                this.PhysicJoint.Broke += this.PhysicJointBroke;
            }
        }

        /// <summary>
        /// Event triggered when the joint is broke
        /// </summary>
        public event Action<PhysicsJoint2D, float> OnBroke;

        /// <summary>
        /// Gets the body a.
        /// </summary>
        /// <value>The body a.</value>
        public PhysicsBody2D BodyA { get; private set; }

        /// <summary>
        ///  Gets the body b.
        /// </summary>
        /// <value> The body b.</value>
        public PhysicsBody2D BodyB { get; private set; }

        /// <summary>
        /// Gets the physic joint.
        /// </summary>
        /// <value> The physic joint.</value>
        internal FarseerPhysics.Dynamics.Joints.Joint PhysicJoint { get; private set; }

        /// <summary>
        /// Gets the type of the joint.
        /// </summary>
        /// <value>The type of the joint.</value>
        public JointType2D JointType { get; private set; }

        /// <summary>
        /// Gets or sets the world anchor of bodyB.
        /// </summary>
        /// <value> The world anchor b.</value>
        public Vector2 WorldAnchorB
        {
            // The getter returns the Farseer joint's WorldAnchorB without any unit conversion, and
            // Vector2.Zero when no joint exists.
            get
            {
                if (this.PhysicJoint != null)
                {
                    return this.PhysicJoint.WorldAnchorB;
                }
                else
                {
                    return Vector2.Zero;
                }
            }

            // The setter converts the given point with ToSimUnits; with no joint it does nothing
            // and does not throw, unlike the motor and limit setters.
            set
            {
                if (this.PhysicJoint != null)
                {
                    this.PhysicJoint.WorldAnchorB = Physic2DConvertUnits.ToSimUnits(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the breaking point.
        /// </summary>
        /// <value> The break point.</value>
        public float BreakPoint
        {
            // The getter always returns the stored field, so the value survives even when there is
            // no Farseer joint to hold it.
            get
            {
                return this.breakpoint;
            }

            // The field is updated first and then pushed to the joint when one exists, keeping
            // both in step.
            set
            {
                this.breakpoint = value;
                if (this.PhysicJoint != null)
                {
                    this.PhysicJoint.Breakpoint = this.breakpoint;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [motor enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [motor enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool MotorEnabled
        {
            // Reports true only for a revolute or prismatic joint whose motor is on; every other
            // kind, and a missing joint, reads as false.
            get
            {
                if (this.PhysicJoint != null)
                {
                    if (this.PhysicJoint is RevoluteJoint)
                    {
                        RevoluteJoint joint = (this.PhysicJoint as RevoluteJoint);
                        if (joint != null)
                        {
                            return joint.MotorEnabled;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (this.PhysicJoint is PrismaticJoint)
                    {
                        PrismaticJoint joint = (this.PhysicJoint as PrismaticJoint);
                        if (joint != null)
                        {
                            return joint.MotorEnabled;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            // Both casts are tried in turn; since the joint is one kind or the other, exactly one
            // of them matches and receives the value.
            set
            {
                if (this.PhysicJoint != null)
                {
                    // Any other joint kind makes the setter throw, so callers must check JointType
                    // before switching a motor on.
                    if (this.PhysicJoint is RevoluteJoint || this.PhysicJoint is PrismaticJoint)
                    {
                        RevoluteJoint revoluteJoint = this.PhysicJoint as RevoluteJoint;
                        if (revoluteJoint != null)
                        {
                            revoluteJoint.MotorEnabled = value;
                        }

                        PrismaticJoint prismaticJoint = this.PhysicJoint as PrismaticJoint;
                        if (prismaticJoint != null)
                        {
                            prismaticJoint.MotorEnabled = value;
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Joint Type can't be motor. Only Revolute Joint and Prismatic Joint are allowed motorizing.");
                    }
                }
                else
                {
                    throw new ArgumentException("Physic Joint not set");
                }
            }
        }

        /// <summary>
        /// Gets or sets the motor speed.
        /// </summary>
        /// <value>
        /// The motor speed.
        /// </value>
        /// <exception cref="System.ArgumentException">
        /// </exception>
        public float MotorSpeed
        {
            // Gives the motor speed of a revolute or prismatic joint, and 0 for any other kind or
            // a missing joint, which cannot be told apart from a real speed of 0.
            get
            {
                if (this.PhysicJoint != null)
                {
                    if (this.PhysicJoint is RevoluteJoint)
                    {
                        RevoluteJoint joint = (this.PhysicJoint as RevoluteJoint);
                        if (joint != null)
                        {
                            return joint.MotorSpeed;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else if (this.PhysicJoint is PrismaticJoint)
                    {
                        PrismaticJoint joint = (this.PhysicJoint as PrismaticJoint);
                        if (joint != null)
                        {
                            return joint.MotorSpeed;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }

            // Writes the speed to whichever of the revolute or prismatic joints is present; other
            // kinds and a missing joint throw ArgumentException.
            set
            {
                if (this.PhysicJoint != null)
                {
                    if (this.PhysicJoint is RevoluteJoint || this.PhysicJoint is PrismaticJoint)
                    {
                        RevoluteJoint revoluteJoint = this.PhysicJoint as RevoluteJoint;
                        if (revoluteJoint != null)
                        {
                            revoluteJoint.MotorSpeed = value;
                        }

                        PrismaticJoint prismaticJoint = this.PhysicJoint as PrismaticJoint;
                        if (prismaticJoint != null)
                        {
                            prismaticJoint.MotorSpeed = value;
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Joint Type can't be motor. Only Revolute Joint is allowed motorizing.");
                    }
                }
                else
                {
                    throw new ArgumentException("Physic Joint not set");
                }
            }
        }

        /// <summary>
        /// Gets or sets the motor torque.
        /// </summary>
        /// <value>
        /// The motor torque.
        /// </value>
        /// <exception cref="System.ArgumentException">
        /// Joint parsing error
        /// or
        /// Joint Type can't be motor. Only Revolute Joint is allowed motorizing.
        /// or
        /// Physic Joint not set
        /// </exception>
        public float MotorTorque
        {
            // Torque is read only from a revolute joint; a prismatic joint, though it has a motor,
            // reads as 0 here.
            get
            {
                if (this.PhysicJoint != null)
                {
                    if (this.PhysicJoint is RevoluteJoint)
                    {
                        RevoluteJoint joint = (this.PhysicJoint as RevoluteJoint);
                        if (joint != null)
                        {
                            return joint.MotorTorque;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }

            // Only a revolute joint accepts a torque; a prismatic or any other joint throws, and
            // so does a missing one.
            set
            {
                if (this.PhysicJoint != null)
                {
                    if (this.PhysicJoint is RevoluteJoint)
                    {
                        RevoluteJoint joint = (this.PhysicJoint as RevoluteJoint);
                        if (joint != null)
                        {
                            joint.MotorTorque = value;
                        }
                        else
                        {
                            throw new ArgumentException("Joint parsing error");
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Joint Type can't be motor. Only Revolute Joint is allowed motorizing.");
                    }
                }
                else
                {
                    throw new ArgumentException("Physic Joint not set");
                }
            }
        }

        /// <summary>
        /// Gets the motor maximum torque.
        /// </summary>
        /// <value>
        /// The motor maximum torque.
        /// </value>
        /// <exception cref="System.ArgumentException">
        /// Joint parsing error
        /// or
        /// Joint Type can't be motor. Only Prismatic Joint is allowed motorizing.
        /// or
        /// Physic Joint not set
        /// </exception>
        public float MotorMaxTorque
        {
            // Returns the revolute joint's MaxMotorTorque, the cap on the torque the motor may
            // apply, and 0 for any other kind.
            get
            {
                if (this.PhysicJoint != null)
                {
                    if (this.PhysicJoint is RevoluteJoint)
                    {
                        RevoluteJoint joint = (this.PhysicJoint as RevoluteJoint);
                        if (joint != null)
                        {
                            return joint.MaxMotorTorque;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }

            // Writes MaxMotorTorque on a revolute joint; every other case throws
            // ArgumentException.
            set
            {
                if (this.PhysicJoint != null)
                {
                    if (this.PhysicJoint is RevoluteJoint)
                    {
                        RevoluteJoint joint = (this.PhysicJoint as RevoluteJoint);
                        if (joint != null)
                        {
                            joint.MaxMotorTorque = value;
                        }
                        else
                        {
                            throw new ArgumentException("Joint parsing error");
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Joint Type can't be motor. Only Prismatic Joint is allowed motorizing.");
                    }
                }
                else
                {
                    throw new ArgumentException("Physic Joint not set");
                }
            }
        }

        /// <summary>
        /// Gets or sets the max force of the motor.
        /// </summary>
        /// <value>
        /// The motor max force.
        /// </value>
        /// <exception cref="System.ArgumentException">
        /// </exception>
        public float MaxMotorForce
        {
            // The force cap is the prismatic counterpart of MotorMaxTorque and is read only from a
            // prismatic joint, 0 otherwise.
            get
            {
                if (this.PhysicJoint != null)
                {
                    if (this.PhysicJoint is PrismaticJoint)
                    {
                        PrismaticJoint joint = (this.PhysicJoint as PrismaticJoint);
                        if (joint != null)
                        {
                            return joint.MaxMotorForce;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }

            // Writes MaxMotorForce on a prismatic joint only; a revolute joint throws here and
            // must use MotorMaxTorque instead.
            set
            {
                if (this.PhysicJoint != null)
                {
                    if (this.PhysicJoint is PrismaticJoint)
                    {
                        PrismaticJoint joint = (this.PhysicJoint as PrismaticJoint);
                        if (joint != null)
                        {
                            joint.MaxMotorForce = value;
                        }
                        else
                        {
                            throw new ArgumentException("Joint parsing error");
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Joint Type can't be motor. Only Prismatic Joint is allowed motorizing.");
                    }
                }
                else
                {
                    throw new ArgumentException("Physic Joint not set");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the limit is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c>if the limit is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool LimitEnabled
        {
            // Limits exist on prismatic and revolute joints, so only those two can read as true;
            // every other case returns false.
            get
            {
                if (this.PhysicJoint != null)
                {
                    if (this.PhysicJoint is PrismaticJoint)
                    {
                        PrismaticJoint joint = (this.PhysicJoint as PrismaticJoint);
                        if (joint != null)
                        {
                            return joint.LimitEnabled;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (this.PhysicJoint is RevoluteJoint)
                    {
                        RevoluteJoint joint = (this.PhysicJoint as RevoluteJoint);
                        if (joint != null)
                        {
                            return joint.LimitEnabled;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            // Enables or disables the limit on a prismatic or revolute joint; LowerLimit and
            // UpperLimit only take effect while this is on.
            set
            {
                if (this.PhysicJoint != null)
                {
                    if (this.PhysicJoint is PrismaticJoint)
                    {
                        PrismaticJoint joint = (this.PhysicJoint as PrismaticJoint);
                        if (joint != null)
                        {
                            joint.LimitEnabled = value;
                        }
                        else
                        {
                            throw new ArgumentException("Joint parsing error");
                        }
                    }
                    else if (this.PhysicJoint is RevoluteJoint)
                    {
                        RevoluteJoint joint = (this.PhysicJoint as RevoluteJoint);
                        if (joint != null)
                        {
                            joint.LimitEnabled = value;
                        }
                        else
                        {
                            throw new ArgumentException("Joint parsing error");
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Joint Type can't be limited. Only Prismatic Joint and Revolute Joint is allowed limits.");
                    }
                }
                else
                {
                    throw new ArgumentException("Physic Joint not set");
                }
            }
        }

        /// <summary>
        /// Gets or sets the lower limit of limits after joint enabled limits.
        /// </summary>
        /// <value>
        /// The lower limit.
        /// </value>
        /// <exception cref="System.ArgumentException">
        /// </exception>
        public float LowerLimit
        {
            // The limits are passed to and from Farseer without unit conversion; for a revolute
            // joint Farseer reads them as angles, for a prismatic joint as a translation along the
            // axis.
            get
            {
                if (this.PhysicJoint != null)
                {
                    if (this.PhysicJoint is PrismaticJoint)
                    {
                        PrismaticJoint joint = (this.PhysicJoint as PrismaticJoint);
                        if (joint != null)
                        {
                            return joint.LowerLimit;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else if (this.PhysicJoint is RevoluteJoint)
                    {
                        RevoluteJoint joint = (this.PhysicJoint as RevoluteJoint);
                        if (joint != null)
                        {
                            return joint.LowerLimit;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }

            // Sets the lower bound on a prismatic or revolute joint; other kinds and a missing
            // joint throw ArgumentException.
            set
            {
                if (this.PhysicJoint != null)
                {
                    if (this.PhysicJoint is PrismaticJoint)
                    {
                        PrismaticJoint joint = (this.PhysicJoint as PrismaticJoint);
                        if (joint != null)
                        {
                            joint.LowerLimit = value;
                        }
                        else
                        {
                            throw new ArgumentException("Joint parsing error");
                        }
                    }
                    else if (this.PhysicJoint is RevoluteJoint)
                    {
                        RevoluteJoint joint = (this.PhysicJoint as RevoluteJoint);
                        if (joint != null)
                        {
                            joint.LowerLimit = value;
                        }
                        else
                        {
                            throw new ArgumentException("Joint parsing error");
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Joint Type can't be limited. Only Prismatic and Revolute Joint is allowed limits.");
                    }
                }
                else
                {
                    throw new ArgumentException("Physic Joint not set");
                }
            }
        }

        /// <summary>
        /// Gets or sets the upper limit of limits after joint enabled limits.
        /// </summary>
        /// <value>
        /// The upper limit.
        /// </value>
        /// <exception cref="System.ArgumentException">
        /// Joint parsing error
        /// or
        /// Joint Type can't be limited. Only Prismatic and Revolute Joint are allowed limits.
        /// or
        /// Physic Joint not set.
        /// </exception>
        public float UpperLimit
        {
            // Reads the upper bound the same way as LowerLimit, returning 0 when the joint has no
            // limits.
            get
            {
                if (this.PhysicJoint != null)
                {
                    if (this.PhysicJoint is PrismaticJoint)
                    {
                        PrismaticJoint joint = (this.PhysicJoint as PrismaticJoint);
                        if (joint != null)
                        {
                            return joint.UpperLimit;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else if (this.PhysicJoint is RevoluteJoint)
                    {
                        RevoluteJoint joint = (this.PhysicJoint as RevoluteJoint);
                        if (joint != null)
                        {
                            return joint.UpperLimit;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }

            // Sets the upper bound on a prismatic or revolute joint; nothing here checks it
            // against LowerLimit.
            set
            {
                if (this.PhysicJoint != null)
                {
                    if (this.PhysicJoint is PrismaticJoint)
                    {
                        PrismaticJoint joint = (this.PhysicJoint as PrismaticJoint);
                        if (joint != null)
                        {
                            joint.UpperLimit = value;
                        }
                        else
                        {
                            throw new ArgumentException("Joint parsing error");
                        }
                    }
                    else if (this.PhysicJoint is RevoluteJoint)
                    {
                        RevoluteJoint joint = (this.PhysicJoint as RevoluteJoint);
                        if (joint != null)
                        {
                            joint.UpperLimit = value;
                        }
                        else
                        {
                            throw new ArgumentException("Joint parsing error");
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Joint Type can't be limited. Only Prismatic and Revolute Joint are allowed limits.");
                    }
                }
                else
                {
                    throw new ArgumentException("Physic Joint not set");
                }
            }
        }

        /// <summary>
        /// Gets or sets the length of a distance joint.
        /// </summary>
        /// <value>
        /// The length.
        /// </value>
        /// <exception cref="System.ArgumentException">
        /// </exception>
        public float Length
        {
            // Only a distance joint has a length; every other kind, and a missing joint, read as
            // 0.
            get
            {
                if (this.PhysicJoint != null)
                {
                    if (this.PhysicJoint is DistanceJoint)
                    {
                        DistanceJoint joint = (this.PhysicJoint as DistanceJoint);
                        if (joint != null)
                        {
                            return joint.Length;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }

            // Writes the new length to a distance joint and throws for every other case.
            set
            {
                if (this.PhysicJoint != null)
                {
                    if (this.PhysicJoint is DistanceJoint)
                    {
                        DistanceJoint joint = (this.PhysicJoint as DistanceJoint);
                        if (joint != null)
                        {
                            joint.Length = value;
                            // Both bodies are woken after the change so that resting bodies move
                            // to the new length at once instead of waiting to be disturbed.
                            joint.BodyA.Awake = true;
                            joint.BodyB.Awake = true;
                        }
                        else
                        {
                            throw new ArgumentException("Joint parsing error");
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Joint Type can't use lenght. Only Distance Joint is allowed to use lenght.");
                    }
                }
                else
                {
                    throw new ArgumentException("Physic Joint not set");
                }
            }
        }

        /// <summary>
        /// Physics the joint broke.
        /// </summary>
        /// <param name="joint">The joint.</param>
        /// <param name="jointError">The joint error.</param>
        private void PhysicJointBroke(FarseerPhysics.Dynamics.Joints.Joint joint, float jointError)
        {
            // Forwards Farseer's Broke event to OnBroke, passing this wrapper in place of the
            // Farseer joint along with the error value; with no subscribers the break goes
            // unreported.
            if (this.OnBroke != null)
            {
                this.OnBroke(this, jointError);
            }
        }
    }
}
