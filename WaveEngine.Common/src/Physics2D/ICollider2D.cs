/*
 * A 2D collider that joins a shape to a rigid body and raises BeginCollision and EndCollision with
 * contact details. Density, friction, sensor mode and restitution are settable, GroupIndex,
 * CollisionCategories and MaskBits hold filter data, and ComputeDistance returns distance and
 * normal through out parameters.
 */
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics2D
{
    public interface ICollider2D
    {
        event ContactDelegate BeginCollision;

        event ContactDelegate EndCollision;

        float Density { get; set; }

        float Friction { get; set; }

        bool IsSensor { get; set; }

        float Restitution { get; set; }

        IColliderShape2D Shape { get; }

        IRigidBody2D RigidBody { get; }

        object UserData { get; set; }

        object InternalCollider { get; }

        short GroupIndex { get; set; }

        ColliderCategory2D CollisionCategories { get; set; }

        ColliderCategory2D MaskBits { get; set; }

        void ComputeDistance(ref Vector2 point, ref Vector2 shapePosition, float shapeAngle, out float distance, out Vector2 normal);
    }
}
