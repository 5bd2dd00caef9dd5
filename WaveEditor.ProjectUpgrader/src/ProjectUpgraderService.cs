/*
 * Checks whether a project file is older than the newest known format and upgrades it in place by
 * running each version step in ascending order. UpgradeProject does all its work on a background
 * task. It deletes build output, zips a backup, sends Trace output to a log file beside the
 * project and to the console, reads the stored version, then runs every mapped strategy whose key
 * is above that version. The static map is shared by all instances and is filled once, in
 * ascending key order, which both the obsolete check and the upgrade loop depend on.
 */
namespace WaveEditor.ProjectUpgrader
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using Versions;
    using Versions._2_1_0;
    using WaveEditor.ProjectUpgrader.Shared.Versions._2_2_0;
    using WaveEditor.ProjectUpgrader.Shared.Versions._2_3_0;
    using WaveEditor.ProjectUpgrader.Shared.Versions._2_4_0;
    using WaveEditor.ProjectUpgrader.Shared.Versions._2_5_0;

    public class ProjectUpgraderService
    {
        /// <summary>
        /// Name of the log file written into the project's folder; it is also passed as the
        /// listener's first name before SetTrace renames the listener.
        /// </summary>
        private const string ReportFile = "UpgradeLog.txt";

        private static string IntermediateFolderName = "Intermediate";
        private static string PackagesFolderName = "Packages";
        /// <summary>
        /// Each key is the version a project must be below for that strategy to run, so the keys
        /// act as thresholds rather than source versions.
        /// </summary>
        private static Dictionary<Version, UpgradeStrategyBase> versionMap = new Dictionary<Version, UpgradeStrategyBase>();

        //Add a new version to the dictionary whenever the project format changes and inherit from UpgradeStrategyBase
        static ProjectUpgraderService()
        {
            // A step runs when the project version is below its key, so a project with no
            // version runs all five steps in turn.
            versionMap.Add(new Version(1, 0, 0, 0), new Upgrade_2_0_6_To_2_1_0());
            versionMap.Add(new Version(2, 0, 0, 0), new Upgrade_2_1_0_To_2_2_0());
            versionMap.Add(new Version(2, 3, 0, 0), new Upgrade_2_2_0_To_2_3_0());
            versionMap.Add(new Version(2, 4, 0, 0), new Upgrade_2_3_0_To_2_4_0());
            versionMap.Add(new Version(2, 5, 0, 0), new Upgrade_2_4_0_To_2_5_0());
        }

        public bool IsObsoleteProjectFormat(string projectPath)
        {
            bool obsoleteFormat = false;

            var version = this.GetProjectFormatVersion(projectPath);

            // The last key in enumeration order is taken as the newest format; keys are added in
            // ascending order, so that key is 2.5.0.0.
            var keys = versionMap.Keys.ToList();
            if (keys[keys.Count-1] > version)
            {
                obsoleteFormat = true;
            }

            return obsoleteFormat;
        }

        public async Task<string> UpgradeProject(string projectPath, bool createBackup = true)
        {
            string reportPath = null;

            // The work runs on a thread-pool task, and reportPath is assigned inside it but read
            // only after the await, so the caller gets the log path once every step has finished.
            // An exception from any step comes through the await and the remaining steps are
            // skipped.
            await Task.Factory.StartNew(() =>
            {
                Console.WriteLine($"Project {Path.GetFileNameWithoutExtension(projectPath)} has obsolete format so it's necessary to upgrade");

                var projectFolder = Path.GetDirectoryName(projectPath);
                reportPath = Path.Combine(projectFolder, ProjectUpgraderService.ReportFile);

                // Cleaning runs before the backup, so the zip leaves out Intermediate, Packages,
                // bin and obj. Its locked-folder messages are traced before SetTrace, so they
                // reach the listeners present at that time rather than the log file.
                this.CleanProject(projectFolder);

                if (createBackup)
                {
                    // The backup is named after the project file and zips the folder that holds
                    // it.
                    this.CreateBackup(projectPath);
                }

                this.SetTrace(reportPath);

                // The version is read after cleaning and backup but before any step, so the loop
                // starts from the version stored on disk.
                Version version = this.GetProjectFormatVersion(projectPath);

                foreach (var destVersion in versionMap.Keys)
                {
                    if (version < destVersion)
                    {
                        System.Diagnostics.Trace.Write($"Start upgrade to {destVersion} .....................");

                        var upgradeStrategy = versionMap[destVersion];

                        upgradeStrategy.Upgrade(projectPath);

                        version = destVersion;
                        System.Diagnostics.Trace.Write("OK");
                        System.Diagnostics.Trace.WriteLine("");
                        // When a strategy sets Notes, they are written to the log after that
                        // step's OK line.
                        if (upgradeStrategy.Notes != null)
                        {
                            System.Diagnostics.Trace.WriteLine("Version notes: =====================================");
                            System.Diagnostics.Trace.WriteLine(upgradeStrategy.Notes);
                            System.Diagnostics.Trace.WriteLine("====================================================");
                        }
                    }
                }

                Console.WriteLine("Finish upgrade project.");

                // The log file is closed, so the program's later trace output does not go on into it.
                Trace.Listeners["UpgradeLog"].Close();
                Trace.Listeners.Remove("UpgradeLog");
            });

            return reportPath;
        }

        private void SetTrace(string reportPath)
        {
            // Removes every process-wide listener, including the default one, so the upgrade's
            // Trace output only goes to the log file and the console.
            Trace.Listeners.Clear();
            // The listener is looked up by the name UpgradeLog when the upgrade finishes, so the
            // name set next must match that lookup.
            var traceListener = new TextWriterTraceListener(reportPath, ProjectUpgraderService.ReportFile);
            traceListener.Name = "UpgradeLog";
            traceListener.TraceOutputOptions = TraceOptions.DateTime | TraceOptions.ThreadId;

            // Passing false sends console output to standard output rather than standard error.
            var consoleTraceListener = new ConsoleTraceListener(false);
            consoleTraceListener.TraceOutputOptions = TraceOptions.DateTime;

            Trace.Listeners.Add(traceListener);
            Trace.Listeners.Add(consoleTraceListener);

            // Flushing after every write puts each traced line into the log file straight away.
            Trace.AutoFlush = true;
        }

        private Version GetProjectFormatVersion(string projectPath)
        {
            // Starts at 0.0, which is below every key, so a null or empty path, or a file without
            // a Version element, counts as the oldest format.
            var version = new Version();

            if(string.IsNullOrEmpty(projectPath))
            {
                return version;
            }

            // Loads the whole project file as XML; a missing file or malformed XML throws here.
            var document = XDocument.Load(projectPath);
            var versionName = XName.Get("Version", "WaveEngine.Framework.Models");
            var root = document.Descendants(versionName).FirstOrDefault();

            // The Version element holds a DataContract-serialized System.Version whose fields
            // appear as _Major, _Minor, _Build and _Revision children; if one is missing, First
            // throws.
            if (root != null && !string.IsNullOrEmpty(root.Value))
            {
                var partName = XName.Get("_Build", "http://schemas.datacontract.org/2004/07/System");
                var build = root.Descendants(partName).First().Value;

                partName = XName.Get("_Major", "http://schemas.datacontract.org/2004/07/System");
                var major = root.Descendants(partName).First().Value;

                partName = XName.Get("_Minor", "http://schemas.datacontract.org/2004/07/System");
                var minor = root.Descendants(partName).First().Value;

                partName = XName.Get("_Revision", "http://schemas.datacontract.org/2004/07/System");
                var revision = root.Descendants(partName).First().Value;

                // The parts are put back in Version's own order, e.g. _Major 2, _Minor 4, _Build
                // 0, _Revision 0 gives 2.4.0.0. If the parse fails, TryParse sets version to null.
                Version.TryParse($"{major}.{minor}.{build}.{revision}", out version);
            }
            return version;
        }

        private void CreateBackup(string projectPath)
        {
            if(string.IsNullOrEmpty(projectPath))
            {
                throw new Exception("ProjectPath is null or empty");
            }

            var name = Path.GetFileNameWithoutExtension(projectPath);
            var projectFolder = Path.GetDirectoryName(projectPath);
            // Zipping into the temp folder keeps the archive from being written inside the folder
            // being zipped. An existing temp file is removed first because CreateFromDirectory
            // will not overwrite it.
            var tempFile = Path.Combine(Path.GetTempPath(), $"{name}.backup.zip");
            var backupFileName = Path.Combine(projectFolder, $"{name}.backup.zip");

            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }

            Console.Write($"Creating backup {backupFileName}.....................");
            System.IO.Compression.ZipFile.CreateFromDirectory(projectFolder, tempFile);

            // File.Move will not replace an existing file, so an earlier backup is deleted before
            // the move.
            if(File.Exists(backupFileName))
            {
                File.Delete(backupFileName);
            }

            File.Move(tempFile, backupFileName);
            Console.Write("OK\n");
        }

        /// <summary>
        /// Deletes generated folders: Intermediate and Packages at the top of the project folder,
        /// and every bin or obj folder at any depth.
        /// </summary>
        private void CleanProject(string projectFolderPath)
        {
            if(string.IsNullOrEmpty(projectFolderPath))
            {
                throw new Exception("ProjectFolder path is null or empty");
            }

            var intermediateFolder = Path.Combine(projectFolderPath, ProjectUpgraderService.IntermediateFolderName);
            if (Directory.Exists(intermediateFolder))
            {
                // A folder that cannot be deleted is logged as locked and left in place, and
                // cleaning goes on with the rest.
                try
                {
                    Directory.Delete(intermediateFolder, true);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"The folder {intermediateFolder} is locked");
                }
            }

            var packagesFolder = Path.Combine(projectFolderPath, ProjectUpgraderService.PackagesFolderName);
            if (Directory.Exists(packagesFolder))
            {
                try
                {
                    Directory.Delete(packagesFolder, true);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"The folder {packagesFolder} is locked");
                }
            }

            var directory = new DirectoryInfo(projectFolderPath);
            // This list is built after the Intermediate and Packages deletions, so bin and obj
            // folders inside them no longer appear. An obj nested in a bin deleted earlier in the
            // loop is still listed; its Delete throws and it is logged as locked.
            var directoriesToDelete = directory.GetDirectories("*.*", SearchOption.AllDirectories).Where(d => d.Name == "bin" || d.Name == "obj");

            foreach (var binDir in directoriesToDelete)
            {
                try
                {
                    Directory.Delete(binDir.FullName, true);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"The folder {binDir.FullName} is locked");
                }
            }

            // This name comes from the folder, while CreateBackup names the zip after the project
            // file. The two match only when the project file and its folder share a name, e.g.
            // Game/Game.weproj.
            var backupFile = Path.Combine(projectFolderPath, $"{Path.GetFileName(projectFolderPath)}.backup.zip");
            if (File.Exists(backupFile))
            {
                File.Delete(backupFile);
            }
        }
    }
}
