namespace WaveEngine.Framework.Models.Settings.Categories
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Attributes;

    /// <summary>
    /// Profiles data.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Settings.Categories", Name = "ProfilesData")]
    public class ProfilesData : ISettingCategory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProfilesData" /> class.
        /// </summary>
        public ProfilesData()
        {
            this.Profiles = new List<ProfileModel>();
        }

        /// <summary>
        /// Gets or sets the profiles.
        /// </summary>
        /// <value>
        /// The profiles.
        /// </value>
        [RenderPropertyAsProfileList()]
        [DataMember()]
        public List<ProfileModel> Profiles { get; set; }

        /// <summary>
        /// Fix potentials errors.
        /// </summary>
        /// <returns>True if model was fixed</returns>
        public bool CheckConsistency()
        {
            // A null list is replaced with an empty one and reported as a change.
            if (this.Profiles == null)
            {
                this.Profiles = new List<ProfileModel>();
                return true;
            }

            return false;
        }
    }
}
