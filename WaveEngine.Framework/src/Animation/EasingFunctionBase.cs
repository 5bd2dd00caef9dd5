
namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Base of the easing functions: a derived class gives the ease-in curve, and
    /// <see cref="EasingMode"/> turns it into the ease-out or ease-in-out form.
    /// </summary>
    public abstract class EasingFunctionBase : IEasingFunction
    {
        /// <summary>
        /// Gets or sets the easing mode.
        /// </summary>
        public EasingMode EasingMode { get; set; }

        /// <summary>
        /// Transforms a normalized time.
        /// </summary>
        /// <param name="normalizedTime">The normalized time, from 0 to 1.</param>
        /// <returns>The eased value, 0 at time 0 and 1 at time 1.</returns>
        public double Ease(double normalizedTime)
        {
            switch (this.EasingMode)
            {
                case EasingMode.EaseIn:
                    return this.EaseInCore(normalizedTime);
                case EasingMode.EaseOut:
                    return 1.0 - this.EaseInCore(1.0 - normalizedTime);
                default:
                    // The first half eases in and the second half eases out, each scaled to half.
                    return normalizedTime < 0.5
                        ? this.EaseInCore(normalizedTime * 2.0) * 0.5
                        : ((1.0 - this.EaseInCore((1.0 - normalizedTime) * 2.0)) * 0.5) + 0.5;
            }
        }

        /// <summary>
        /// The ease-in curve of the function.
        /// </summary>
        /// <param name="normalizedTime">The normalized time, from 0 to 1.</param>
        /// <returns>The eased value.</returns>
        protected abstract double EaseInCore(double normalizedTime);
    }
}
