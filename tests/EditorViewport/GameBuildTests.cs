using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.WaveIntegration;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models;
using WaveEngine.Materials;
using WaveEngine.Tests.Adapter;
using Xunit;
using static WaveEngine.Tests.EditorViewport.ViewportTests;

namespace WaveEngine.Tests.EditorViewport
{
    /// <summary>
    /// A game built from a new project as the README builds it (<c>xbuild Name_Linux.sln</c>,
    /// whose launcher exports the content with the engine's tasks), run from its output folder:
    /// a sprite of an imported texture, an imported model and a material dropped on a cube all
    /// draw, with binary resources (the new project's game info asks for them) and, built again,
    /// without.
    /// </summary>
    public class GameBuildTests
    {
        private const int GameWidth = 800;

        [Fact]
        public void AGameBuiltFromTheProjectDrawsItsSpriteModelAndMaterialWithAndWithoutBinaryResources()
        {
            string project = AdapterDomain.Run(SpriteModelAndMaterial);
            string output = Path.Combine(project, "Launchers", "Linux", "bin", "Debug");

            Assert.True(Build(project, "Viewport_Game", out string log), log);
            Assert.True(File.Exists(Path.Combine(output, "Content", "proto.wschema")), log);
            AssertDraws(Path.Combine(output, "Viewport_Game.exe"), "binary");

            string gameInfo = Path.Combine(project, "Viewport_Game.wgame");
            File.WriteAllText(gameInfo, File.ReadAllText(gameInfo).Replace("UseBinaryResources>true<", "UseBinaryResources>false<"));
            Assert.True(Build(project, "Viewport_Game", out log), log);
            Assert.False(File.Exists(Path.Combine(output, "Content", "proto.wschema")), log);
            AssertDraws(Path.Combine(output, "Viewport_Game.exe"), "xml");
        }

        [Fact]
        public void AProjectOpenedInTheEditorThenBuiltWithXbuildStarts()
        {
            // The open compiles the game's scripts; the launcher's own build must still compile.
            string project = AdapterDomain.Run(OpenANewProject);

            Assert.True(Build(project, "Opened", out string log), log);
            Assert.DoesNotContain("Skipping target \"CoreCompile\"", log);
            Assert.NotNull(CubeMapViewportTests.GameFrame(Path.Combine(project, "Launchers", "Linux", "bin", "Debug", "Opened.exe")));
        }

        [Fact]
        public void TheEditorsBuildLeavesTheProjectOpenAndItsFilesAsTheyWere()
        {
            string[] result = AdapterDomain.Run(BuildTwiceInTheEditor);

            Assert.Equal(new[] { "Built", "Built", "0", "True", "True" }, result);
        }

        /// <summary>
        /// Runs the game and counts the pixels of each colour of its first frames: the model's
        /// four, the cyan sprite and the magenta cube; the frame is kept as a PNG in the temporary
        /// folder.
        /// </summary>
        private static void AssertDraws(string exe, string name)
        {
            byte[] frame = CubeMapViewportTests.GameFrame(exe);
            var counts = HandMadeGltf.Colours(frame, GameWidth).ToDictionary(c => c.Key, c => c.Value.Count);
            counts["cyan"] = Enumerable.Range(0, frame.Length / 4).Count(i => frame[i * 4] < 60 && frame[(i * 4) + 1] > 200 && frame[(i * 4) + 2] > 200);
            counts["magenta"] = Enumerable.Range(0, frame.Length / 4).Count(i => frame[i * 4] > 200 && frame[(i * 4) + 1] < 60 && frame[(i * 4) + 2] > 200);
            using (var image = new Bitmap(GameWidth, frame.Length / 4 / GameWidth))
            {
                for (int i = 0; i < frame.Length / 4; i++)
                {
                    image.SetPixel(i % GameWidth, i / GameWidth, System.Drawing.Color.FromArgb(frame[i * 4], frame[(i * 4) + 1], frame[(i * 4) + 2]));
                }

                image.Save(Path.Combine(Path.GetTempPath(), "GameBuildTests-" + name + ".png"));
            }

            Assert.True(counts.All(c => c.Value > 100), name + ": " + string.Join(", ", counts.Select(c => c.Key + " " + c.Value)));
        }

