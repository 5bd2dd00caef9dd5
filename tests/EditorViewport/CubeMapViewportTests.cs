using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Core.ViewModels;
using WaveEditor.WaveIntegration;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Framework.Models;
using WaveEngine.Materials;
using WaveEngine.Tests.Adapter;
using Xunit;
using static WaveEngine.Tests.EditorViewport.ViewportTests;

namespace WaveEngine.Tests.EditorViewport
{
    /// <summary>
    /// A cube map made as Create Cubemap makes it, its faces coloured as the viewer's face buttons
    /// replace them, drawn in the editor's viewport by a skybox on a camera entity (its asset row
    /// set as the entity details set it) and by an environment material dropped on a sphere; and
    /// the game built from the project.
    /// </summary>
    public class CubeMapViewportTests
    {
        private const int Width = 320;

        private const int Height = 240;

        private const int GameWidth = 800;

        private const int GameHeight = 600;

        /// <summary>
        /// The face colours, in the cube map's order: +X, -X, +Y, -Y, +Z, -Z.
        /// </summary>
        private static readonly Color[] FaceColors = { Color.Red, Color.Lime, Color.Blue, Color.Yellow, Color.Magenta, Color.Cyan };

        [Fact]
        public void ASkyboxAndAnEnvironmentMaterialDrawTheCubeMapInTheViewportAndInTheBuiltGame()
        {
            string[] result = AdapterDomain.Run(SkyboxAndSphere);

            // Without the sky the frame's corners are the editor's background; with it they are
            // the -Z face of the cube map, which the viewport camera looks along.
            Assert.DoesNotContain(result[0].Split(','), c => FaceColors.Any(f => f.Name == c));
            Assert.Equal("Cyan,Cyan", result[1]);

            // The white sphere shows no face of the cube map; with the environment material it
            // reflects the faces around it. The scene keeps the cube map's path in both.
            Assert.Equal("0", result[2]);
            Assert.InRange(int.Parse(result[3]), 3, 4);
            Assert.Contains(":CubemapPath>Cubemap.cubemap.wpk</", result[4]);
            Assert.Contains(":EnvironmentPath>Cubemap.cubemap.wpk</", result[4]);

            // The game built as the README builds it draws the same through the scene's camera.
            var start = new ProcessStartInfo("xbuild", $"Viewport_Game_Linux.sln /p:WaveEngineDir={AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')}/") { WorkingDirectory = result[5], UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables.Remove("MSBuildExtensionsPath");
            start.EnvironmentVariables.Remove("MSBuildSDKsPath");
            var build = Process.Start(start);
            string log = build.StandardOutput.ReadToEnd();
            build.WaitForExit();
            Assert.True(build.ExitCode == 0, log);
            byte[] game = GameFrame(Path.Combine(result[5], "Launchers", "Linux", "bin", "Debug", "Viewport_Game.exe"));
            Assert.Equal("Cyan,Cyan", Corners(game, GameWidth));
            Assert.InRange(SphereFaces(game, GameWidth, GameHeight), 3, 4);
        }

        private static string[] SkyboxAndSphere()
        {
            var app = Open();
            AssetVM cubemap = Wait(app, WaveEditorServices.ProjectService.AssetFolder.AddNewCubemap()).Result;
            for (int face = 0; face < 6; face++)
            {
                using (var image = new Bitmap(16, 16))
                using (var graphics = Graphics.FromImage(image))
                {
                    graphics.Clear(FaceColors[face]);
                    image.Save(Path.Combine(cubemap.FullPath, WaveEditor.Exporter.Exporters.CubeMapExporter.Faces[face] + ".png"), ImageFormat.Png);
                }
            }

            Wait(app, cubemap.ExportAsset());
            string path = cubemap.ExportPaths.Single().Path;

            Send(app, new CreateCameraMessage(CreateCameraMessage.CameraType.FixedCamera3D));
            byte[] before = (byte[])Frames(app, 2).Clone();
            var skybox = new ComponentVM(typeof(Skybox));
            WaveEditorServices.ProjectService.CurrentScene.FindEntity("camera3D").AddComponent(skybox);
            skybox.Properties["CubemapPath"].Value = path;
            byte[] sky = (byte[])Frames(app, 3).Clone();

            Send(app, new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Sphere));
            Send(app, new SelectEntityMessage(new List<string>()));
            int plain = SphereFaces(Frames(app, 2), Width, Height);
            string materialPath = Path.Combine(WaveEditorServices.ProjectService.AssetFolder.FullPath, "Mirror.wmat");
            WaveEditorServices.SerializationService.Serialize(materialPath, new MaterialModel() { Material = new EnvironmentMaterial() { EnvironmentPath = path } });
            Send(app, new LoadMaterialMessage(new MaterialVM(materialPath), new WaveEngine.Common.Math.Vector2(Width / 2, Height / 2)));
            int mirror = SphereFaces(Frames(app, 2), Width, Height);

            WaveEditorServices.ProjectService.SaveProject();
            string saved = File.ReadAllText(WaveEditorServices.ProjectService.CurrentScene.FullPath);

            // Play saves the scene with its camera switched on, as the game needs it.
            Send(app, new SimulateMessage(SimulateMessage.ActionType.Play));
            Send(app, new SimulateMessage(SimulateMessage.ActionType.Stop));
            return new[] { Corners(before, Width), Corners(sky, Width), plain.ToString(), mirror.ToString(), saved, Path.GetDirectoryName(WaveEditorServices.ProjectService.CurrentProject.FullPath) };
        }

