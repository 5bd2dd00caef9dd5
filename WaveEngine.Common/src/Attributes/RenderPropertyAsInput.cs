using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Property is shown as an integer input in custom property Editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsInput : RenderProperty
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RenderPropertyAsInput"/> class.
        /// </summary>
        /// <param name="minLimit">The minimum value.</param>
        /// <param name="maxLimit">The maximum value.</param>
        public RenderPropertyAsInput(int minLimit, int maxLimit = int.MaxValue)
        {
            this.MinLimit = minLimit;
            this.MaxLimit = maxLimit;
        }

        /// <summary>
        /// Gets the minimum value.
        /// </summary>
        public int MinLimit { get; private set; }

        /// <summary>
        /// Gets the maximum value.
        /// </summary>
        public int MaxLimit { get; private set; }
    }
}
