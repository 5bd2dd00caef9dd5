namespace WaveEngine.Framework.Models.Settings
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Base class for Setting.
    /// </summary>
    [DataContract(Name = "Settings", Namespace = "WaveEngine.Framework.Models.Settings")]
    public abstract class ASettings
    {
        /// <summary>
        /// Categories.
        /// </summary>
        [DataMember()]
        public Dictionary<string, ISettingCategory> Categories;

        /// <summary>
        /// Initializes a new instance of the <see cref="ASettings"/> class.
        /// </summary>
        public ASettings()
        {
            // Starts empty; derived constructors add their categories, which CheckConsistency must
            // match by key.
            this.Categories = new Dictionary<string, ISettingCategory>();
        }

        /// <summary>
        /// Adds a category to the current setting.
        /// </summary>
        /// <param name="name">The category name.</param>
        /// <param name="category">The category.</param>
        public void AddCategory(string name, ISettingCategory category)
        {
            // Dictionary.Add throws on a duplicate name, so callers check ContainsKey before
            // adding.
            this.Categories.Add(name, category);
        }

        /// <summary>
        /// Fix potentials errors (reset values or restore defaults).
        /// </summary>
        /// <returns>True, if data was fixed</returns>
        public virtual bool CheckConsistency()
        {
            // Base settings have nothing to repair and report no change.
            return false;
        }
    }
}
