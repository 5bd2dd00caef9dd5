using System;
using Box2D;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Box2D
{
    /// <summary>
    /// Box2D prismatic joint representation.
    /// </summary>
    public class Box2DPrismaticJoint : Box2DJoint<b2PrismaticJoint, PrismaticJointDef2D, b2PrismaticJointDef>, IPrismaticJoint2D
    {
        /// <summary>
        /// Gets the reference angle.
        /// </summary>
        /// <value>The reference angle.</value>
        public float ReferenceAngle
        {
            get
            {
                return this.def.ReferenceAngle;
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
        /// Gets or sets the maximum motor force, usually in N.
        /// </summary>
        /// <value>The maximum motor force.</value>
        public float MaxMotorForce
        {
            get
            {
                // The maximum force is kept in the motor definition's MaxMotorTorque field, which
                // both wheel and prismatic joints share.
                return this.def.MotorDef.MaxMotorTorque;
            }

            set
            {
                this.def.MotorDef.MaxMotorTorque = value;
                if (this.Joint != null)
                {
                    this.Joint.SetMaxMotorForce(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether limits are enabled.
        /// </summary>
        /// <value>The enable limits flag.</value>
        public bool EnableLimits
        {
            get
            {
                return this.def.TranslationLimitsDef.EnableLimits;
            }

            set
            {
                // Changing the flag keeps the stored limits; they apply once limits are enabled.
                this.def.TranslationLimitsDef.EnableLimits = value;                
                if (this.Joint != null)
                {
                    this.Joint.EnableLimit(value);
                }
            }
        }
        
        /// <summary>
        /// Gets the lower limit.
        /// </summary>
        /// <value>The lower limit.</value>
        public float LowerLimit
        {
            // Read-only; limits change only through SetLimits, which checks their order.
            get
            {
                return this.def.TranslationLimitsDef.LowerLimit;
            }
        }

        /// <summary>
        /// Gets the upper limit.
        /// </summary>
        /// <value>The upper limit.</value>
        public float UpperLimit
        {
            get
            {
                return this.def.TranslationLimitsDef.UpperLimit;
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
                // Returns 0 while no joint exists; otherwise converts the library value back to
                // engine units by the world scale.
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
                return this.Joint != null ? Box2DConverters.ToWave(this.Joint.GetJointSpeed(), this.simulation.WorldScale) : 0f;
            }
        }

        /// <summary>
        /// Gets the motor force, usually in N.
        /// </summary>
        /// <value>The motor force.</value>
        public float MotorForce
        {
            get
            {
                // Force comes from the last impulse times the inverse step length, so a 1/60 s
                // step gives a factor of 60; 0 while no joint exists.
                return this.Joint != null ? this.Joint.GetMotorForce(this.simulation.InvLastStep) : 0f;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Box2DPrismaticJoint" /> class.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        /// <param name="def">The definition.</param>
        public Box2DPrismaticJoint(Box2DSimulation simulation, PrismaticJointDef2D def)
            : base(simulation, def)
        {
        }

        /// <summary>
        /// Copies the stored settings into the library definition when the joint is created.
        /// </summary>
        protected override void FillJointDefinition(b2PrismaticJointDef b2Def)
        {
            base.FillJointDefinition(b2Def);

            b2Def.referenceAngle = this.def.ReferenceAngle;

            // The slide axis uses the negated angle, so an angle of 0 slides along (1, 0).
            b2Def.localAxisA = new b2Vec2((float)Math.Cos(-def.AxisAngle), (float)Math.Sin(-def.AxisAngle));
            b2Def.enableLimit = def.TranslationLimitsDef.EnableLimits;
            // Translation limits are converted by the world scale, like the anchors
            // below.
            b2Def.lowerTranslation = Box2DConverters.ToBox2D(def.TranslationLimitsDef.LowerLimit, simulation.WorldScale);
            b2Def.upperTranslation = Box2DConverters.ToBox2D(def.TranslationLimitsDef.UpperLimit, simulation.WorldScale);

            b2Def.enableMotor = def.MotorDef.EnableMotor;
            b2Def.motorSpeed = def.MotorDef.MotorSpeed;
            // The library takes a force here, read from the shared MaxMotorTorque field.
            b2Def.maxMotorForce = def.MotorDef.MaxMotorTorque;

            b2Def.localAnchorA = Box2DConverters.ToBox2D(def.LocalAnchorA, simulation.WorldScale);
            b2Def.localAnchorB = Box2DConverters.ToBox2D(def.LocalAnchorB, simulation.WorldScale);
        }

        /// <summary>
        /// Sets the limits.
        /// </summary>
        /// <param name="lower">The lower.</param>
        /// <param name="upper">The upper.</param>
        /// <exception cref="System.ArgumentException">lower &gt;= upper</exception>
        public void SetLimits(float lower, float upper)
        {
            // Equal bounds are rejected too, so the range always has width; nothing is stored when
            // the check fails.
            if (lower >= upper)
            {
                throw new ArgumentException("lower >= upper");
            }

            // The definition is updated before the live joint so a later rebuild keeps the same
            // limits.
            this.def.TranslationLimitsDef.LowerLimit = lower;
            this.def.TranslationLimitsDef.UpperLimit = upper;

            if (this.Joint != null)
            {
                this.Joint.SetLimits(Box2DConverters.ToBox2D(lower, this.simulation.WorldScale), Box2DConverters.ToBox2D(upper, this.simulation.WorldScale));
            }
        }
    }
}
