using System;
using Box2D;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Box2D
{
    /// <summary>
    /// Box2D wheel joint representation.
    /// </summary>
    public class Box2DWheelJoint : Box2DJoint<b2WheelJoint, WheelJointDef2D, b2WheelJointDef>, IWheelJoint2D
    {
        /// <summary>
        /// Gets or sets the spring frequency (Hz). 
        /// </summary>
        /// <value>The spring frequency.</value>
        public float SpringFrequencyHz
        {
            get
            {
                return this.def.FrequencyHz;
            }

            set
            {
                // The definition is always updated so the value survives until the joint is
                // created; the live joint is updated only once it exists.
                this.def.FrequencyHz = value;
                if (this.Joint != null)
                {
                    this.Joint.SetSpringFrequencyHz(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the spring damping ratio.
        /// </summary>
        /// <value>The spring damping ratio.</value>
        public float SpringDampingRatio
        {
            get
            {
                return this.def.DampingRatio;
            }

            set
            {
                this.def.DampingRatio = value;
                if (this.Joint != null)
                {
                    this.Joint.SetSpringDampingRatio(value);
                }
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether motor is enabled.
        /// </summary>
        /// <value>The enable motor flag.</value>
        public bool EnableMotor
        {
            get
            {
                return this.def.MotorDef.EnableMotor;
            }

            set
            {
                this.def.MotorDef.EnableMotor = value;
                if (this.Joint != null)
                {
                    this.Joint.EnableMotor(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the motor speed.
        /// </summary>
        /// <value>The motor speed.</value>
        public float MotorSpeed
        {
            get
            {
                return this.def.MotorDef.MotorSpeed;
            }

            set
            {
                this.def.MotorDef.MotorSpeed = value;
                if (this.Joint != null)
                {
                    this.Joint.SetMotorSpeed(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum motor torque, usually in N-m.
        /// </summary>
        /// <value>The maximum motor torque.</value>
        public float MaxMotorTorque
        {
            get
            {
                return this.def.MotorDef.MaxMotorTorque;
            }

            set
            {
                this.def.MotorDef.MaxMotorTorque = value;
                if (this.Joint != null)
                {
                    this.Joint.SetMaxMotorTorque(value);
                }
            }
        }

        /// <summary>
        /// Gets the current joint translation, usually in meters.
        /// </summary>
        /// <value>The joint translation.</value>
        public float JointTranslation
        {
            get
            {
                // Before the joint exists this reads 0 rather than failing. The library value is
                // in simulation units and is converted back by the world scale.
                return this.Joint != null ? Box2DConverters.ToWave(this.Joint.GetJointTranslation(), this.simulation.WorldScale) : 0f;
            }
        }

        /// <summary>
        /// Gets the current joint translation speed, usually in meters per second.
        /// </summary>
        /// <value>The joint translation speed.</value>
        public float JointTranslationSpeed
        {
            get
            {
                // Scaled like the translation, since the speed is a distance per second; 0 while
                // no joint exists.
                return this.Joint != null ? Box2DConverters.ToWave(this.Joint.GetJointSpeed(), this.simulation.WorldScale) : 0f;
            }
        }

        /// <summary>
        /// Gets the motor torque, usually in N-m.
        /// </summary>
        /// <value>The motor torque.</value>
        public float MotorTorque
        {
            get
            {
                // The library works out torque from the last impulse, so it needs the inverse of
                // the last step length; with a 1/60 s step that is 60.
                return this.Joint != null ? this.Joint.GetMotorTorque(this.simulation.InvLastStep) : 0f;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Box2DWheelJoint" /> class.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        /// <param name="def">The joint definition.</param>
        public Box2DWheelJoint(Box2DSimulation simulation, WheelJointDef2D def)
            : base(simulation, def)
        {
        }

        /// <summary>
        /// Copies the stored settings into the library definition when the joint is created;
        /// changes made before that point only take effect through this method.
        /// </summary>
        protected override void FillJointDefinition(b2WheelJointDef b2Def)
        {
            base.FillJointDefinition(b2Def);

            b2Def.dampingRatio = this.def.DampingRatio;
            b2Def.frequencyHz = this.def.FrequencyHz;

            // The axis is a unit vector at the negated angle, so the angle direction flips between
            // engine and library; an angle of 0 gives (1, 0).
            b2Def.localAxisA = new b2Vec2((float)Math.Cos(-def.AxisAngle), (float)Math.Sin(-def.AxisAngle));            

            b2Def.enableMotor = def.MotorDef.EnableMotor;
            b2Def.motorSpeed = def.MotorDef.MotorSpeed;
            b2Def.maxMotorTorque = def.MotorDef.MaxMotorTorque;

            // Anchors are positions, so they are scaled into simulation units; spring and motor
            // values are passed through unscaled.
            b2Def.localAnchorA = Box2DConverters.ToBox2D(def.LocalAnchorA, simulation.WorldScale);
            b2Def.localAnchorB = Box2DConverters.ToBox2D(def.LocalAnchorB, simulation.WorldScale);
        }
    }
}
