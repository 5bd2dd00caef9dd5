/*
 * Sends Create Cubemap through the editor's messenger, with the main window fixture shared by the
 * EditorWindow collection. The tests check the viewer process the editor starts, the cube map
 * folders and .winfo assets it writes, their exported .wpk files, and the error path when one face
 * has another size. The constructor keeps the General preferences object and its AssetViewerPath,
 * and Dispose puts both back, because the tests either replace that object or point its viewer
 * path at a ViewerStandIn script. CommandLine reads process arguments from /proc, so the test that
 * looks for the real viewer needs a Linux system.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Model;
using WaveEditor.Exporter.Exporters;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;
using WaveEngine.Tests.EditorCore;
using Xunit;
using static WaveEngine.Tests.Editor.EditorWindow;

namespace WaveEngine.Tests.Editor
{
    /// <summary>
    /// Create Cubemap in the main window (the Assets panel's message): the asset made from the
    /// template, its export, and the asset viewer the editor starts on it. The viewer's preference
    /// points at a small script standing in for the viewer: it notes the arguments it was started
    /// with and, when the test gives it a face, puts that face into the cube map as the viewer's
    /// face button does, then ends as a closed viewer does.
    /// </summary>
    [Collection("EditorWindow")]
    public class CubeMapWindowTests : IDisposable
    {
        private readonly MainWindowFixture fixture;

        private readonly GeneralDataModel general;

        private readonly string viewerPath;

        public CubeMapWindowTests(MainWindowFixture fixture)
        {
            this.fixture = fixture;
            // Captured before any test swaps the preferences object or changes its viewer path.
            this.general = (GeneralDataModel)WaveEditorServices.ConfigurationService.Preferences["General"];
            this.viewerPath = this.general.AssetViewerPath;
        }

        public void Dispose()
        {
            // The saved object goes back first, and then its path is reset, which undoes what a
            // ViewerStandIn wrote onto that same object.
            WaveEditorServices.ConfigurationService.Preferences["General"] = this.general;
            this.general.AssetViewerPath = this.viewerPath;
        }

        [Fact]
        public void WithTheReadmesUserDataFileCreateCubemapStartsTheViewerBesideTheEditor()
        {
            WaveEditorServices.ConfigurationService.Preferences["General"] = EditorEnvironment.ReadReadmesUserData().Preferences["General"];

            WaveEditorServices.MessengerService.Send(new CreateAssetMessage(CreateAssetMessage.AssetTypes.Cubemap));

            // The viewer built beside the editor, on the project and the new cube map; it is ended here.
            Process viewer = null;
            // The trailing space after the project file requires a further argument, which is the
            // asset. The assignment inside the lambda keeps the matching process for after the
            // wait.
            RunUntil(() => (viewer = Process.GetProcesses().FirstOrDefault(p => CommandLine(p).Contains($"WaveAssetViewer.exe {this.fixture.ProjectFile} "))) != null);
            string started = CommandLine(viewer);
            // The viewer is killed and its exit awaited so that it does not outlive the test.
            viewer.Kill();
            viewer.WaitForExit();
            // The last argument must end in Cubemap, optional digits, then .cubemap.winfo.
            Assert.Matches(@"/Cubemap\d*\.cubemap\.winfo$", started);
        }

        [Fact]
        public void CreateCubemapTwiceMakesTwoExportedAssetsTheSecondWithItsOwnNameAndOpensEachInTheViewer()
        {
            // Given no face, the script only logs the arguments it was started with.
            var viewer = new ViewerStandIn(null);
            string content = WaveEditorServices.ProjectService.AssetFolder.FullPath;
            // Folders that already exist are recorded so that Except leaves only the ones this
            // test creates.
            var before = Directory.GetDirectories(content, "*.cubemap").ToList();

            WaveEditorServices.MessengerService.Send(new CreateAssetMessage(CreateAssetMessage.AssetTypes.Cubemap));
            // Each creation waits for its viewer start before the next message is sent, so the log
            // holds the starts in creation order.
            RunUntil(() => viewer.Starts.Count == 1);
            WaveEditorServices.MessengerService.Send(new CreateAssetMessage(CreateAssetMessage.AssetTypes.Cubemap));
            RunUntil(() => viewer.Starts.Count == 2);

            // Ordering by length and then by text puts Cubemap.cubemap before Cubemap1.cubemap,
            // and Cubemap9 before Cubemap10.
            var created = Directory.GetDirectories(content, "*.cubemap").Except(before).OrderBy(d => d.Length).ThenBy(d => d).ToList();
            Assert.Equal(2, created.Count);
            Assert.All(created, d => Assert.Matches(@"/Cubemap\d*\.cubemap$", d.Replace('\\', '/')));
            string project = this.fixture.ProjectFile;
            // Each start is logged as "project folder.winfo"; backslashes are normalised on both
            // sides so the paths compare equally.
            Assert.Equal(created.Select(d => $"{project} {d}.winfo".Replace('\\', '/')), viewer.Starts.Select(s => s.Replace('\\', '/')));
            foreach (string folder in created)
            {
                // The folder holds exactly one png for each face named in CubeMapExporter.Faces,
                // and nothing else.
                Assert.Equal(CubeMapExporter.Faces.Select(f => f + ".png").OrderBy(f => f), Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
                var asset = Assert.IsType<CubeMapModel>(WaveEditorServices.SerializationService.Deserialize<AssetModel>(folder + ".winfo").Asset);
                Assert.IsType<CubeMapProfileModel>(asset.Profiles.Single());
                // A successful export leaves a .wpk named after the folder in the temporary WPK
                // directory.
                Assert.True(File.Exists(Path.Combine(WaveEditorServices.ProjectService.TempWPKDirectory, Path.GetFileName(folder) + ".wpk")));
                // The project's asset list is filled in later, so the check is polled rather than
                // asserted once.
                RunUntil(() => WaveEditorServices.ProjectService.CurrentProject.Assets.Values.Any(a => a.Name == Path.GetFileName(folder) && a.AssetType == WaveEngine.Common.Attributes.AssetType.Cubemap));
            }
        }

        [Fact]
        public void AFaceOfAnotherSizeFailsTheExportWithTheExportersMessageAndTheEditorKeepsRunning()
        {
            // A 32 by 32 face; the expected message shows the template's faces are 16 by 16.
            string face = Path.Combine(Path.GetDirectoryName(this.fixture.ProjectFile), "large.png");
            using (var image = new Bitmap(32, 32))
            {
                image.Save(face, ImageFormat.Png);
            }

            // This script deletes the new asset's posx files and copies this image in as posx.png
            // before it logs.
            var viewer = new ViewerStandIn(face);
            var errors = new StringWriter();
            TextWriter error = Console.Error;
            // Console.Error is captured to read the exporter's message, and the finally block
            // always restores it.
            Console.SetError(errors);
            try
            {
                WaveEditorServices.MessengerService.Send(new CreateAssetMessage(CreateAssetMessage.AssetTypes.Cubemap));
                RunUntil(() => viewer.Starts.Count == 1);
                // The last word of the logged start is the .winfo path; removing ".winfo" leaves
                // the asset folder.
                string folder = viewer.Starts[0].Split(' ').Last().Replace(".winfo", string.Empty);

                // Once the viewer has ended, the editor refreshes its assets: the export fails.
                RunUntil(() => errors.ToString().Contains($"The faces of the cube map {folder} must be squares of one size: posx is 32x32, negx is 16x16"));
                // A failed export writes no .wpk.
                Assert.False(File.Exists(Path.Combine(WaveEditorServices.ProjectService.TempWPKDirectory, Path.GetFileName(folder) + ".wpk")));
            }
            finally
            {
                Console.SetError(error);
            }

            // The editor goes on: the project is saved from its menu.
            string scene = WaveEditorServices.ProjectService.CurrentScene.FullPath;
            // Deleting the scene and having Save Project from the menu write it again shows the
            // editor still answers commands after the failed export.
            File.Delete(scene);
            Activate(this.fixture.Window, "_File", "_Save Project");
            Assert.True(File.Exists(scene));
        }

        /// <summary>
        /// /proc/{id}/cmdline separates arguments with NUL bytes, which become spaces here, with
        /// the last one trimmed. An IOException, for a process that has gone, yields an empty
        /// string, so the search simply skips it.
        /// </summary>
        private static string CommandLine(Process process)
        {
            try
            {
                return File.ReadAllText($"/proc/{process.Id}/cmdline").Replace('\0', ' ').TrimEnd();
            }
            catch (IOException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The script the viewer preference points at while a test runs.
        /// </summary>
        private sealed class ViewerStandIn
        {
            private readonly string log;

            public ViewerStandIn(string face)
            {
                string folder = Path.Combine(Path.GetTempPath(), "CubeMapWindowTests", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                this.log = Path.Combine(folder, "starts.txt");
                string script = Path.Combine(folder, "viewer.sh");
                // In the shell, ${2%.winfo} is the second argument with .winfo removed, which is
                // the asset folder whose posx face is replaced.
                string replace = face == null ? string.Empty : $"rm \"${{2%.winfo}}\"/posx.*; cp \"{face}\" \"${{2%.winfo}}/posx.png\"\n";
                // The script performs the optional replacement, then appends its first two
                // arguments to the log; the editor sees it end straight away, as a closed viewer
                // would.
                File.WriteAllText(script, $"#!/bin/sh\n{replace}echo \"$1 $2\" >> \"{this.log}\"\n");
                // The script is made executable before the viewer preference is pointed at it,
                // since the editor starts it directly.
                System.Diagnostics.Process.Start("chmod", $"+x \"{script}\"").WaitForExit();
                ((GeneralDataModel)WaveEditorServices.ConfigurationService.Preferences["General"]).AssetViewerPath = script;
            }

            /// <summary>
            /// Starts is empty until the script has run for the first time and created the log.
            /// </summary>
            public List<string> Starts => File.Exists(this.log) ? File.ReadAllLines(this.log).ToList() : new List<string>();
        }
    }
}
