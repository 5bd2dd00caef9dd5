/*
 * Runs MSBuild Clean and Build on a project, restores NuGet packages for the current solution, and
 * lists WaveEngine package versions that match the running assembly's major and minor version.
 * Build opens a session on the default BuildManager and returns a task that BuildCompleteCallback
 * completes through the shared tcs field, with the built .exe path when asked for. Process
 * launching goes through ProcessService, and preferences and logging go through
 * WaveEditorServices.
 */
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;
using NuGet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Model;
using WaveEditor.Core.ViewModels;
using WaveEngine.Framework.Models.Settings;

namespace WaveEditor.Core.Services
{
    public class BuildService
    {
        private const string BUILDSERVICENAME = "BUILDSERVICE";
        private const int NuGetRestoreRetryCount = 3;

        /// <summary>
        /// Names of the assemblies loaded in the app domain when BaseAssemblies is first read;
        /// assemblies loaded later are not added, because the list is cached.
        /// </summary>
        private static List<string> baseAssemblies;
        public static List<string> BaseAssemblies
        {
            get
            {
                if (baseAssemblies == null)
                {
                    baseAssemblies = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name).ToList();
                }

                return baseAssemblies;
            }
        }

        private List<string> projectAssemblies = new List<string>();
        public List<string> ProjectAssemblies
        {
            get
            {
                return this.projectAssemblies;
            }
        }

        private readonly ProcessService processService;

        public BuildService()
        {
            this.processService = WaveEditorServices.ProcessService;
        }

        /// <summary>
        /// Completion source of the most recent Build call; BuildCompleteCallback completes
        /// whatever is stored here, so each Build call replaces the previous one.
        /// </summary>
        private TaskCompletionSource<string> tcs;
        /// <summary>
        /// Resolves to the path of the first built .exe when runOnSuccessBuild is true and the
        /// build succeeds, otherwise to null; a failed build still resolves, with null, instead of
        /// faulting.
        /// </summary>
        public Task<string> Build(string sourceFile, string configuration, bool runOnSuccessBuild = false, bool detailedSummary = false, string outputPath = null)
        {
            this.tcs = new TaskCompletionSource<string>();
            string projectFile = sourceFile;
            var projects = new ProjectCollection();

            var gp = new Dictionary<string, string>();
            gp.Add("Configuration", configuration);

            if (!string.IsNullOrWhiteSpace(outputPath))
            {
                gp.Add("OutputPath", outputPath);
            }

            // Global properties carry Configuration and the optional OutputPath; the targets run
            // in order, Clean then Build, so each call rebuilds from scratch.
            BuildRequestData data = new BuildRequestData(projectFile, gp, null, new string[] { "Clean", "Build" }, null);
            // One build node per processor; the single BuildLogger at Normal verbosity passes High
            // and Normal importance messages but drops Low ones.
            BuildParameters bp = new BuildParameters(projects)
            {
                MaxNodeCount = Environment.ProcessorCount,
                DetailedSummary = detailedSummary,
                Loggers = new List<Microsoft.Build.Framework.ILogger>
                { new BuildLogger
                    {
                        Verbosity = Microsoft.Build.Framework.LoggerVerbosity.Normal
                    }
                }
            };

            // BeginBuild has to come before PendBuildRequest, and the matching EndBuild is called
            // in BuildCompleteCallback. runOnSuccessBuild travels as the submission's
            // AsyncContext.
            BuildManager.DefaultBuildManager.BeginBuild(bp);
            BuildManager.DefaultBuildManager.PendBuildRequest(data).ExecuteAsync(this.BuildCompleteCallback, runOnSuccessBuild);

            return this.tcs.Task;
        }

