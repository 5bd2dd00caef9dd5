/*
 * Each test copies the example game into a fresh temporary folder, so tests that edit the game
 * info never touch the source files. Build then runs xbuild on Export.proj and returns its exit
 * code and log. The success tests run the default target and check files in the output folder. The
 * failure tests pick a single target (/t:Export, /t:Optimize or /t:Bundle), sometimes with an
 * extra property. Dispose deletes the folder, which holds the game copy, the bin output and the
 * obj intermediates.
 */
using System;
using System.Diagnostics;
using System.IO;
using WaveEngine.Common.Serialization;
using Xunit;

namespace WaveEngine.Tests.Tasks
{
    /// <summary>
    /// The MSBuild tasks run by Mono's xbuild from the example project (Export.proj) on a copy of
    /// the example game (Game/): a .weproj, its game info, a scene and a texture with its info file.
    /// </summary>
    public class TargetsTasksTests : IDisposable
    {
        /// <summary>
        /// The name is unique per instance, so tests run in parallel don't share a game copy or an
        /// output folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "tasks-" + Guid.NewGuid().ToString("N"));

        private readonly string game;

        private readonly string output;

        public TargetsTasksTests()
        {
            this.game = Path.Combine(this.folder, "Game");
            this.output = Path.Combine(this.folder, "bin");
            string source = Path.Combine(TestsFolder, "Tasks", "Game");
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // Substring drops the source folder and its separator, leaving the relative path:
                // .../Tasks/Game/Content/Game.wgame becomes Content/Game.wgame under this.game.
                string target = Path.Combine(this.game, file.Substring(source.Length + 1));
                // File.Copy does not create missing folders, so each target folder is made first.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        /// <summary>
        /// Three levels up from bin/&lt;configuration&gt;/&lt;framework&gt;/ is the tests project
        /// folder.
        /// </summary>
        private static string TestsFolder => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../.."));

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void TheExampleBuildExportsTheAssetsConvertsTheContentAndNamesTheBundle()
        {
            Assert.Equal(0, this.Build(out string log));

            // FileInfo.Length throws if the file is missing, so this line checks both that the
            // file exists and that it is not empty.
            Assert.True(new FileInfo(Path.Combine(this.output, "Content/Textures/Logo.png.wpk")).Length > 0);
            Assert.True(File.Exists(Path.Combine(this.output, "Content", SerializerProtobuf.ProtoSchemaFileName)));
            // The converted scene must no longer hold the "<Scene" text that the game's scene file
            // has.
            Assert.DoesNotContain("<Scene", File.ReadAllText(Path.Combine(this.output, "Content/Scenes/Main.wscene")));
            Assert.Contains("Bundle: Content/Textures/Logo.png.wpk", log);
            Assert.Contains("Content files: Content/Textures/Logo.png.wpk;", log);
        }

        [Fact]
        public void AGameThatAsksForNoBinaryResourcesKeepsItsContent()
        {
            string gameInfo = Path.Combine(this.game, "Content/Game.wgame");
            // This flips the flag in the copy only, and it relies on that exact text being in the
            // game info.
            File.WriteAllText(gameInfo, File.ReadAllText(gameInfo).Replace("UseBinaryResources>true<", "UseBinaryResources>false<"));

            Assert.Equal(0, this.Build(out string log));

            Assert.Contains("No Resources Optimization", log);
            Assert.False(File.Exists(Path.Combine(this.output, "Content", SerializerProtobuf.ProtoSchemaFileName)));
            // With no optimization, the output scene must match the game's scene text exactly.
            Assert.Equal(File.ReadAllText(Path.Combine(this.game, "Content/Scenes/Main.wscene")), File.ReadAllText(Path.Combine(this.output, "Content/Scenes/Main.wscene")));
        }

        [Fact]
        public void AnUnknownPlatformOrAMissingProjectFailsTheExport()
        {
            // The extra arguments come after the properties Build sets, so this override relies on
            // the later value taking effect.
            Assert.NotEqual(0, this.Build(out string log, "/t:Export", "/p:GamePlatform=Amiga"));
            Assert.Contains("error : [AssetExporter] Invalid Platform parameter.", log);

            Assert.NotEqual(0, this.Build(out log, "/t:Export", $"/p:GameDir={this.folder}/none/"));
            Assert.Contains($"error : [AssetExporter] The project {this.folder}/none/ does not exist", log);
        }

        [Fact]
        public void AnOutputFolderThatDoesNotExistFailsTheConversion()
        {
            // Optimize runs alone, so nothing has created the bin output folder beforehand.
            Assert.NotEqual(0, this.Build(out string log, "/t:Optimize"));
            Assert.Contains("error : Error executing task ProtoExporter: Could not find a part of the path", log);
        }

        [Fact]
        public void AnOutputWithoutExportedAssetsLeavesARequiredInputUnset()
        {
            // This creates an empty output Content folder, so the Bundle target runs with no
            // exported assets to collect.
            Directory.CreateDirectory(Path.Combine(this.output, "Content"));

            Assert.NotEqual(0, this.Build(out string log, "/t:Bundle"));
            Assert.Contains("Required property 'Inputs' not set.", log);
        }

        /// <summary>
        /// Runs xbuild on the example project with the tasks built beside these tests (same
        /// configuration), and gives its exit code and output.
        /// </summary>
        private int Build(out string log, params string[] args)
        {
            // The configuration is the name of the folder above the framework folder, for example
            // "Debug".
            string configuration = Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));
            string tasks = Path.GetFullPath(Path.Combine(TestsFolder, "../WaveEngine.Targets.Tasks/bin", configuration, "net48")) + "/";
            string project = Path.Combine(TestsFolder, "Tasks", "Export.proj");
            // Every folder path ends in a separator, as the project joins file names directly onto
            // these properties.
            string properties = $"/p:TasksDir={tasks} /p:GameDir={this.game}/ /p:OutDir={this.output}/ /p:IntermediateDir={this.folder}/obj/";
            var start = new ProcessStartInfo("xbuild", $"/nologo \"{project}\" {properties} {string.Join(" ", args)}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(start))
            {
                // The log is read fully before waiting, so xbuild cannot block on a full output
                // pipe.
                log = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The exit code is returned, and the log goes out through the out parameter.
                return process.ExitCode;
            }
        }
    }
}
