using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// An AnimationCurve which evaluates <see cref="Vector3"/>.
    /// </summary>
    public class AnimationCurveVector3 : AnimationCurve<Vector3>
    {
    }
}
