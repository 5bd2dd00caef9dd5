/*
 * Adds no behavior of its own. Everything comes from the generic 6DOF base, specialized with
 * Bullet's plain Generic6DofConstraint.
 */
using BulletSharp;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;


namespace WaveEngine.Bullet
{
    public class BulletGeneric6DofJoint3D : BulletAbstractGeneric6DofJoint3D<Generic6DofConstraint, Generic6DofJointDef3D, IGeneric6DofJoint3D>, IGeneric6DofJoint3D
    {
        public BulletGeneric6DofJoint3D(BulletSimulation3D simulation, Generic6DofJointDef3D def) : base(simulation, def)
        {
        }
    }
}
