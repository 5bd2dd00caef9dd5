/*
 * Wraps Bullet's spring-enabled 6DOF constraint. The shared 6DOF base supplies the common joint
 * handling, and this class adds per-axis spring control and builds the native constraint from the
 * definition. Each spring setter uses a null-conditional call, so it silently does nothing when no
 * native joint exists.
 */
using BulletSharp;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;


namespace WaveEngine.Bullet
{
    public class BulletGeneric6DofSpringJoint3D : BulletAbstractGeneric6DofJoint3D<Generic6DofSpringConstraint, Generic6DofSpringJointDef3D, IGeneric6DofSpringJoint3D>, IGeneric6DofSpringJoint3D
    {
        public BulletGeneric6DofSpringJoint3D(BulletSimulation3D simulation, Generic6DofSpringJointDef3D def) : base(simulation, def)
        {
        }

        /// <summary>
        /// The DOFType value is cast to int and passed as Bullet's axis index, so the enum's
        /// numeric order must match the constraint's DOF indexing.
        /// </summary>
        public void EnableSpring(WaveEngine.Common.Physics3D.DOFType index, bool isEnabled)
        {
            this.joint?.EnableSpring((int)index, isEnabled);
        }

        public void SetStiffness(WaveEngine.Common.Physics3D.DOFType index, float stiffness)
        {
            this.joint?.SetStiffness((int)index, stiffness);
        }

        public void SetDamping(WaveEngine.Common.Physics3D.DOFType index, float damping)
        {
            this.joint?.SetDamping((int)index, damping);
        }

        public void SetEquilibriumPoint(WaveEngine.Common.Physics3D.DOFType index, float equilibriumPoint)
        {
            this.joint?.SetEquilibriumPoint((int)index, equilibriumPoint);
        }

        /// <summary>
        /// With no second Bullet rigid body, the constraint holds body A alone using only AFrame;
        /// otherwise both bodies and frames are used. BodyA must be a BulletRigidBody3D, or
        /// bodyA.Body throws. The trailing false is Bullet's reference-frame flag.
        /// </summary>
        protected override Generic6DofSpringConstraint CreateJoint()
        {
            Generic6DofSpringConstraint constraint = null;
            BulletRigidBody3D bodyA = this.def.BodyA as BulletRigidBody3D;
            BulletRigidBody3D bodyB = this.def.BodyB as BulletRigidBody3D;
            if (bodyB == null)
            {
                constraint = new Generic6DofSpringConstraint(
                    bodyA.Body,
                    base.def.AFrame,
                    false);
            }
            else
            {
                constraint = new Generic6DofSpringConstraint(
                    bodyA.Body,
                    bodyB.Body,
                    base.def.AFrame,
                    base.def.BFrame,
                    false);
            }

            return constraint;
        }
    }

}
