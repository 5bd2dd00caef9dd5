using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Property is shown as a selector of the values of another property in custom property Editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsSelector : RenderProperty
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RenderPropertyAsSelector"/> class.
        /// </summary>
        /// <param name="collectionSource">The name of the property that holds the values.</param>
        public RenderPropertyAsSelector(string collectionSource)
        {
            this.CollectionSource = collectionSource;
        }

        /// <summary>
        /// Gets the name of the property that holds the values.
        /// </summary>
        public string CollectionSource { get; private set; }
    }
}
