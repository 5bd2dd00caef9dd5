/*
 * Adds a platform profile by copying a template folder tree into a project, and removes a profile
 * by deleting its solution file and launcher folder. AddMacProfile records the engine version,
 * then DirectoryCopy walks the template recursively. It replaces path placeholders in folder and
 * file names, and for text-like extensions it fills token placeholders in the file contents
 * through HandleFile. Paths are built with PathCombine, so they use forward slashes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WaveEditor.ProjectUpgrader.Shared.Versions._2_3_0
{
    public class Converter_2_3_0
    {
        /// <summary>
        /// Only copied files with these extensions, compared in lower case, have their contents
        /// token-replaced; all other files are copied byte for byte.
        /// </summary>
        private static readonly string[] HandledExtensions = new string[] { ".sln", ".csproj", ".cs", ".winfo", ".wscene", ".wpref", ".shproj", ".projitems", ".xaml", ".appxmanifest", ".weproj", ".config", ".xml", ".plist", ".json" };

        private static readonly string[] IgnoredDirectories = new string[] { "bin", "obj" };

        private static readonly string[] IgnoredExtensions = new string[] { ".suo" };

        private const string NugetConfigFile = "packages.config";
        private const string SolutionTemplateName = "{0}_{1}.sln";
        private const string PathSafeProjectNameFormat = "XXsafeprojectnameXX";
        private const string PathSafeProfileNameFormat = "XXsafeprofilenameXX";
        private const string SafeProjectNameFormat = "$safeprojectname$";
        private const string SafeProfileNameFormat = "$safeprofilename$";
        private const string RandomFormat = "$random$";
        private const string VersionFormat = "$version$";
        private const string UserFormat = "$user$";

        /// <summary>
        /// Read once when the type is first used, and written wherever $user$ appears.
        /// </summary>
        private static string currentUser = Environment.UserName;

        /// <summary>
        /// Default value for $version$. AddMacProfile overwrites it before copying, so the instance
        /// keeps the last version passed in.
        /// </summary>
        private string waveVersion = "2.1.1.25";
        /// <summary>
        /// Template tree under the application's base folder; if it is missing, DirectoryCopy
        /// throws DirectoryNotFoundException.
        /// </summary>
        private string projectTemplatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpgradeTemplates/_2_3_0/MacOS_Default");

        public void AddMacProfile(string path, string name, string version, string profileName)
        {
            this.waveVersion = version;
            DirectoryCopy(this.projectTemplatePath, path, name, profileName, true);
        }

        public void RemoveProfile(string path, string name, string profileName)
        {
            // A blank profile name does nothing, which keeps the deletes below from targeting the
            // Launchers folder itself or a name_.sln file.
            if (string.IsNullOrWhiteSpace(profileName))
            {
                return;
            }

            // Example: path /p, name Game and profile MacOS give /p/Game_MacOS.sln.
            var projectFilePath = this.PathCombine(path, string.Format(SolutionTemplateName, name, profileName));

            if (File.Exists(projectFilePath))
            {
                File.Delete(projectFilePath);
            }

            var projectFolder = this.PathCombine(path, string.Format("Launchers/{0}", profileName));

            if (Directory.Exists(projectFolder))
            {
                Directory.Delete(projectFolder, recursive: true);
            }
        }

        private void DirectoryCopy(string sourceDirName, string destDirName, string projectName, string profileName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // Placeholders are replaced across the whole destination path. A template subfolder
            // named XXsafeprojectnameXX.Mac is combined unchanged in the caller and becomes
            // Game.Mac here on the next call, for project Game.
            destDirName = this.HandlePathName(destDirName, projectName, profileName);

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                // Files named delete_me are not copied, but their folder is still created above,
                // so a folder holding only that file ends up empty in the copy.
                if (file.Name != "delete_me")
                {
                    string destFilePath = this.PathCombine(destDirName, this.HandlePathName(file.Name, projectName, profileName));
                    // Existing destination files are overwritten. The extension is taken from the
                    // copy, whose name already has its placeholders replaced.
                    string extension = file.CopyTo(destFilePath, true).Extension;

                    if (Converter_2_3_0.HandledExtensions.Contains(extension.ToLowerInvariant()))
                    {
                        this.HandleFile(destFilePath, projectName, profileName);
                    }
                }
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string destSubDirName = this.PathCombine(destDirName, subdir.Name);
                    this.DirectoryCopy(subdir.FullName, destSubDirName, projectName, profileName, copySubDirs);
                }
            }
        }

        private void HandleFile(string filePath, string projectName, string profileName)
        {
            var fileContent = File.ReadAllText(filePath);

            fileContent = fileContent.Replace(Converter_2_3_0.SafeProjectNameFormat, projectName);
            fileContent = fileContent.Replace(Converter_2_3_0.SafeProfileNameFormat, profileName);
            // One Guid replaces every $random$ in a file, and each file gets a new Guid.
            fileContent = fileContent.Replace(Converter_2_3_0.RandomFormat, Guid.NewGuid().ToString());
            fileContent = fileContent.Replace(Converter_2_3_0.VersionFormat, this.waveVersion);
            fileContent = fileContent.Replace(Converter_2_3_0.UserFormat, Converter_2_3_0.currentUser);

            File.WriteAllText(filePath, fileContent);
        }

        /// <summary>
        /// A placeholder is replaced only when its value is non-null; a null name leaves the XX
        /// placeholder text in place.
        /// </summary>
        private string HandlePathName(string destDirName, string projectName = null, string profileName = null)
        {
            var handledName = destDirName;

            if (projectName != null)
            {
                handledName = handledName.Replace(Converter_2_3_0.PathSafeProjectNameFormat, projectName);
            }

            if (profileName != null)
            {
                handledName = handledName.Replace(Converter_2_3_0.PathSafeProfileNameFormat, profileName);
            }

            return handledName;
        }

        private string PathCombine(string path1, string path2)
        {
            // Example: on Windows, a\b combined with c gives a/b/c.
            return Path.Combine(path1, path2).Replace('\\', '/');
        }
    }
}
