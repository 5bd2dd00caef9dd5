using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// An AnimationCurve which evaluates <see cref="Vector2"/>.
    /// </summary>
    public class AnimationCurveVector2 : AnimationCurve<Vector2>
    {
    }
}
