using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// An AnimationCurve which evaluates <see cref="Vector4"/>.
    /// </summary>
    public class AnimationCurveVector4 : AnimationCurve<Vector4>
    {
    }
}
