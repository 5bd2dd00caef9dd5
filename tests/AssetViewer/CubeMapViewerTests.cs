using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using WaveEditor.Core;
using WaveEditor.Exporter.Exporters;
using WaveEngine.Common;
using WaveEngine.Framework.Models;
using WaveEngine.Tests.EditorCore;
using Xunit;

namespace WaveEngine.Tests.AssetViewer
{
    /// <summary>
    /// A cube map in the asset viewer, run as the editor runs it: a face button replaces its face
    /// with a file chosen in the viewer's file dialog, which is typed in through the X server as a
    /// user types it.
    /// </summary>
    public class CubeMapViewerTests
    {
        /// <summary>
        /// The face colours, in the cube map's order: +X, -X, +Y, -Y, +Z, -Z.
        /// </summary>
        private static readonly Color[] FaceColors = { Color.Red, Color.Lime, Color.Blue, Color.Yellow, Color.Magenta, Color.Cyan };

        [Fact]
        public void AFaceReplacedThroughItsButtonIsExportedAgainAndShown()
        {
            string folder = NewCubeMap(out string project);
            string orange = Png(Path.Combine(project, "orange.png"), Color.Orange);

            using (var viewer = new AssetViewerTests.Viewer(project, folder + ".winfo"))
            {
                // The sphere in the view reflects the -X face, which its button shows too.
                viewer.WaitUntil(() => Count(Screen(), Color.Lime, 0, 630) > 100);
                ChooseForLimeFace(viewer, orange);

                viewer.WaitUntil(() => Count(Screen(), Color.Orange, 0, 630) > 100 && Count(Screen(), Color.Lime, 0, 1000) == 0);
                Assert.Equal(File.ReadAllBytes(orange), File.ReadAllBytes(Path.Combine(folder, "negx.png")));
                Assert.Equal(0, viewer.Close());
            }

            // The exported cube map holds the new face: the -X face follows the +X one.
            byte[] output = File.ReadAllBytes(Path.Combine(project, "Intermediate", "Tmp", "Sky.cubemap.wpk"));
            int negx = 16 + 4 + BitConverter.ToInt32(output, 16) + 4;
            Assert.Equal(new byte[] { 255, 165, 0, 255 }, output.Skip(negx).Take(4));
        }

        [Fact]
        public void AFaceChosenFromTheCubeMapsOwnFolderIsKept()
        {
            string folder = NewCubeMap(out string project);
            string negx = Path.Combine(folder, "negx.png");
            byte[] lime = File.ReadAllBytes(negx);

            using (var viewer = new AssetViewerTests.Viewer(project, folder + ".winfo"))
            {
                viewer.WaitUntil(() => Count(Screen(), Color.Lime, 0, 630) > 100);
                // The -X face's own file is chosen again.
                ChooseForLimeFace(viewer, negx);

                viewer.WaitUntil(() => Xdotool("search --onlyvisible --name \"Choose image\"").Length == 0);
                Thread.Sleep(2000);
                Assert.Equal(lime, File.ReadAllBytes(negx));
                Assert.True(Count(Screen(), Color.Lime, 645, 1000) > 100);
                Assert.Equal(0, viewer.Close());
            }
        }

        /// <summary>
        /// Makes a project holding Content/Sky.cubemap, six faces of FaceColors, with its info file.
        /// </summary>
        private static string NewCubeMap(out string project)
        {
            EditorEnvironment.Start();
            project = Path.GetDirectoryName(WaveEditorServices.ConverterService.CreateProject(EditorEnvironment.NewFolder(), "Viewer", "2.5.0.0", new List<PlatformType> { PlatformType.Linux }));
            string folder = Directory.CreateDirectory(Path.Combine(project, "Content", "Sky.cubemap")).FullName;
            for (int face = 0; face < 6; face++)
            {
                Png(Path.Combine(folder, CubeMapExporter.Faces[face] + ".png"), FaceColors[face]);
            }

            var model = new AssetModel() { Path = folder };
            WaveEditorServices.ExportService.PreprocessAsset(model, null);
            WaveEditorServices.SerializationService.Serialize(folder + ".winfo", model);

            return folder;
        }

        /// <summary>
        /// Clicks the button that shows the lime -X face and chooses the given file in its dialog.
        /// </summary>
        private static void ChooseForLimeFace(AssetViewerTests.Viewer viewer, string file)
        {
            Point button = Centre(Screen(), Color.Lime, 645, 1000);
            Xdotool($"mousemove {button.X} {button.Y} click 1");

            string dialog = string.Empty;
            viewer.WaitUntil(() => (dialog = Xdotool("search --onlyvisible --name \"Choose image\"")).Length > 0);
            Xdotool($"windowfocus --sync {dialog.Split('\n')[0]}");
            Xdotool("type /");
            Thread.Sleep(1000);
            Xdotool($"type --delay 50 {file}");
            Xdotool("key Return");
        }

        private static string Png(string path, Color color)
        {
            using (var image = new Bitmap(16, 16))
            using (var graphics = Graphics.FromImage(image))
            {
                graphics.Clear(color);
                image.Save(path, ImageFormat.Png);
            }

            return path;
        }

        /// <summary>
        /// Reads the top left 1000x600 pixels of the screen, where the viewer's window opens
        /// (no window manager moves it), as RGB rows.
        /// </summary>
        private static byte[] Screen()
        {
            Gtk.Application.Init();
            using (var pixbuf = Gdk.Pixbuf.FromDrawable(Gdk.Global.DefaultRootWindow, Gdk.Colormap.System, 0, 0, 0, 0, 1000, 600))
            {
                var rows = new byte[pixbuf.Rowstride * 600];
                Marshal.Copy(pixbuf.Pixels, rows, 0, rows.Length);
                var screen = new byte[1000 * 600 * 3];
                for (int i = 0; i < 1000 * 600; i++)
                {
                    Array.Copy(rows, ((i / 1000) * pixbuf.Rowstride) + ((i % 1000) * pixbuf.NChannels), screen, i * 3, 3);
                }

                return screen;
            }
        }

        private static IEnumerable<Point> Points(byte[] screen, Color color, int left, int right)
        {
            for (int y = 0; y < 600; y++)
            {
                for (int x = left; x < right; x++)
                {
                    int i = ((y * 1000) + x) * 3;
                    if (screen[i] == color.R && screen[i + 1] == color.G && screen[i + 2] == color.B)
                    {
                        yield return new Point(x, y);
                    }
                }
            }
        }

        private static int Count(byte[] screen, Color color, int left, int right)
        {
            return Points(screen, color, left, right).Count();
        }

        private static Point Centre(byte[] screen, Color color, int left, int right)
        {
            var points = Points(screen, color, left, right).ToList();
            return new Point((points.Min(p => p.X) + points.Max(p => p.X)) / 2, (points.Min(p => p.Y) + points.Max(p => p.Y)) / 2);
        }

        private static string Xdotool(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return output;
            }
        }
    }
}