        /// <summary>
        /// Runs xbuild on the project's solution as the README does.
        /// </summary>
        private static bool Build(string project, string name, out string log)
        {
            var start = new ProcessStartInfo("xbuild", $"{name}_Linux.sln /p:WaveEngineDir={AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')}/") { WorkingDirectory = project, UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables.Remove("MSBuildExtensionsPath");
            start.EnvironmentVariables.Remove("MSBuildSDKsPath");
            using (var build = Process.Start(start))
            {
                log = build.StandardOutput.ReadToEnd();
                build.WaitForExit();
                return build.ExitCode == 0;
            }
        }

        private static string SpriteModelAndMaterial()
        {
            var app = Open();
            var folder = WaveEditorServices.ProjectService.AssetFolder;

            // A magenta material dropped on a cube, the cube then moved aside.
            string material = Path.Combine(folder.FullPath, "Magenta.wmat");
            WaveEditorServices.SerializationService.Serialize(material, new MaterialModel { Material = new StandardMaterial(new WaveEngine.Common.Graphics.Color(255, 0, 255), DefaultLayers.Opaque) { LightingEnabled = false } });
            Wait(app, WaveEditorServices.ProjectService.RefreshOnlyAssetsAndMaterials());
            Send(app, new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Cube));
            Send(app, new LoadMaterialMessage(folder.MaterialsVM.Single(), new Vector2(Width / 2, Height / 2)));
            Send(app, new MoveEntity3DMessage("cube", new Vector3(3, 0, 0)));

            // The hand-made model and its light, both turned to face the camera.
            var facing = Quaternion.CreateFromYawPitchRoll(0, MathHelper.PiOver2, 0);
            Send(app, new CreateLightMessage(CreateLightMessage.LightType.Directional));
            Send(app, new RotateEntity3DMessage("directionalLight", facing));
            var model = Wait(app, HandMadeGltf.Import("tiles.gltf"));
            Send(app, new LoadAssetMessage(model, new Vector2(Width / 2, Height / 2)));
            Send(app, new RotateEntity3DMessage("tiles", facing));
            Send(app, new CreateCameraMessage(CreateCameraMessage.CameraType.FixedCamera3D));

            // A cyan texture imported and dropped in the 2D view, with a 2D camera.
            string source = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "GameBuildTests", Guid.NewGuid().ToString("N"))).FullName, "square.png");
            using (var image = new Bitmap(64, 64))
            using (var graphics = Graphics.FromImage(image))
            {
                graphics.Clear(System.Drawing.Color.Cyan);
                image.Save(source);
            }

            var texture = Wait(app, folder.AddNewAsset(source));
            Send(app, new ModeChangedMessage(ModeChangedMessage.Modes.mode2D));
            Send(app, new LoadAssetMessage(texture, new Vector2(Width / 2, Height / 2)));
            Send(app, new CreateCameraMessage(CreateCameraMessage.CameraType.FixedCamera2D));

            // The 2D camera draws over the 3D one's frame, as the entity details set it.
            var camera2D = WaveEditorServices.ProjectService.CurrentScene.FindEntity("camera2D").ComponentsVM.Single(c => c.Model is Camera2D);
            camera2D.Properties["ClearFlags"].Value = ClearFlags.Depth;
            Send(app, new ModeChangedMessage(ModeChangedMessage.Modes.mode3D));

            // Play saves the scene with its camera switched on, as the game needs it.
            Send(app, new SimulateMessage(SimulateMessage.ActionType.Play));
            Send(app, new SimulateMessage(SimulateMessage.ActionType.Stop));
            return Path.GetDirectoryName(WaveEditorServices.ProjectService.CurrentProject.FullPath);
        }

        /// <summary>
        /// Builds a new project twice as the Project menu does, while the script watcher that the
        /// open turned on sees the build's output; a reload it asks for runs as the main window
        /// runs it. Gives the project open after each build, the number of reloads asked for, and
        /// whether the game info and the scene are the first build's data contract files.
        /// </summary>
        private static string[] BuildTwiceInTheEditor()
        {
            string project = EditorCore.EditorEnvironment.NewProject("Built").Result;
            int reloads = 0;
            WaveEditorServices.MessengerService.Register<ReloadProjectMessage>(project, m => { Interlocked.Increment(ref reloads); WaveEditorServices.ProjectService.ReloadProject(); }, true);
            string[] files = { Path.Combine(project, "Built.wgame"), Path.Combine(project, "Content", "MyScene.wscene") };

            var result = new List<string>();
            string[] first = null;
            for (int build = 0; build < 2; build++)
            {
                WaveEditorServices.ProjectService.BuildProject().Wait();
                Thread.Sleep(3000);
                result.Add(WaveEditorServices.ProjectService.CurrentProject?.Name);
                first = first ?? files.Select(File.ReadAllText).ToArray();
            }

            result.Add(reloads.ToString());
            result.AddRange(files.Select((f, i) => (File.ReadAllText(f) == first[i] && first[i].StartsWith("<")).ToString()));
            return result.ToArray();
        }

        private static string OpenANewProject()
        {
            return EditorCore.EditorEnvironment.NewProject("Opened").Result;
        }
    }
}
