/*
 * Wraps one BEPUphysics constraint between two bodies. The constructor checks both bodies and the
 * number of vectors required by the joint type, builds the matching BEPU joint, stores it in
 * PhysicJoint (ball-socket and distance joints) or PhysicSolverGroup (all other joints), and adds
 * it to the simulation's space. The motorized grab spring builds no two-body joint: it attaches a
 * linear and an angular single-entity motor to BodyA. The motor properties keep their value in a
 * private field and also push it into the live joint, but only when PhysicSolverGroup holds a
 * joint type that has that setting.
 */
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Constraints.SingleEntity;
using BEPUphysics.Constraints.SolverGroups;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.MathExtensions;
using System;
using WaveEngine.Common.Math;

namespace WaveEngine.Physics
{
    /// <summary>
    /// Physic 3D joint
    /// </summary>
    public class PhysicsJoint3D
    {
        /// <summary>
        /// Cached motor settings. The getters return these fields, not the joint's live values, so
        /// a getter gives back the last value assigned even when the current joint type ignored it.
        /// </summary>
        private bool isMotorEnabled;
        private float motorVelocity;
        private float motorMaxForce;
        private float motorDamping;
        private float motorStiffness;
        private Vector3 motorServoAxis;
        private float motorServoGoal;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is motor enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is motor enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsMotorEnabled
        {
            get
            {
                return this.isMotorEnabled;
            }

            set
            {
                this.isMotorEnabled = value;

                // Check for Joints with motors
                if (this.PhysicSolverGroup != null)
                {
                    // Only revolute and line slider joints carry a motor. For every other joint
                    // type, including the grab spring whose PhysicSolverGroup stays null, the flag
                    // is stored but changes nothing in the simulation.
                    if (this.PhysicSolverGroup is RevoluteJoint)
                    {
                        var revoluteJoint = this.PhysicSolverGroup as RevoluteJoint;
                        revoluteJoint.Motor.IsActive = value;
                    }
                    else if (this.PhysicSolverGroup is LineSliderJoint)
                    {
                        var prismaticJoint = this.PhysicSolverGroup as LineSliderJoint;
                        prismaticJoint.Motor.IsActive = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the motor velocity (only revolute joint)
        /// </summary>
        public float MotorVelocity
        {
            get
            {
                return this.motorVelocity;
            }

            set
            {
                this.motorVelocity = value;
                if (this.PhysicSolverGroup != null)
                {
                    // The goal velocity reaches only a revolute joint's velocity motor. On a line
                    // slider, which runs as a servo, the value is only cached.
                    var revoluteJoint = this.PhysicSolverGroup as RevoluteJoint;
                    if (revoluteJoint != null)
                    {
                        revoluteJoint.Motor.Settings.VelocityMotor.GoalVelocity = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum force of the motor (for revolute and floating slider joints)
        /// </summary>
        public float MotorMaxForce
        {
            get
            {
                return this.motorMaxForce;
            }

            set
            {
                this.motorMaxForce = value;
                if (this.PhysicSolverGroup != null)
                {
                    // Both motorized joint types expose MaximumForce in the same place, so the
                    // same number caps the motor force of either joint.
                    if (this.PhysicSolverGroup is RevoluteJoint)
                    {
                        var revoluteJoint = this.PhysicSolverGroup as RevoluteJoint;
                        revoluteJoint.Motor.Settings.MaximumForce = value;
                    }
                    else if (this.PhysicSolverGroup is LineSliderJoint)
                    {
                        var prismaticJoint = this.PhysicSolverGroup as LineSliderJoint;
                        prismaticJoint.Motor.Settings.MaximumForce = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the motor damping (for revolute and line slider joints)
        /// </summary>
        public float MotorDamping
        {
            get
            {
                return this.motorDamping;
            }

            set
            {
                this.motorDamping = value;
                if (this.PhysicSolverGroup != null)
                {
                    // One number drives two different settings: the softness of the revolute
                    // velocity motor, or the damping constant of the line slider's servo spring.
                    // The same value therefore gives different behavior depending on JointType.
                    if (this.PhysicSolverGroup is RevoluteJoint)
                    {
                        var revoluteJoint = this.PhysicSolverGroup as RevoluteJoint;
                        revoluteJoint.Motor.Settings.VelocityMotor.Softness = value;
                    }
                    else if (this.PhysicSolverGroup is LineSliderJoint)
                    {
                        var prismaticJoint = this.PhysicSolverGroup as LineSliderJoint;
                        prismaticJoint.Motor.Settings.Servo.SpringSettings.DampingConstant = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the motor servo axis (for a floating slider joint)
        /// </summary>
        public Vector3 MotorServoAxis
        {
            get
            {
                return this.motorServoAxis;
            }

            set
            {
                this.motorServoAxis = value;
                if (this.PhysicSolverGroup != null)
                {
                    // Sets the axis along which the line slider's servo motor acts. Other joint
                    // types only keep the cached vector.
                    if (this.PhysicSolverGroup is LineSliderJoint)
                    {
                        var prismaticJoint = this.PhysicSolverGroup as LineSliderJoint;
                        prismaticJoint.Motor.Axis = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the motor stiffness (for a floating slider joint)
        /// </summary>
        public float MotorStiffness
        {
            get
            {
                return this.motorStiffness;
            }

            set
            {
                this.motorStiffness = value;
                if (this.PhysicSolverGroup != null)
                {
                    // The stiffness of the servo spring pulls the line slider toward
                    // MotorServoGoal. Revolute joints do not use this setting.
                    if (this.PhysicSolverGroup is LineSliderJoint)
                    {
                        var prismaticJoint = this.PhysicSolverGroup as LineSliderJoint;
                        prismaticJoint.Motor.Settings.Servo.SpringSettings.StiffnessConstant = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the motor servo goal (for a floating slider joint)
        /// </summary>
        public float MotorServoGoal
        {
            get
            {
                return this.motorServoGoal;
            }

            set
            {
                this.motorServoGoal = value;
                if (this.PhysicSolverGroup != null)
                {
                    // The constructor puts the line slider motor in servomechanism mode, so this
                    // goal is a target the motor drives toward, not a velocity.
                    if (this.PhysicSolverGroup is LineSliderJoint)
                    {
                        var prismaticJoint = this.PhysicSolverGroup as LineSliderJoint;
                        prismaticJoint.Motor.Settings.Servo.Goal = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the body A.
        /// </summary>
        /// <value>
        /// The body A.
        /// </value>
        public PhysicsBody3D BodyA { get; private set; }

        /// <summary>
        /// Gets the body B.
        /// </summary>
        /// <value>
        /// The body B.
        /// </value>
        public PhysicsBody3D BodyB { get; private set; }

        /// <summary>
        /// Gets the type of the joint.
        /// </summary>
        /// <value>
        /// The type of the joint.
        /// </value>
        public JointType3D JointType { get; private set; }

        /// <summary>
        /// Gets or sets the physic joint.
        /// </summary>
        /// <value>
        /// The physic joint.
        /// </value>
        internal BEPUphysics.Constraints.TwoEntity.Joints.Joint PhysicJoint { get; set; }

        /// <summary>
        /// Gets or sets the physic solver group.
        /// </summary>
        /// <value>
        /// The physic solver group.
        /// </value>
        internal BEPUphysics.Constraints.SolverGroups.SolverGroup PhysicSolverGroup { get; set; }

        /// <summary>
        /// Gets or sets the linear motor.
        /// </summary>
        /// <value>
        /// The linear motor.
        /// </value>
        internal SingleEntityLinearMotor LinearMotor { get; set; }

        /// <summary>
        /// Gets or sets the angular motor.
        /// </summary>
        /// <value>
        /// The angular motor.
        /// </value>
        internal SingleEntityAngularMotor AngularMotor { get; set; }

        /// <summary>
        /// Gets or sets the grab location for Motorized joint.
        /// </summary>
        /// <value>
        /// The grab location.
        /// </value>
        public Vector3 GrabLocation 
        { 
            get
            {
                // Only the MotorizedGrabSpring case creates both motors. For every other joint
                // type the getter returns Vector3.Zero and the setter does nothing.
                if (this.LinearMotor != null && this.AngularMotor != null)
                {
                    return this.LinearMotor.Settings.Servo.Goal;
                }

                return Vector3.Zero;
            }

            set
            {
                if (this.LinearMotor != null && this.AngularMotor != null && this.BodyA != null)
                {
                    Vector3 grabLocation = value;
                    // Moves the world point into BodyA's local frame, using its current position
                    // and the conjugate of its orientation, which is the inverse for a unit
                    // quaternion. It then maps the point back to world space with the interpolated
                    // orientation and position. Example: body at (1,0,0) with identity
                    // orientation, grab at (3,0,0), gives local (2,0,0). With interpolated states
                    // equal to the current ones, the goal is (3,0,0) again. The result differs
                    // from the input only when the interpolated state differs from the current
                    // one.
                    Vector3 localGrabPoint = Vector3.Transform(grabLocation - this.BodyA.Position, Quaternion.Conjugate(this.BodyA.Orientation));
                    Vector3 rotatedLocalGrabPoint = Matrix3X3.Transform(localGrabPoint, this.BodyA.PhysicsEntity.BufferedStates.InterpolatedStates.OrientationMatrix);
                    var realGrabPoint = rotatedLocalGrabPoint + this.BodyA.PhysicsEntity.BufferedStates.InterpolatedStates.Position;
                    this.LinearMotor.Settings.Servo.Goal = realGrabPoint;
                    // The angular goal is BodyA's present orientation, so the angular motor holds
                    // the body at the rotation it has when the grab point is set.
                    this.AngularMotor.Settings.Servo.Goal = this.BodyA.Orientation;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PhysicsJoint3D" /> class.
        /// </summary>
        /// <param name="jointType">Type of the joint.</param>
        /// <param name="bodyA">The body a.</param>
        /// <param name="bodyB">The body b.</param>
        /// <param name="simulation">The simulation.</param>
        /// <param name="parameters">The parameters.</param>
        /// <exception cref="System.ArgumentNullException">
        /// BodyA cannot be null.
        /// or
        /// BodyB cannot be null.
        /// </exception>
        /// <exception cref="System.ArgumentException">Error invalid number of parameters.</exception>
        public PhysicsJoint3D(JointType3D jointType, PhysicsBody3D bodyA, PhysicsBody3D bodyB, Simulation3D simulation, params Vector3[] parameters)
        {
            // Both bodies are checked before any field is assigned, so a failed construction
            // leaves no half-set joint.
            if (bodyA == null)
            {
                throw new ArgumentNullException("BodyA cannot be null.");
            }

            if (bodyB == null)
            {
                throw new ArgumentNullException("BodyB cannot be null.");
            }

            this.JointType = jointType;
            this.BodyA = bodyA;
            this.BodyB = bodyB;

            // Each case first checks that the number of parameters matches its type exactly, and
            // throws ArgumentException before anything is added to the space. A joint type with no
            // case here creates no constraint, adds nothing and throws nothing.
            switch (jointType)
            {
                case JointType3D.Fixed:
                    if (parameters.Length != 0)
                    {
                        throw new ArgumentException("Error invalid number of parameters");
                    }

                    // A weld fixes both the relative position and the relative rotation of the two
                    // bodies, so it takes no extra vectors.
                    var weldJoint = new WeldJoint(bodyA.PhysicsEntity, bodyB.PhysicsEntity);
                    this.PhysicSolverGroup = weldJoint;
                    simulation.Space.Add(weldJoint);
                    break;

                case JointType3D.BallSocket:
                    if (parameters.Length != 1)
                    {
                        throw new ArgumentException("Error invalid number of parameters");
                    }

                    // The single vector is the anchor point shared by both bodies.
                    var balSocketJoint = new BallSocketJoint(bodyA.PhysicsEntity, bodyB.PhysicsEntity, parameters[0]);
                    // Stored in PhysicJoint rather than PhysicSolverGroup, so none of the motor
                    // properties reach this joint.
                    this.PhysicJoint = balSocketJoint;
                    simulation.Space.Add(balSocketJoint);
                    break;

                case JointType3D.Hinge:
                    if (parameters.Length != 2)
                    {
                        throw new ArgumentException("Error invalid number of parameters");
                    }
                    // The first vector is the anchor and the second is the free axis. Because the
                    // joint is kept as PhysicSolverGroup, the motor enable flag, velocity, maximum
                    // force and damping all reach its Motor.
                    var revoluteJoint = new RevoluteJoint(bodyA.PhysicsEntity, bodyB.PhysicsEntity, parameters[0], parameters[1]);
                    this.PhysicSolverGroup = revoluteJoint;
                    simulation.Space.Add(revoluteJoint);
                    break;

                case JointType3D.PointPointDistance:
                    if (parameters.Length != 2)
                    {
                        throw new ArgumentException("Error invalid number of parameters");
                    }

                    // The two vectors are one anchor on each body, and the joint keeps the
                    // distance between them.
                    var distanceJoint = new DistanceJoint(bodyA.PhysicsEntity, bodyB.PhysicsEntity, parameters[0], parameters[1]);
                    // Like the ball-socket joint, this joint is held in PhysicJoint and is outside
                    // the reach of the motor properties.
                    this.PhysicJoint = distanceJoint;
                    simulation.Space.Add(distanceJoint);
                    break;

                case JointType3D.LineSlider:
                    if (parameters.Length != 3)
                    {
                        throw new ArgumentException("Error invalid number of parameters");
                    }

                    // The three vectors are the line anchor, the line direction and the point
                    // anchor. This is the joint type that the servo-axis, stiffness and goal
                    // properties act on.
                    var prismaticJoint = new LineSliderJoint(bodyA.PhysicsEntity, bodyB.PhysicsEntity, parameters[0], parameters[1], parameters[2]);
                    // Switching to servomechanism mode makes the motor's Servo settings (goal,
                    // stiffness, damping) drive the slider's position, which the properties above
                    // write into.
                    prismaticJoint.Motor.Settings.Mode = BEPUphysics.Constraints.TwoEntity.Motors.MotorMode.Servomechanism;
                    this.PhysicSolverGroup = prismaticJoint;
                    simulation.Space.Add(prismaticJoint);
                    break;

                case JointType3D.PlaneSlider:
                    if (parameters.Length != 5)
                    {
                        throw new ArgumentException("Error invalid number of parameters");
                    }

                    // Five vectors in constructor order: the plane anchor, the plane normal, two
                    // in-plane axes and the point anchor.
                    var planeJoint = new PlaneSliderJoint(bodyA.PhysicsEntity, bodyB.PhysicsEntity, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4]);
                    this.PhysicSolverGroup = planeJoint;
                    simulation.Space.Add(planeJoint);
                    break;

                case JointType3D.Prismatic:
                    if (parameters.Length != 3)
                    {
                        throw new ArgumentException("Error invalid number of parameters");
                    }
                    // Despite the similar name, this is BEPU's PrismaticJoint and not a
                    // LineSliderJoint, so the properties that test for LineSliderJoint leave it
                    // unchanged.
                    var prismaticJoint2 = new PrismaticJoint(bodyA.PhysicsEntity, bodyB.PhysicsEntity, parameters[0], parameters[1], parameters[2]);
                    this.PhysicSolverGroup = prismaticJoint2;
                    simulation.Space.Add(prismaticJoint2);
                    break;

                case JointType3D.SwivelHinge:
                    if (parameters.Length != 2)
                    {
                        throw new ArgumentException("Error invalid number of parameters");
                    }
                   
                    // The two vectors are the anchor and the hinge axis.
                    var swivelHingeJoint = new SwivelHingeJoint(bodyA.PhysicsEntity, bodyB.PhysicsEntity, parameters[0], parameters[1]);
                    this.PhysicSolverGroup = swivelHingeJoint;
                    simulation.Space.Add(swivelHingeJoint);
                    break;

                case JointType3D.Universal:
                    if (parameters.Length != 1)
                    {
                        throw new ArgumentException("Error invalid number of parameters");
                    }

                    // The single vector is the anchor point.
                    var universalJoint = new UniversalJoint(bodyA.PhysicsEntity, bodyB.PhysicsEntity, parameters[0]);
                    this.PhysicSolverGroup = universalJoint;
                    simulation.Space.Add(universalJoint);
                    break;

                case JointType3D.MotorizedGrabSpring:
                    // One vector is required here, although this case works only from BodyA's
                    // current state and its mass.
                    if (parameters.Length != 1)
                    {
                        throw new ArgumentException("Error invalid number of parameters");
                    }
                    var linearMotor = new SingleEntityLinearMotor();
                    var angularMotor = new SingleEntityAngularMotor();  
                    linearMotor.Settings.Mode = BEPUphysics.Constraints.TwoEntity.Motors.MotorMode.Servomechanism;
                    this.LinearMotor = linearMotor;
                    this.AngularMotor = angularMotor;
                    // The spring gains scale with BodyA's mass, so bodies of different mass
                    // respond alike. Example: mass 2 gives stiffness 120000, damping 18000,
                    // maximum force 2000, and angular softness 0.1 / 2 = 0.05. Mass is read when
                    // the joint is built, so a later change to BodyA.Mass does not rescale these
                    // gains.
                    this.LinearMotor.Settings.Servo.SpringSettings.StiffnessConstant = 60000.0f * this.BodyA.Mass;
                    this.LinearMotor.Settings.Servo.SpringSettings.DampingConstant = 9000.0f * this.BodyA.Mass;
                    this.LinearMotor.Settings.MaximumForce = 1000 * this.BodyA.Mass;
                    this.AngularMotor.Settings.VelocityMotor.Softness = 0.1f / this.BodyA.Mass;
                    // Both motors act on BodyA alone. BodyB is stored as a property but is not
                    // used by this case.
                    simulation.Space.Add(linearMotor);
                    simulation.Space.Add(angularMotor);
                    this.LinearMotor.Entity = this.BodyA.PhysicsEntity;
                    this.AngularMotor.Entity = this.BodyA.PhysicsEntity;
                    // The motors are switched on right away, so they start pulling as soon as a
                    // GrabLocation is set. Until then the linear servo goal keeps its default
                    // value.
                    this.LinearMotor.IsActive = true;
                    this.AngularMotor.IsActive = true;
                    break;
            }
        }
    }
}
