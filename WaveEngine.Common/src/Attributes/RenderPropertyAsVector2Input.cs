using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Property is shown as a bounded Vector2 input in custom property Editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsVector2Input : RenderProperty
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RenderPropertyAsVector2Input"/> class,
        /// with both axes bounded to [-9999, 9999] as the editor bounds an unmarked Vector2.
        /// </summary>
        public RenderPropertyAsVector2Input()
        {
            this.MinX = this.MinY = -9999f;
            this.MaxX = this.MaxY = 9999f;
        }

        /// <summary>
        /// Gets or sets the minimum X value.
        /// </summary>
        public float MinX { get; set; }

        /// <summary>
        /// Gets or sets the minimum Y value.
        /// </summary>
        public float MinY { get; set; }

        /// <summary>
        /// Gets or sets the maximum X value.
        /// </summary>
        public float MaxX { get; set; }

        /// <summary>
        /// Gets or sets the maximum Y value.
        /// </summary>
        public float MaxY { get; set; }
    }
}
