using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics2D
{
    /// <summary>
    /// Settings of a rigid body; the defaults are the physics engine's: a static body that is
    /// active, awake, may sleep and has full gravity.
    /// </summary>
    public class RigidBodyDef2D
    {
        public RigidBodyType2D Type;

        public Vector2 Position;

        public float Angle;

        public Vector2 LinearVelocity;

        public float AngularVelocity;

        public float LinearDamping;

        public float AngularDamping;

        public bool AllowSleep = true;

        public bool Awake = true;

        public bool FixedRotation;

        public bool Bullet;

        public bool Active = true;

        public float GravityScale = 1f;

        public object UserData;
    }
}
