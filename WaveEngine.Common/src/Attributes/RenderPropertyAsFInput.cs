using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Property is shown as a float input in custom property Editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsFInput : RenderProperty
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RenderPropertyAsFInput"/> class.
        /// </summary>
        /// <param name="minLimit">The minimum value.</param>
        /// <param name="maxLimit">The maximum value.</param>
        public RenderPropertyAsFInput(float minLimit = float.MinValue, float maxLimit = float.MaxValue)
        {
            this.MinLimit = minLimit;
            this.MaxLimit = maxLimit;
        }

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        public float MinLimit { get; set; }

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        public float MaxLimit { get; set; }
    }
}
