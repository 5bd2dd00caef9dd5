using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Property is shown as a type selector in custom property Editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsTypeSelector : RenderProperty
    {
        /// <summary>
        /// Gets or sets the type that the selectable types derive from.
        /// </summary>
        public Type Filter { get; set; }
    }
}
