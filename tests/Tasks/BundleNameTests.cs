/*
 * Runs Mono's xbuild on the example project Export.proj against the example game in the tests
 * folder, with an output path that holds "MyContentBuild". It checks that the logged bundle and
 * content-file names begin at "Content/". Each test instance gets its own temporary folder, and
 * Dispose deletes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WaveEngine.Tests.Tasks
{
    /// <summary>
    /// The bundle names that the example project (Export.proj) gives the exported assets of the
    /// example game when its output folder's own path holds the content folder's name.
    /// </summary>
    public class BundleNameTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so every instance writes to a folder
        /// of its own.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "bundle-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The recursive delete removes everything xbuild wrote under out and obj.
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void AnOutputFolderNamedLikeTheContentFolderGivesNamesFromTheContentFolderItself()
        {
            // The test binaries sit in bin/<configuration>/<framework>/, so
            // .../tests/bin/Debug/net48/ climbs three levels to .../tests.
            string tests = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../.."));
            // Trimming the trailing separator makes GetDirectoryName return the parent folder:
            // .../bin/Debug/net48/ becomes .../bin/Debug, whose name is "Debug".
            string configuration = Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));
            string tasks = Path.GetFullPath(Path.Combine(tests, "../WaveEngine.Targets.Tasks/bin", configuration, "net48")) + "/";
            // OutDir is the case under test: "MyContentBuild" contains the word "Content".
            string properties = $"/p:TasksDir={tasks} /p:GameDir={tests}/Tasks/Game/ /p:OutDir={this.folder}/MyContentBuild/out/ /p:IntermediateDir={this.folder}/obj/";
            var start = new ProcessStartInfo("xbuild", $"/nologo \"{tests}/Tasks/Export.proj\" {properties}") { UseShellExecute = false, RedirectStandardOutput = true };
            string log;
            using (var process = Process.Start(start))
            {
                // Standard output is read to its end before WaitForExit, so a full pipe buffer
                // cannot stall xbuild.
                log = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // On failure, the whole build log becomes the assertion message.
                Assert.True(process.ExitCode == 0, log);
            }

            Assert.Contains("Bundle: Content/Textures/Logo.png.wpk", log);
            Assert.Contains("Content files: Content/Textures/Logo.png.wpk;", log);
        }
    }
}
