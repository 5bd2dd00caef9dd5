/*
 * Builds a ghost body's Bullet object: a PairCachingGhostObject taking friction, restitution,
 * shape and pose from the definition and the current collider.
 */
using BulletSharp;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    /// <summary>
    /// BulletSharp ghost body.
    /// </summary>
    public sealed class BulletGhostBody3D : BulletPhysicBody3D, IGhostBody3D
    {
        /// <summary>
        /// Internal body object.
        /// </summary>
        internal PairCachingGhostObject Body = null;

        public BulletGhostBody3D(BulletSimulation3D simulation3D, GhostBodyDef3D bodyDef)
            : base(simulation3D, bodyDef)
        {
        }

        protected override void InstantiateCollisionObject(PhysicBodyDef3D bodyDef)
        {
            // This runs from the base constructor, after the Body field initializer has already
            // run, so this assignment stands.
            this.Body = new PairCachingGhostObject()
            {
                Friction = bodyDef.Friction,
                RollingFriction = bodyDef.RollingFriction,
                Restitution = bodyDef.Restitution,
                UserObject = this,
                CollisionShape = this.collider.InternalShape,
                WorldTransform = Matrix.CreateFromTRS(bodyDef.Position, bodyDef.Orientation, Vector3.One) * bodyDef.CenterOfMassOffset
            };

            // The base class works through physicBody, while Body keeps the typed reference that
            // the character controller uses.
            this.physicBody = this.Body;
        }
    }
}