        private void BuildCompleteCallback(BuildSubmission submission)
        {
            BuildManager.DefaultBuildManager.EndBuild();
            string outputFile = null;

            if (submission.BuildResult.OverallResult == BuildResultCode.Success)
            {
                WaveEditorServices.LogService.WriteInfo(BUILDSERVICENAME, "BUILD OK");

                if (submission.AsyncContext != null)
                {
                    bool runOnSuccessBuild = false;
                    // AsyncContext holds the boxed bool from Build, so ToString gives "True" or
                    // "False", which TryParse turns back into the flag.
                    bool.TryParse(submission.AsyncContext.ToString(), out runOnSuccessBuild);
                    if (runOnSuccessBuild)
                    {
                        // Search for exe
                        if (submission.BuildResult.ResultsByTarget.ContainsKey("Build"))
                        {
                            var targetOutput = submission.BuildResult.ResultsByTarget["Build"];
                            if (targetOutput.ResultCode == TargetResultCode.Success)
                            {
                                foreach (var item in targetOutput.Items)
                                {
                                    // Case-sensitive match; the first output item of the Build
                                    // target that ends in ".exe" wins.
                                    if (item.ItemSpec.EndsWith(".exe"))
                                    {
                                        outputFile = item.ItemSpec;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                WaveEditorServices.LogService.WriteInfo(BUILDSERVICENAME, "BUILD ERROR");
            }

            // outputFile stays null unless the success path above set it.
            this.tcs.TrySetResult(outputFile);
        }

        /// <summary>
        /// Restores the NuGet packages of the current project's solution.
        /// </summary>
        /// <returns>A task.</returns>
        public async Task<bool> RestoreNugetPackages()
        {
            var project = WaveEditorServices.ProjectService.CurrentProject;
            if (project == null)
            {
                return false;
            }

            var process = "nuget";
            var args = string.Format("restore \"{0}\"", project.SlnPath);
            var workingDirectory = project.SolutionDirectory;

            var restored = false;
            // Makes up to NuGetRestoreRetryCount attempts and stops at the first exit code 0:
            // fail, fail, succeed returns true, and three failures return false. If starting nuget
            // throws, the awaited task faults and the exception escapes, so no retry follows.
            for (int retriesLeft = NuGetRestoreRetryCount; !restored && retriesLeft > 0; retriesLeft--)
            {
                // Hidden window with output captured, so the restore output goes to the log and
                // the shell is not used.
                restored = (await WaveEditorServices.ProcessService.StartProcess(process, args, workingDirectory, true, true, true)).ExitCode == 0;
            }

            return restored;
        }

        public async Task<List<string>> GetLatestWaveVersions()
        {
            // The feed queries run on the thread pool; the result is null when the main feed query
            // throws.
            var versions = await Task.Run(() =>
            {
                var comparer = new PackageComparer();
                var repository = PackageRepositoryFactory.Default.CreateRepository("https://packages.nuget.org/api/v2");
                var packageId = "WaveEngine";
                List<IPackage> packages;
                try
                {
                    packages = repository.FindPackagesById(packageId).ToList();
                }
                catch (Exception exception)
                {
                    WaveEditorServices.LogService.TraceError("Nuget", "Error receiving official nuget packages");
                    WaveEditorServices.LogService.TraceError("Nuget", exception.Message);
                    return null;
                }

                // A missing Nuget preference category is created with a default NugetModel and
                // written back by assigning Preferences.
                if (!WaveEditorServices.ConfigurationService.Preferences.TryGetValue("Nuget", out ISettingCategory nugetModel))
                {
                    nugetModel = new NugetModel();
                    var newDictionary = WaveEditorServices.ConfigurationService.Preferences;
                    newDictionary.Add("Nuget", nugetModel);
                    WaveEditorServices.ConfigurationService.Preferences = newDictionary;
                }

                // When alpha versions are allowed, packages from the nightly feed are appended; a
                // failure there is logged and the main feed's packages are still used.
                if (nugetModel is NugetModel nm && nm.AllowAlphaVersion)
                {
                    try
                    {
                        var alphaRepository = PackageRepositoryFactory.Default.CreateRepository("https://www.myget.org/F/waveengine-nightly/api/v2");
                        packages.AddRange(alphaRepository.FindPackagesById(packageId));
                    }
                    catch (Exception exception)
                    {
                        WaveEditorServices.LogService.TraceError("Nuget", "Error receiving nightly nuget packages");
                        WaveEditorServices.LogService.TraceError("Nuget", exception.Message);
                    }
                }

                // Sorts ascending by version through PackageComparer; equal versions from both
                // feeds are both kept.
                packages.Sort(comparer);

                var result = new List<string>();
                var version = Assembly.GetExecutingAssembly().GetName().Version;

                foreach (var row in packages)
                {
                    var packageVersion = row.Version.Version;
                    // With assembly 2.5.x and packages 2.4.0, 2.5.0, 2.5.1 and 3.0.0, the kept
                    // list is 2.5.0, 2.5.1, which Reverse then turns into newest first.
                    if (packageVersion.Major == version.Major && packageVersion.Minor == version.Minor)
                    {
                        result.Add(row.Version.ToString());
                    }
                }

                result.Reverse();

                return result;
            });

            return versions;
        }

        internal class PackageComparer : IComparer<IPackage>
        {
            public int Compare(IPackage x, IPackage y)
            {
                return x.Version.CompareTo(y.Version);
            }
        }
    }
}
