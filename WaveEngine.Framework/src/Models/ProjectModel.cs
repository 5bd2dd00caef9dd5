namespace WaveEngine.Framework.Models
{
    using System;
    using System.Runtime.Serialization;
    using WaveEngine.Framework.Models.Settings;

    /// <summary>
    /// Project Model.
    /// </summary>
    [DataContract(Name = "Project", Namespace = "WaveEngine.Framework.Models")]
    public class ProjectModel : FileModel
    {
        /// <summary>
        /// Gets or sets the resources path.
        /// </summary>
        /// <value>The resources path.</value>
        [DataMember()]
        public string ResourcesPath;

        /// <summary>
        /// Gets or sets the game information path.
        /// </summary>
        /// <value>The game information path.</value>
        [DataMember()]
        public string GameInfoPath;

        /// <summary>
        /// Gets or sets the wave version.
        /// </summary>
        /// <value>
        /// The wave version.
        /// </value>
        [DataMember()]
        public string WaveVersion;

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        [DataMember()]
        public Version Version;

        /// <summary>
        /// Gets or sets the project settings.
        /// </summary>
        /// <value>The project settings.</value>
        [DataMember()]
        public ProjectSettings Settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectModel" /> class.
        /// </summary>
        public ProjectModel()
        {
            this.Version = new Version(2, 5, 0, 0);
        }
    }
}
