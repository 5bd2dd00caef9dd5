/*
 * A joint with a settable distance, frequency in hertz and damping ratio.
 */
namespace WaveEngine.Common.Physics2D
{
    public interface IDistanceJoint2D : IJoint2D
    {
        float Distance { get; set; }

        float FrequencyHz { get; set; }

        float DampingRatio { get; set; }
    }
}
