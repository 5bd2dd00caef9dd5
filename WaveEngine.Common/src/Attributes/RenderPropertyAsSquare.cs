using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Property is shown as a choice of power of two sizes in custom property Editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsSquare : RenderProperty
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RenderPropertyAsSquare"/> class.
        /// </summary>
        public RenderPropertyAsSquare()
        {
            this.Values = new int[] { 32, 64, 128, 256, 512, 1024, 2048, 4096 };
        }

        /// <summary>
        /// Gets the sizes to choose from.
        /// </summary>
        public int[] Values { get; private set; }
    }
}
