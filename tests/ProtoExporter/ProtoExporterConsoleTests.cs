/*
 * Runs the built exporter as a separate Mono process over a dlls folder that holds a Content
 * folder, then checks its exit code, its error output and the files it leaves. Each test gets a
 * fresh folder from ProtoContent.NewFolder, which Dispose deletes.
 */
using System;
using System.Diagnostics;
using System.IO;
using WaveEngine.Common.Math;
using WaveEngine.Common.Serialization;
using WaveEngine.Framework;
using WaveEngine.Tests.Framework;
using Xunit;

namespace WaveEngine.Tests.ProtoExporter
{
    /// <summary>
    /// The proto exporter's command line, run under Mono over a game's dlls folder with the content
    /// beside it.
    /// </summary>
    [Collection(FrameworkEnvironment.CollectionName)]
    public class ProtoExporterConsoleTests : IDisposable
    {
        private readonly string dlls = ProtoContent.NewFolder();

        public void Dispose()
        {
            Directory.Delete(this.dlls, true);
        }

        [Fact]
        public void TheDllsFolderAloneConvertsItsContentFolderInPlace()
        {
            File.Copy(typeof(Entity).Assembly.Location, Path.Combine(this.dlls, "WaveEngine.Framework.dll"));
            File.Copy(typeof(Vector3).Assembly.Location, Path.Combine(this.dlls, "WaveEngine.Common.dll"));
            // A game's output folder holds native libraries too: they give no types.
            File.WriteAllText(Path.Combine(this.dlls, "libnative.dll"), "not an assembly");
            string content = Path.Combine(this.dlls, "Content");
            ProtoContent.WriteGame(content);

            // Only the dlls folder is given. The Content folder beside it is converted in place
            // and gains the schema file, and the non-assembly dll must not cause any error output.
            Assert.Equal(0, Run(out string errors, "-d", this.dlls));

            Assert.Equal(string.Empty, errors);
            Assert.True(File.Exists(Path.Combine(content, SerializerProtobuf.ProtoSchemaFileName)));
            // The scene's first byte is no longer '<', so the file is no longer XML.
            Assert.NotEqual((byte)'<', File.ReadAllBytes(Path.Combine(content, ProtoContent.ScenePath))[0]);
        }

        [Fact]
        public void WithoutTheDllsOptionTheUsageIsShownAndNothingIsConverted()
        {
            string content = Path.Combine(this.dlls, "Content");
            ProtoContent.WriteGame(content);

            // The exit code is still 0 even though the required option is missing.
            Assert.Equal(0, Run(out string errors, "-c", content));

            Assert.Contains("Required option 'd, dlls' is missing.", errors);
            Assert.Contains("-d, --dlls", errors);
            Assert.False(File.Exists(Path.Combine(content, SerializerProtobuf.ProtoSchemaFileName)));
        }

        [Fact]
        public void ADllsFolderThatDoesNotExistEndsTheRun()
        {
            Assert.NotEqual(0, Run(out string errors, "-d", Path.Combine(this.dlls, "missing")));
            Assert.Contains("DirectoryNotFoundException", errors);
        }

        /// <summary>
        /// Runs the program built beside these tests (same configuration) and gives its exit code
        /// and error output.
        /// </summary>
        private static int Run(out string errors, params string[] args)
        {
            // For a base folder such as ".../bin/Debug/net48/", trimming the slash and taking the
            // parent's name gives "Debug". The program path climbs four folders and enters the
            // console project's bin/Debug/net48.
            string testFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string configuration = Path.GetFileName(Path.GetDirectoryName(testFolder));
            string program = Path.GetFullPath(Path.Combine(testFolder, "../../../../WaveEditor.ProtoExporter.Console/bin", configuration, "net48/WaveEditor.ProtoExporter.Console.exe"));
            // Each argument is wrapped in double quotes so that paths with spaces stay single
            // arguments.
            var start = new ProcessStartInfo("mono", $"\"{program}\" {string.Join(" ", Array.ConvertAll(args, a => $"\"{a}\""))}")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(start))
            {
                // Standard error is read to the end before WaitForExit, so a full pipe buffer
                // cannot block the child process while the test waits on it.
                errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
