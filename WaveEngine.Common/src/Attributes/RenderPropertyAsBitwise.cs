using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Property is shown as a set of bit toggles in custom property Editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsBitwise : RenderProperty
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RenderPropertyAsBitwise"/> class.
        /// </summary>
        /// <param name="nBits">The number of bits shown.</param>
        public RenderPropertyAsBitwise(int nBits)
        {
            this.NBits = nBits;
        }

        /// <summary>
        /// Gets the number of bits shown.
        /// </summary>
        public int NBits { get; private set; }
    }
}
