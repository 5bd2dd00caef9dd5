/*
 * A circle whose SetShape sets radius and position together, with Radius inherited from
 * IColliderShape2D.
 */
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics2D
{
    public interface ICircleColliderShape2D : IColliderShape2D
    {
        Vector2 Position { get; set; }

        void SetShape(float radius, Vector2 position);
    }
}
