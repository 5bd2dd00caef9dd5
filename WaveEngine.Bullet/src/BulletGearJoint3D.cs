/*
 * Wraps a native gear constraint behind IGearJoint3D, built in CreateJoint from the definition's
 * two rigid bodies, their axes and the ratio.
 */
using BulletSharp;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    /// <summary>
    /// Gear joint linking the rotation of two bodies about their axes by Ratio.
    /// </summary>
    public class BulletGearJoint3D : BulletJoint3D<GearConstraint, GearJointDef3D>, IGearJoint3D
    {
        /// <summary>
        /// AxisInA maps to the native AxisA; the definition's axes and ratio only seed creation,
        /// and later writes go to the native joint without changing the definition.
        /// </summary>
        public Vector3 AxisInA
        {
            get
            {
                return this.joint.AxisA;
            }

            set
            {
                this.joint.AxisA = value;
            }
        }

        public Vector3 AxisInB
        {
            get
            {
                return this.joint.AxisB;
            }

            set
            {
                this.joint.AxisB = value;
            }
        }


        public float Ratio
        {
            get
            {
                return this.joint.Ratio;
            }

            set
            {
                this.joint.Ratio = value;
            }
        }

        public BulletGearJoint3D(BulletSimulation3D simulation, GearJointDef3D def) : base(simulation, def)
        {
        }

        protected override GearConstraint CreateJoint()
        {
            GearConstraint joint = null;

            // A body counts only if it is a BulletRigidBody3D; bodyA is used without a null check
            // once bodyB exists.
            BulletRigidBody3D bodyA = this.def.BodyA as BulletRigidBody3D;
            BulletRigidBody3D bodyB = this.def.BodyB as BulletRigidBody3D;
            // Needs two rigid bodies; without body B no joint is created and null is returned.
            if (bodyB != null)
            {
                joint = new GearConstraint(bodyA.Body, bodyB.Body, this.def.AxisInA, this.def.AxisInB, this.def.Ratio);
            }

            return joint;
        }
    }
}
