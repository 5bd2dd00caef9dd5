/*
 * Creates project folder trees for a game engine editor by copying template directories. Both file
 * and folder names are rewritten, and placeholder tokens inside recognised text files are replaced
 * with the project name, profile name, engine version, user name or a fresh GUID. CreateProject
 * copies the base template, writes a new .weproj listing one default profile per requested
 * platform, copies the Content template, and then copies one launcher template per profile. The
 * mutable waveVersion field is shared state: CreateProject and AddProfile overwrite it before
 * copying, and the .weproj writer and the token replacement both read it. ProjectWaveVersion
 * separately reports the version that occurs most often across the version attributes in all
 * packages.config files it finds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using WaveEngine.Common;
using WaveEngine.Common.Serialization;
using WaveEngine.Framework;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Settings.Categories;

namespace WaveEditor.Converter
{
    public class ConverterService
    {
        /// <summary>
        /// Default engine version. It is replaced by the version argument of CreateProject or
        /// AddProfile and written into the .weproj and into $version$ tokens.
        /// </summary>
        private string waveVersion = "2.1.1.25";

        /// <summary>
        /// Format pattern filled with a profile's Platform and LauncherType, for example
        /// Templates/{Platform}_{LauncherType}, to find that launcher's template folder.
        /// </summary>
        private string projectTemplatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates/{0}_{1}");

        private string resourcesTemplatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates/Content");

        private string baseTemplatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates/Base");
        
        private const string NugetConfigFile = "packages.config";

        private const string SolutionTemplateName = "{0}_{1}.sln";

        /// <summary>
        /// Marker used in template file and folder names rather than in file contents.
        /// </summary>
        private const string PathSafeProjectNameFormat = "XXsafeprojectnameXX";

        private const string PathSafeProfileNameFormat = "XXsafeprofilenameXX";

        private const string SafeProjectNameFormat = "$safeprojectname$";

        private const string SafeProfileNameFormat = "$safeprofilename$";

        private const string RandomGuid = "$randomguid$";

        private const string VersionFormat = "$version$";

        private const string UserFormat = "$user$";

        /// <summary>
        /// Only files with these extensions, compared in lower case, get token replacement. All
        /// other files are copied unchanged.
        /// </summary>
        private static readonly string[] HandledExtensions = { ".sln", ".csproj", ".cs", ".winfo", ".wscene", ".wpref", ".shproj", ".projitems", ".xaml", ".appxmanifest", ".weproj", ".config", ".xml", ".plist", ".json" };

        private static readonly string[] IgnoredDirectories = { "bin", "obj" };

        private static readonly string[] IgnoredExtensions = { ".suo" };

        //Generic
        private static string currentUser = Environment.UserName;

        /// <summary>
        /// Returns null when no packages.config is found or none has a version attribute. For
        /// example, counts of 1.0 three times and 2.0 once give 1.0.
        /// </summary>
        public string ProjectWaveVersion(string projectPath)
        {
            string version = null;

            // The search starts in the folder that contains the project file and covers the
            // subfolders below it.
            var root = Path.GetDirectoryName(projectPath);

            List<string> files = new List<string>();
            SearchFile(root, NugetConfigFile, ref files);

            Dictionary<string, int> values = new Dictionary<string, int>();
            foreach (var file in files)
            {
                this.GetPackageVersion(file, ref values);
            }

            // With a single distinct version, the counting loop is skipped and that version is
            // returned directly.
            if (values.Keys.Count > 1)
            {
                var max = int.MinValue;
                foreach (var entry in values)
                {
                    if (entry.Value > max)
                    {
                        version = entry.Key;
                        max = entry.Value;
                    }
                }
            }
            else
            {
                version = values.Keys.FirstOrDefault();
            }

            return version;
        }

        /// <summary>
        /// A missing or malformed file is silently skipped, so it adds nothing to the counts.
        /// </summary>
        private void GetPackageVersion(string packageConfigPath, ref Dictionary<string, int> versions)
        {
            try
            {
                XmlDocument packageConfig = new XmlDocument();
                packageConfig.Load(packageConfigPath);

                this.GetAttributes(packageConfig, "version", ref versions);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Walks the whole XML tree recursively. Each attribute named version adds one to the tally
        /// for its exact string value.
        /// </summary>
        private void GetAttributes(XmlNode node, string attribute, ref Dictionary<string, int> values)
        {
            if (node.Attributes != null)
            {
                foreach (XmlAttribute attr in node.Attributes)
                {
                    if (attr.Name == "version")
                    {
                        var value = attr.Value;
                        if (!values.ContainsKey(value))
                        {
                            values.Add(value, 0);
                        }

                        values[value]++;
                    }
                }
            }

            if (node.ChildNodes != null)
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    this.GetAttributes(child, attribute, ref values);
                }
            }
        }

        /// <summary>
        /// An exception while listing one level is printed and stops the remaining siblings at that
        /// level. Deeper calls catch their own exceptions.
        /// </summary>
        private static void SearchFile(string dir, string fileName, ref List<string> files)
        {
            try
            {
                var dirs = Directory.GetDirectories(dir);

                foreach (var subdirectory in dirs)
                {
                    var foundFiles = Directory.GetFiles(subdirectory, fileName);

                    foreach (String foundFile in foundFiles)
                    {
                        files.Add(foundFile);
                    }

                    SearchFile(subdirectory, fileName, ref files);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Order matters here. The base template copy creates projectPath, which File.Create needs
        /// before it can write the .weproj. The profiles returned from the .weproj then drive which
        /// launcher templates are copied.
        /// </summary>
        public string CreateProject(string directory, string name, string version, List<PlatformType> platforms)
        {
            waveVersion = version;

            //Copy base template
            var projectPath = this.PathCombine(directory, name);

            // The profile name is empty, so any XXsafeprofilenameXX marker in base template names
            // becomes an empty string.
            DirectoryCopy(this.baseTemplatePath, projectPath, name, string.Empty, true);

            // Add platforms
            var weprojFilePath = this.PathCombine(projectPath, $"{name}.weproj");
            var projectProfiles = this.AddProfileToWeproj(weprojFilePath, platforms);

            //Copy resources
            var projectInfo = new DirectoryInfo(projectPath);
            var contentPath = projectInfo.CreateSubdirectory("Content");

            DirectoryCopy(this.resourcesTemplatePath, contentPath.FullName, name, string.Empty, true);

            //Copy profiles
            foreach (var profile in projectProfiles.Profiles)
            {
                this.AddProfile(projectPath, name, version, profile);
            }

            return weprojFilePath;
        }

        /// <summary>
        /// The project gets a new GUID Id and the current waveVersion. The Profiles settings
        /// category receives one default profile per entry in platforms, including duplicates.
        /// </summary>
        private ProfilesData AddProfileToWeproj(string weprojFilePath, List<PlatformType> platforms)
        {
            ISerializer serializer = SerializerFactory.GetSerializer<ProjectModel>(SerializationType.DATACONTRACT);

            ProjectModel projectModel = new ProjectModel
                                            {
                                                Id = Guid.NewGuid().ToString(),
                                                ResourcesPath = "Content",
                                                WaveVersion = this.waveVersion,
                                                Settings = new WaveEngine.Framework.Models.Settings.ProjectSettings()
                                            };

            ProfilesData projectProfiles = projectModel.Settings.Categories["Profiles"] as ProfilesData;

            foreach (var platformType in platforms)
            {
                var profile = DefaultPlatformProfile.GetDefaultPlatformProfile(platformType);
                projectProfiles.Profiles.Add(profile);
            }

            // File.Create overwrites any existing .weproj at this path.
            using (FileStream fs = File.Create(weprojFilePath))
            {
                serializer.Serialize(fs, projectModel);
            }

            return projectProfiles;
        }

        /// <summary>
        /// This sets the shared waveVersion before copying, so $version$ tokens in the launcher
        /// files use this call's version.
        /// </summary>
        public void AddProfile(string path, string name, string version, ProfileModel profile)
        {
            waveVersion = version;

            var launcherTemplatePath = string.Format(this.projectTemplatePath, profile.Platform, profile.LauncherType);

            DirectoryCopy(launcherTemplatePath, path, name, profile.Name, true);
        }

        public void RemoveProfile(string path, string name, string profileName)
        {
            // Without this guard, a blank name would make the path below Launchers/ itself, and
            // the recursive delete would remove every launcher.
            if (string.IsNullOrWhiteSpace(profileName))
            {
                return;
            }

            // This matches the {project}_{profile}.sln name that the launcher templates produce.
            var slnFilePath = this.PathCombine(path, string.Format(SolutionTemplateName, name, profileName));

            if (File.Exists(slnFilePath))
            {
                File.Delete(slnFilePath);
            }

            var profilePath = this.PathCombine(path, $"Launchers/{profileName}");
            if (Directory.Exists(profilePath))
            {
                Directory.Delete(profilePath, true);
            }
        }

        public void AddResources(string path)
        {
            // Both names are empty, so name markers in paths and $safeprojectname$ tokens in
            // contents are replaced with empty strings.
            DirectoryCopy(this.resourcesTemplatePath, path, string.Empty, string.Empty, true);
        }

        /// <summary>
        /// Copies recursively and overwrites existing files. Each destination folder and file name
        /// passes through HandlePathName, so a template folder named XXsafeprojectnameXX lands as
        /// the project name.
        /// </summary>
        private void DirectoryCopy(string sourceDirName, string destDirName, string projectName, string profileName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo sourceDir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] subDirectories = sourceDir.GetDirectories();

            if (!sourceDir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory doesn't exist, create it.
            destDirName = this.HandlePathName(destDirName, projectName, profileName);
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = sourceDir.GetFiles();
            foreach (FileInfo file in files)
            {
                // The "delete_me" file is just a trick to keep Visual Studio from complaining.
                if (file.Name == "delete_me")
                {
                    continue;
                }

                // The template file name is rewritten too. With project Game,
                // XXsafeprojectnameXX.csproj becomes Game.csproj.
                var destFilePath = this.PathCombine(destDirName, this.HandlePathName(file.Name, projectName, profileName));
                var extension = file.CopyTo(destFilePath, true).Extension;

                // The extension is taken from the copied file, whose name has already been
                // rewritten.
                if (HandledExtensions.Contains(extension.ToLowerInvariant()))
                {
                    this.HandleFile(destFilePath, projectName, profileName);
                }
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in subDirectories)
                {
                    var destSubDirName = this.PathCombine(destDirName, subdir.Name);
                    this.DirectoryCopy(subdir.FullName, destSubDirName, projectName, profileName, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Each call draws one new GUID, so every $randomguid$ in one file gets the same value
        /// while different files get different values.
        /// </summary>
        private void HandleFile(string filePath, string projectName, string profileName)
        {
            // Load whole file
            var text = File.ReadAllText(filePath);

            // Replace
            text = text.Replace(SafeProjectNameFormat, projectName);
            text = text.Replace(SafeProfileNameFormat, profileName);
            text = text.Replace(RandomGuid, Guid.NewGuid().ToString());
            text = text.Replace(VersionFormat, waveVersion);
            // currentUser is read once per process when the type initialises, not on each call.
            text = text.Replace(UserFormat, currentUser);

            // Write file
            File.WriteAllText(filePath, text);
        }

        /// <summary>
        /// A null name leaves its marker in place. An empty name removes the marker from the path.
        /// </summary>
        private string HandlePathName(string destDirName, string projectName = null, string profileName = null)
        {
            var destDirNameHandled = destDirName;
            if (projectName != null)
            {
                destDirNameHandled = destDirNameHandled.Replace(PathSafeProjectNameFormat, projectName);
            }

            if (profileName != null)
            {
                destDirNameHandled = destDirNameHandled.Replace(PathSafeProfileNameFormat, profileName);
            }

            return destDirNameHandled;
        }

        private string PathCombine(string path1, string path2)
        {
            // Backslashes are normalised to forward slashes, so the .weproj path returned by
            // CreateProject always uses forward slashes.
            return Path.Combine(path1, path2).Replace('\\', '/');
        }
    }
}
