using System.Collections.Generic;

namespace WaveEngine.Common
{
    /// <summary>
    /// Project class
    /// </summary>
    public class ProjectModel
    {
        /// <summary>
        /// Gets or sets xaml resource directory
        /// </summary>
        public string ResourcesPath { get; set; }

        /// <summary>
        /// Gets or sets the project profiles
        /// </summary>
        public List<ProjectProfile> Profiles { get; set; } = new List<ProjectProfile>();
    }
}
