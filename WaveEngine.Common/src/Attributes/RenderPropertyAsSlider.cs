using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Property is shown as a slider in custom property Editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsSlider : RenderProperty
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RenderPropertyAsSlider"/> class.
        /// </summary>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <param name="step">The step.</param>
        public RenderPropertyAsSlider(float min, float max, float step)
        {
            this.Min = min;
            this.Max = max;
            this.Step = step;
        }

        /// <summary>
        /// Gets the minimum value.
        /// </summary>
        public float Min { get; private set; }

        /// <summary>
        /// Gets the maximum value.
        /// </summary>
        public float Max { get; private set; }

        /// <summary>
        /// Gets the step.
        /// </summary>
        public float Step { get; private set; }
    }
}
