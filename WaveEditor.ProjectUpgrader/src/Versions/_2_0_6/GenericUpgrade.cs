/*
 * Upgrades a project folder to a new version by collecting its .weproj, .csproj and
 * packages.config files and rewriting each one. ReadInFormat must run first, because it fills the
 * file list that WriteOutFormat walks. WriteOutFormat sends each file to the upgrade method for
 * its extension or name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WaveEditor.ProjectUpgrader.Versions._2_0_6
{
    public class GenericUpgrade : UpgradeStrategyBase
    {
        public static string WEPROJ = ".weproj";
        private static string CSPROJ = ".csproj";
        private static string NUGET_CONF_FILE = "packages.config";

        private string projectFolderPath;

        private List<FileInfo> files;

        public GenericUpgrade(string outVersion)
        {
            OutVersion = outVersion;
            Mandatory = false;
        }

        public override void ReadInFormat(string projectWeprojPath)
        {
            if (string.IsNullOrEmpty(projectWeprojPath))
            {
                throw new System.Exception("project path empty or null");
            }

            // The search root is the folder that holds the given .weproj, so matching files in
            // every subfolder are collected too.
            this.projectFolderPath = Path.GetDirectoryName(projectWeprojPath);
            var projectInfo = new DirectoryInfo(this.projectFolderPath);
            var files = projectInfo.GetFiles("*.*", SearchOption.AllDirectories);
            // The extension match is case-sensitive, so a file named Foo.WEPROJ is not collected.
            this.files = files.Where(f => f.Extension == WEPROJ || f.Extension == CSPROJ || f.Name == NUGET_CONF_FILE).ToList();
        }

        public override void WriteOutFormat()
        {
            // The version string is built once and passed to every file's upgrade.
            var outVersion = OutVersion.ToString();
            // If ReadInFormat has not run, files is null and this loop throws.
            foreach (var file in this.files)
            {
                if (file.Extension == WEPROJ)
                {
                    this.UpgradeWEPROJFile(file, outVersion);
                }
                else if (file.Extension == CSPROJ)
                {
                    this.UpgradeCSPROJFile(file, outVersion);
                }
                else if (file.Name == NUGET_CONF_FILE)
                {
                    this.UpgradeNugetConfigFile(file, outVersion);
                }
            }
        }
    }
}
