using System.Collections.Generic;

namespace WaveEditor.Core.ViewModels
{
    /// <summary>
    /// Exposes an object's editable properties keyed by name.
    /// </summary>
    public interface IPropertyContainer
    {
        /// <summary>
        /// Keyed by property name; filled by InitializeProperties.
        /// </summary>
        Dictionary<string, PropertyVM> Properties { get; }

        /// <summary>
        /// Instance being edited; after changing it, InitializeProperties is needed to rebuild
        /// Properties.
        /// </summary>
        object Instance { get; set; }

        /// <summary>
        /// Initialize the properties of the current instance
        /// </summary>
        void InitializeProperties();
    }
}
