namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// An easing function.
    /// </summary>
    public interface IEasingFunction
    {
        /// <summary>
        /// Eases the specified normalized time.
        /// </summary>
        /// <param name="normalizedTime">The normalized time.</param>
        /// <returns>The eased value.</returns>
        double Ease(double normalizedTime);
    }
}
