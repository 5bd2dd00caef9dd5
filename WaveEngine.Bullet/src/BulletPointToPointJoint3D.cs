/*
 * Wraps Bullet's point-to-point constraint, which ties a pivot on body A either to a pivot on body
 * B or to a fixed point in the world. The anchor properties read and write the native pivots
 * directly.
 */
using BulletSharp;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;


namespace WaveEngine.Bullet
{
    public class BulletPointToPointJoint3D : BulletJoint3D<Point2PointConstraint, PointToPointJointDef3D>, IPointToPointJoint3D
    {
        public Vector3 LocalAnchorA
        {
            get => this.joint.PivotInA;
            set => this.joint.PivotInA = value;
        }

        public Vector3 LocalAnchorB
        {
            get => this.joint.PivotInB;
            set => this.joint.PivotInB = value;
        }

        public BulletPointToPointJoint3D(BulletSimulation3D simulation, PointToPointJointDef3D def) : base(simulation, def)
        {
        }

        /// <summary>
        /// A single-body definition passes only PivotInA, pinning body A to the world; otherwise
        /// both pivots are used. BodyA must be a BulletRigidBody3D, or bodyA.Body throws.
        /// </summary>
        protected override Point2PointConstraint CreateJoint()
        {
            Point2PointConstraint constraint;
            BulletRigidBody3D bodyA = this.def.BodyA as BulletRigidBody3D;
            BulletRigidBody3D bodyB = this.def.BodyB as BulletRigidBody3D;
            if (bodyB == null)
            {
                constraint = new Point2PointConstraint(
                   bodyA.Body,
                   def.PivotInA);
            }
            else
            {
                constraint = new Point2PointConstraint(
                    bodyA.Body,
                    bodyB.Body,
                    def.PivotInA,
                    def.PivotInB);
            }

            return constraint;
        }
    }
}
