/*
 * Upgrades a project from the 2.3 to the 2.4 format by first gathering files and then changing
 * them. ReadInFormat stores the project path and lists of project and package files, code files,
 * model .winfo files and launcher splash screens. WriteOutFormat uses those, so it must run after
 * ReadInFormat. It stamps 2.4 into the project file, moves package references to OutVersion,
 * rewrites renamed APIs in code, deletes the collected .winfo files and overwrites matching splash
 * screens with an embedded copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using WaveEditor.ProjectUpgrader.Versions;
using _2_4_0 = WaveEditor.ProjectUpgrader.Shared.Versions._2_4_0;

namespace WaveEditor.ProjectUpgrader.Shared.Versions._2_4_0
{    
    public class Upgrade_2_3_0_To_2_4_0 : UpgradeStrategyBase
    {
        #region Private Fields
        private const string CSPROJ = ".csproj";
        private const string NUGET_CONF_FILE = "packages.config"; 
        private const string PROJECT_CONF_FILE = "project.json"; 
        public const string WEPROJ = ".weproj";
        private const string WSCENE = ".wscene";
        private const string SPLASHSCREEN_WPK_NAME = "SplashScreen.wpk";
        /// <summary>
        /// Only SplashScreen.wpk files of exactly this byte length are collected for replacement.
        /// </summary>
        private const int SPLASHSCREEN_WPK_LENGTH = 65670;
        #endregion

        #region Constructors
        public Upgrade_2_3_0_To_2_4_0()
        {
            // The package version is looked up when the step is constructed, which for
            // ProjectUpgraderService happens once in its static constructor; an empty result falls
            // back to 2.4.0.34.
            var version = this.GetNugetPackageVersions(NUGET_REPOSITORY, new Version(2, 4, 0, 0));

            if (string.IsNullOrEmpty(version))
            {
                this.OutVersion = "2.4.0.34";
            }
            else
            {
                this.OutVersion = version;
            }
            this.Notes = "This version introduces some changes in code that are explained in the next link:\n"
            + " https://blog.example/2017/08/21/engine-2-3-1-to-2-4/";
            this.Mandatory = true;
        }

        #endregion

        #region Private Properties

        private string projectWeprojPath;
        private List<FileInfo> winfoFiles;
        private List<FileInfo> codeFiles;
        private List<FileInfo> otherFiles;
        private List<FileInfo> splashScreens;
        #endregion

        private static string FBX_WINFO = "fbx.winfo";
        private static string OBJ_WINFO = "obj.winfo";
        private static string DAE_WINFO = "dae.winfo";

        public override void ReadInFormat(string projectWeprojPath)
        {
            //Open project file
            if (string.IsNullOrEmpty(projectWeprojPath))
            {
                throw new Exception("project path empty or null");
            }

            this.projectWeprojPath = projectWeprojPath;

            var projectFolder = Path.GetDirectoryName(this.projectWeprojPath);
            var document = XDocument.Load(projectWeprojPath);

            #region Csproj dll references

            var frameworkModelsNS = "WaveEngine.Framework.Models";
            // ResourcesPath is resolved against the project folder and must name an existing
            // folder, or ReadInFormat throws below.
            var contentFolder = this.GetNodeValue(document.Root, frameworkModelsNS, "ResourcesPath");
            DirectoryInfo dirInfo = new DirectoryInfo(projectFolder);

            //Get all .csproj, packages.config and project.json
            this.otherFiles = dirInfo.GetFiles("*.*", SearchOption.AllDirectories).Where(f => f.Extension == CSPROJ || f.Name == NUGET_CONF_FILE || f.Name == PROJECT_CONF_FILE).ToList();

            //Get all .cs files
            this.codeFiles = dirInfo.GetFiles("*.cs", SearchOption.AllDirectories).ToList();
            #endregion

            #region Content folder

            //Get winfo files
            var contentFolderPath = Path.Combine(projectFolder, contentFolder);

            if (!Directory.Exists(contentFolderPath))
            {
                throw new Exception("Content path doen't exists");
            }

            DirectoryInfo content = new DirectoryInfo(contentFolderPath);

            if (content == null)
            {
                throw new Exception("Is not possible to read Content folder");
            }

            // Collects names ending in fbx.winfo, obj.winfo or dae.winfo anywhere under the
            // content folder; WriteOutFormat deletes every one of them.
            this.winfoFiles = content.GetFiles("*.*", SearchOption.AllDirectories).Where(f => f.FullName.EndsWith(FBX_WINFO) || f.FullName.EndsWith(OBJ_WINFO) || f.FullName.EndsWith(DAE_WINFO)).ToList();

            #endregion

            // The project must have a Launchers folder, since GetFiles on a missing folder throws
            // DirectoryNotFoundException.
            var launchersDirInfo = new DirectoryInfo(Path.Combine(projectFolder, "Launchers"));

            this.splashScreens = launchersDirInfo.GetFiles("SplashScreen.wpk", SearchOption.AllDirectories).Where(s => s.Length == Upgrade_2_3_0_To_2_4_0.SPLASHSCREEN_WPK_LENGTH).ToList();
        }

        public override void WriteOutFormat()
        {
            XmlDocument document = new XmlDocument();

            document.Load(this.projectWeprojPath);

            // Only children of the top-level nodes are visited, so Version and WaveVersion are
            // updated only when they sit directly under the root element.
            foreach (var rootObject in document.ChildNodes)
            {
                foreach (XmlNode node in ((XmlNode)rootObject).ChildNodes)
                {
                    if (node.Name == "Version")
                    {
                        node.ChildNodes[0].InnerText = "0";
                        node.ChildNodes[1].InnerText = "2";
                        node.ChildNodes[2].InnerText = "4";
                        node.ChildNodes[3].InnerText = "0";
                    }

                    // Contains also matches an element name that carries a namespace prefix.
                    if (node.Name.Contains("WaveVersion"))
                    {
                        node.InnerText = this.OutVersion;
                    }
                }
            }

            // The project file is saved before any other file changes, so if a later step throws,
            // the project already reports 2.4.
            document.Save(this.projectWeprojPath);

            #region Other files

            foreach (var @file in this.otherFiles)
            {
                // A failure in one project or package file prints its stack trace, and the loop
                // goes on with the next file.
                try
                {
                    if (@file.Extension == CSPROJ)
                    {
                        this.UpgradeCSPROJFile(@file, this.OutVersion);
                    }
                    else if (@file.Name == NUGET_CONF_FILE)
                    {
                        this.UpgradeNugetConfigFile(@file, this.OutVersion);
                    }
                    else if (@file.Name == PROJECT_CONF_FILE)
                    {
                        this.UpgradeProjectJsonFile(@file, this.OutVersion);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.StackTrace);
                }
            }

            #endregion

            #region Codefiles

            // Unlike the loops around it, code conversion has no catch, so one unreadable file
            // ends the step.
            foreach (var @file in this.codeFiles)
            {
                this.ConvertCodeFile(@file);
            }
            #endregion

            #region Winfo files
            foreach (var @file in this.winfoFiles)
            {
                try
                {
                    // Delete failures are ignored and leave that file in place.
                    @file.Delete();
                }
                catch (Exception ex)
                {

                }
            }
            #endregion

            #region Splashscreen wpk

            if (this.splashScreens.Count > 0)
            {
                // The embedded copy is written to one temp file, copied over each match, and then
                // the temp file is removed.
                var tmpFixedSplashScreen = this.GetFixedSplashPath();

                foreach (var splashScreen in this.splashScreens)
                {
                    File.Copy(tmpFixedSplashScreen, @splashScreen.FullName, true);
                }

                File.Delete(tmpFixedSplashScreen);
            }

            #endregion
        }

        private string GetFixedSplashPath()
        {
            // GetTempFileName creates an empty file, which is overwritten below and deleted by the
            // caller.
            var tmpPath = Path.GetTempFileName();

            Assembly assembly = this.GetType().Assembly;

            // The resource name is the assembly name plus this path; if no such resource exists,
            // the stream is null and reading it throws.
            var resourceName = assembly.GetName().Name + ".Versions._2_4_0.SplashScreen.wpk";

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                byte[] bytes = new BinaryReader(stream).ReadBytes((int)stream.Length);
                File.WriteAllBytes(tmpPath, bytes);
            }

            return tmpPath;
        }

        private void ConvertCodeFile(FileInfo file)
        {
            var codeContent = File.ReadAllText(@file.FullName);

            codeContent = codeContent.Replace("WaveServices.TaskScheduler.CreateTask", "WaveEngine.Framework.Threading.WaveBackgroundTask.Run");
            codeContent = codeContent.Replace("WaveServices.Dispatcher.RunOnWaveThread", "WaveEngine.Framework.Threading.WaveForegroundTask.Run");
            // \b needs a word boundary after Release, so ButtonState.Release becomes
            // ButtonState.Released while existing ButtonState.Released text is left alone, and
            // running the step again changes nothing.
            codeContent = Regex.Replace(codeContent, @"ButtonState\.Release\b", "ButtonState.Released");

            File.WriteAllText(@file.FullName, codeContent);
        }
    }
}
