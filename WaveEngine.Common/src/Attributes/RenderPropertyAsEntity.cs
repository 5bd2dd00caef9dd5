using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Property is shown as an entity picker in custom property Editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsEntity : RenderProperty
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RenderPropertyAsEntity"/> class.
        /// </summary>
        /// <param name="componentsFilter">The full names of the components the entity must have.</param>
        public RenderPropertyAsEntity(string[] componentsFilter = null)
        {
            this.ComponentsFilter = componentsFilter;
        }

        /// <summary>
        /// Gets or sets the full names of the components the entity must have.
        /// </summary>
        public string[] ComponentsFilter { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the entity is picked from the prefab.
        /// </summary>
        public bool FromPrefab { get; set; }
    }
}
