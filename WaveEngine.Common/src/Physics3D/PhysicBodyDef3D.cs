/*
 * Definition objects for 3D physic bodies: PhysicBodyDef3D carries the settings every body kind
 * shares, each as a public field with a default. The generic subclass, and the empty static and
 * ghost definitions built on it, only bind a definition to an IPhysicBody3D interface.
 */
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics3D
{
    public class StaticBodyDef3D : PhysicBodyDef3D<IStaticBody3D>
    {
    }

    public class GhostBodyDef3D : PhysicBodyDef3D<IGhostBody3D>
    {
    }

    public class PhysicBodyDef3D<T> : PhysicBodyDef3D
        where T : IPhysicBody3D
    {
    }

    public class PhysicBodyDef3D
    {
        public Vector3 Position = Vector3.Zero;

        public Quaternion Orientation = Quaternion.Identity;

        public CollisionCategory3D CollisionCategories = CollisionCategory3D.Cat1;

        /// <summary>
        /// Starts at All, while CollisionCategories starts at Cat1 only.
        /// </summary>
        public CollisionCategory3D MaskBits = CollisionCategory3D.All;

        public Matrix CenterOfMassOffset = Matrix.Identity;

        public float Friction = 0.5f;

        public float RollingFriction;

        public float Restitution;

        public float CcdMotionThreshold;

        public float CcdSweptSphereRadius = 0.2f;

        public ICollisionInfoStore3D CollisionStore;

        public object UserData = null;

        public bool IsSensor = false;
    }
}
