/*
 * Builds a static body's Bullet object: a plain CollisionObject with friction, restitution, the
 * current collider shape, and a unit-scale pose times the center-of-mass offset.
 */
using BulletSharp;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    /// <summary>
    /// BulletSharp rigid body.
    /// </summary>
    public sealed class BulletStaticBody3D : BulletPhysicBody3D, IStaticBody3D
    {
        public BulletStaticBody3D(BulletSimulation3D simulation3D, StaticBodyDef3D bodyDef)
            : base(simulation3D, bodyDef)
        {
        }

        protected override void InstantiateCollisionObject(PhysicBodyDef3D bodyDef)
        {
            // Setting UserObject to this lets contact processing cast a native object back to its
            // engine body.
            this.physicBody = new CollisionObject()
            {
                Friction = bodyDef.Friction,
                RollingFriction = bodyDef.RollingFriction,
                Restitution = bodyDef.Restitution,
                UserObject = this,
                CollisionShape = this.collider.InternalShape,
                WorldTransform = Matrix.CreateFromTRS(bodyDef.Position, bodyDef.Orientation, Vector3.One) * bodyDef.CenterOfMassOffset
            };
        }
    }
}
