/*
 * A box shape with width, height, center and angle properties. One SetShape overload sets the size
 * alone, and the other sets all four together.
 */
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics2D
{
    public interface IBoxColliderShape2D : IColliderShape2D
    {
        float Width { get; set; }

        float Height { get; set; }

        Vector2 Center { get; set; }

        float Angle { get; set; }

        void SetShape(float width, float height);

        void SetShape(float width, float height, Vector2 center, float angle);
    }
}
