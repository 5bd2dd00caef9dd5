using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WaveEditor.Core.Model;
using WaveEngine.Common.Serialization;
using WaveEngine.Framework;
using WaveEngine.Framework.Models.Settings;

namespace WaveEditor.Core.Services
{
    /// <summary>
    /// Serves the editor's own settings (<see cref="InformationModel"/>: the preference categories,
    /// the known engine versions and the recent projects), kept in the user data file under the
    /// user's application data folder. The file is read once, when the service is created, and
    /// written by <see cref="WriteUserDataFile"/>.
    /// </summary>
    public class ConfigurationService
    {
        /// <summary>
        /// The folder of the editor's data, under the user's application data folder.
        /// </summary>
        private const string UserDataFolder = "WaveEditor2";

        /// <summary>
        /// The name of the user data file.
        /// </summary>
        private const string UserDataFileName = "UserData.xml";

        /// <summary>
        /// How many recent projects are kept.
        /// </summary>
        private const int MaxRecentProjects = 10;

        /// <summary>
        /// The settings.
        /// </summary>
        private InformationModel information;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationService"/> class, reading the
        /// user data file; without one, or with one that cannot be read, the settings are the
        /// defaults.
        /// </summary>
        public ConfigurationService()
        {
            if (File.Exists(this.UserDataFilePath))
            {
                try
                {
                    using (var stream = File.OpenRead(this.UserDataFilePath))
                    {
                        this.information = (InformationModel)this.Serializer.Deserialize(stream);
                    }

                    // Reading does not run the model's constructor: a list the file lacks or
                    // writes as nil starts empty, as for a new model.
                    this.information.RecentProjects = this.information.RecentProjects ?? new List<RecentProjectModel>();
                    this.information.WaveVersions = this.information.WaveVersions ?? new List<string>();
                }
                catch (Exception ex)
                {
                    WaveEditorServices.LogService.WriteWarning(this.GetType().Name, $"Could not read {this.UserDataFilePath}: {ex.Message}");
                }
            }

            if (this.information == null)
            {
                this.information = new InformationModel();
            }
        }

        /// <summary>
        /// Gets the path of the user data file.
        /// </summary>
        public string UserDataFilePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), UserDataFolder, UserDataFileName);
            }
        }

        /// <summary>
        /// Gets or sets the preference categories by name.
        /// </summary>
        public Dictionary<string, ISettingCategory> Preferences
        {
            get
            {
                return this.information.Categories;
            }

            set
            {
                this.information.Categories = value;
            }
        }

        /// <summary>
        /// Gets or sets the engine versions last known.
        /// </summary>
        public List<string> WaveVersions
        {
            get
            {
                return this.information.WaveVersions;
            }

            set
            {
                this.information.WaveVersions = value;
                this.WriteUserDataFile();
            }
        }

        /// <summary>
        /// Gets the recent projects, the last opened first.
        /// </summary>
        public List<RecentProjectModel> RecentProjects
        {
            get
            {
                return this.information.RecentProjects;
            }
        }

        /// <summary>
        /// Gets the value of a preference by its property name in any category; null when no
        /// category has it.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <returns>The value.</returns>
        public object GetPreferenceProperty(string propertyName)
        {
            return this.information.GetProperty(propertyName);
        }

        /// <summary>
        /// Gets the value of a preference by its property name, as the given type.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="propertyName">The property name.</param>
        /// <returns>The value.</returns>
        public T GetPreferenceProperty<T>(string propertyName)
        {
            return (T)this.GetPreferenceProperty(propertyName);
        }

        /// <summary>
        /// Puts a project first among the recent projects and writes the user data file.
        /// </summary>
        /// <param name="path">The project file path.</param>
        public void AddRecentProject(string path)
        {
            var recentProjects = this.information.RecentProjects;
            recentProjects.RemoveAll(p => p.Path == path);
            recentProjects.Insert(0, new RecentProjectModel { Path = path });
            if (recentProjects.Count > MaxRecentProjects)
            {
                recentProjects.RemoveRange(MaxRecentProjects, recentProjects.Count - MaxRecentProjects);
            }

            this.WriteUserDataFile();
        }

        /// <summary>
        /// Writes the settings to the user data file.
        /// </summary>
        public void WriteUserDataFile()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(this.UserDataFilePath));
            using (var stream = File.Create(this.UserDataFilePath))
            {
                this.Serializer.Serialize(stream, this.information);
            }
        }

        /// <summary>
        /// Gets the serializer of the file: data contract, whatever the engine's default is, since
        /// the file is read before any game has started.
        /// </summary>
        private ISerializer Serializer
        {
            get
            {
                return SerializerFactory.GetSerializer<InformationModel>(SerializationType.DATACONTRACT);
            }
        }
    }
}