        /// <summary>
        /// Runs the game's frames until the editor's task has ended.
        /// </summary>
        private static T Wait<T>(GameApp app, T task)
            where T : Task
        {
            while (!task.IsCompleted)
            {
                Frames(app, 1);
                Thread.Sleep(20);
            }

            task.Wait();
            return task;
        }

        /// <summary>
        /// Runs the built game from its folder, as the README runs it, and reads its window (RGBA
        /// rows) once it has drawn a few frames.
        /// </summary>
        internal static byte[] GameFrame(string exe)
        {
            var start = new ProcessStartInfo("mono", $"\"{exe}\"") { WorkingDirectory = Path.GetDirectoryName(exe), UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            var output = new System.Text.StringBuilder();
            using (var game = Process.Start(start))
            {
                game.OutputDataReceived += (s, e) => { lock (output) { output.AppendLine(e.Data); } };
                game.ErrorDataReceived += (s, e) => { lock (output) { output.AppendLine(e.Data); } };
                game.BeginOutputReadLine();
                game.BeginErrorReadLine();
                try
                {
                    string window = string.Empty;
                    var timeout = DateTime.UtcNow.AddSeconds(60);
                    while (window.Length == 0)
                    {
                        Assert.False(game.HasExited && game.WaitForExit(5000), $"The game ended ({(game.HasExited ? game.ExitCode : 0)}): {output}");
                        Assert.True(DateTime.UtcNow < timeout, "The game shows no window");
                        Thread.Sleep(500);
                        var search = Process.Start(new ProcessStartInfo("xdotool", $"search --onlyvisible --pid {game.Id}") { UseShellExecute = false, RedirectStandardOutput = true });
                        window = search.StandardOutput.ReadToEnd().Trim();
                        search.WaitForExit();
                    }

                    Thread.Sleep(3000);
                    Gtk.Application.Init();
                    using (var pixbuf = Gdk.Pixbuf.FromDrawable(Gdk.Window.ForeignNew(uint.Parse(window.Split('\n')[0])), Gdk.Colormap.System, 0, 0, 0, 0, GameWidth, GameHeight))
                    {
                        var frame = new byte[GameWidth * GameHeight * 4];
                        var rows = new byte[pixbuf.Rowstride * GameHeight];
                        Marshal.Copy(pixbuf.Pixels, rows, 0, rows.Length);
                        for (int i = 0; i < GameWidth * GameHeight; i++)
                        {
                            Array.Copy(rows, ((i / GameWidth) * pixbuf.Rowstride) + ((i % GameWidth) * pixbuf.NChannels), frame, i * 4, 3);
                        }

                        return frame;
                    }
                }
                finally
                {
                    if (!game.HasExited)
                    {
                        game.Kill();
                    }
                }
            }
        }

        private static string Corners(byte[] frame, int width)
        {
            return Name(frame, width, 5, 5) + "," + Name(frame, width, width - 5, 5);
        }

        /// <summary>
        /// Counts the faces of the cube map other than the sky's (-Z and -Y) seen on the sphere in
        /// the middle of a frame.
        /// </summary>
        private static int SphereFaces(byte[] frame, int width, int height)
        {
            var names = new HashSet<string>();
            for (int y = (height / 2) - 20; y < (height / 2) + 20; y++)
            {
                for (int x = (width / 2) - 20; x < (width / 2) + 20; x++)
                {
                    names.Add(Name(frame, width, x, y));
                }
            }

            return FaceColors.Count(c => c != Color.Cyan && c != Color.Yellow && names.Contains(c.Name));
        }

        /// <summary>
        /// Gets the name of the face colour at a point of a frame, or its RGB value.
        /// </summary>
        private static string Name(byte[] frame, int width, int x, int y)
        {
            int i = ((y * width) + x) * 4;
            Color color = FaceColors.FirstOrDefault(c => c.R == frame[i] && c.G == frame[i + 1] && c.B == frame[i + 2]);
            return color.IsEmpty ? $"{frame[i]} {frame[i + 1]} {frame[i + 2]}" : color.Name;
        }
    }
}
