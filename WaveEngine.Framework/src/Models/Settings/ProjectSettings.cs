namespace WaveEngine.Framework.Models.Settings
{
    using System.Runtime.Serialization;
    using WaveEngine.Common;
    using WaveEngine.Framework.Models.Settings.Categories;

    /// <summary>
    /// Project settings.
    /// </summary>
    [DataContract(Name = "ProjectSettings", Namespace = "WaveEngine.Framework.Models.Settings")]
    public class ProjectSettings : ASettings
    {
        public const string ProfilesKey = "Profiles";

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectSettings"/> class.
        /// </summary>
        public ProjectSettings()
        {
            this.AddCategory(ProfilesKey, new ProfilesData());
        }

        /// <summary>
        /// Fix potentials errors (reset values or restore defaults).
        /// </summary>
        /// <returns>True, if data was fixed</returns>
        public override bool CheckConsistency()
        {
            bool hasChanges = false;
            // A missing profiles category is recreated empty and reported as a change.
            if (!this.Categories.ContainsKey(ProfilesKey))
            {
                this.AddCategory(ProfilesKey, new ProfilesData());
                hasChanges = true;
            }
            else
            {
                hasChanges |= this.Categories[ProfilesKey].CheckConsistency();
            }

            return hasChanges;
        }
    }
}
