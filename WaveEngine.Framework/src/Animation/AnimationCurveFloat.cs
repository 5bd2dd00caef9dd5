namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// An AnimationCurve which evaluates a <see cref="System.Single"/>.
    /// </summary>
    public class AnimationCurveFloat : AnimationCurve<float>
    {
    }
}
