/*
 * A joint with a settable Target point, maximum force, frequency and damping ratio.
 */
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics2D
{
    public interface IMouseJoint2D : IJoint2D
    {
        Vector2 Target { get; set; }

        float MaxForce { get; set; }

        float FrequencyHz { get; set; }

        float DampingRatio { get; set; }
    }
}
