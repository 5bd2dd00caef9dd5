namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Cubic easing: t³.
    /// </summary>
    public class CubicEase : EasingFunctionBase
    {
        /// <summary>
        /// The ease-in curve: the cube of the time.
        /// </summary>
        /// <param name="normalizedTime">The normalized time, from 0 to 1.</param>
        /// <returns>The eased value.</returns>
        protected override double EaseInCore(double normalizedTime)
        {
            return normalizedTime * normalizedTime * normalizedTime;
        }
    }
}
