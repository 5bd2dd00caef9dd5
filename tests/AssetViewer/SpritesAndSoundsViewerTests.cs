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
using WaveEditor.Core.ViewModels;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Tests.EditorCore;
using Xunit;

namespace WaveEngine.Tests.AssetViewer
{
    /// <summary>
    /// Assets made through the editor's own calls (Create Sprite Sheet, Import Asset) in the
    /// viewer, run as the editor runs it and driven through the X server as a user drives it.
    /// </summary>
    public class SpritesAndSoundsViewerTests : IDisposable
    {
        /// <summary>
        /// The dark blue of the "+" icon of the sprite list's Add Sprites… button.
        /// </summary>
        private static readonly Color AddIcon = Color.FromArgb(32, 74, 135);

        /// <summary>
        /// The blue that fills a progress bar.
        /// </summary>
        private static readonly Color BarFill = Color.FromArgb(75, 105, 131);

        public void Dispose()
        {
            EditorEnvironment.Close();
        }

        [Fact]
        public async Task TwoSpritesAddedOneAfterTheOtherToANewSheetArePackedShownAndKept()
        {
            string project = await EditorEnvironment.NewProject("Viewer");
            AssetVM sheet = await WaveEditorServices.ProjectService.AssetFolder.AddNewSpriteSheet();
            string sources = EditorEnvironment.NewFolder();
            string red = Png(Path.Combine(sources, "red.png"), 32, 32, Color.Red);
            string lime = Png(Path.Combine(sources, "lime.png"), 48, 24, Color.Lime);

            // The file chooser opens on the working folder with its location entry, as a user may
            // have set it (the list of recently used files, shared by all programs, stays out).
            Directory.CreateDirectory(Path.Combine(project, "config", "gtk-2.0"));
            File.WriteAllText(Path.Combine(project, "config", "gtk-2.0", "gtkfilechooser.ini"), "[Filechooser Settings]\nLocationMode=filename-entry\nStartupMode=cwd\n");

            using (var viewer = new AssetViewerTests.Viewer(project, sheet.InfoPath))
            {
                viewer.WaitUntil(() => viewer.Output.Contains("Exported "));
                AddSprite(viewer, red);
                viewer.WaitUntil(() => Count(Screen(), Color.Red, 0, 630) > 1000);
                AddSprite(viewer, lime);
                WaitUntilShown(viewer);
                Assert.Equal(0, viewer.Close());
            }

            AssertPacked(sheet.InfoPath);
            using (var viewer = new AssetViewerTests.Viewer(project, sheet.InfoPath))
            {
                WaitUntilShown(viewer);
                Assert.Equal(0, viewer.Close());
            }

            AssertPacked(sheet.InfoPath);
        }

        [Fact]
        public async Task TwoImportedSoundsKeepTheirLengthAndRateAndTheViewerPlaysOneAndEndsCleanly()
        {
            string project = await EditorEnvironment.NewProject("Viewer");
            string sources = EditorEnvironment.NewFolder();
            AssetFolderVM folder = WaveEditorServices.ProjectService.AssetFolder;
            AssetVM shortSound = await folder.AddNewAsset(Wav(Path.Combine(sources, "short.wav"), 22050, 1, 1.5));
            AssetVM longSound = await folder.AddNewAsset(Wav(Path.Combine(sources, "long.wav"), 44100, 2, 4));

            var sound = (SoundModel)WaveEditorServices.SerializationService.Deserialize<AssetModel>(shortSound.InfoPath).Asset;
            Assert.Equal(new object[] { TimeSpan.FromSeconds(1.5), 22050, 16, 1 }, new object[] { sound.Duration, sound.SampleRate, sound.Bits, sound.Channels });
            sound = (SoundModel)WaveEditorServices.SerializationService.Deserialize<AssetModel>(longSound.InfoPath).Asset;
            Assert.Equal(new object[] { TimeSpan.FromSeconds(4), 44100, 16, 2 }, new object[] { sound.Duration, sound.SampleRate, sound.Bits, sound.Channels });

            // OpenAL Soft's wave driver stands in for a sound card (the viewer's configuration
            // folder is the project's config folder).
            Directory.CreateDirectory(Path.Combine(project, "config"));
            File.WriteAllText(Path.Combine(project, "config", "alsoft.conf"), $"drivers=wave\n[wave]\nfile={Path.Combine(project, "output.wav")}\n");
            for (int close = 0; close < 5; close++)
            {
                using (var viewer = new AssetViewerTests.Viewer(project, longSound.InfoPath))
                {
                    // The sound plays two seconds after it is shown; its bar under the view fills.
                    // The sound plays two seconds after it is shown: the bar under the view fills
                    // (in the theme's selection blue) while it plays.
                    viewer.WaitUntil(() =>
                    {
                        Raise("long.wav - Asset Viewer");
                        int before = Count(Screen(), BarFill, 0, 630, 540);
                        Thread.Sleep(300);
                        return before > 0 && Count(Screen(), BarFill, 0, 630, 540) > before;
                    });
                    Assert.Equal(0, viewer.Close());
                    Assert.DoesNotContain("gtk_progress_set_percentage", viewer.Output);
                }
            }
        }

        /// <summary>
        /// Adds a sprite through Add Sprites…, its file chooser and the question about the new
        /// file, as a user does.
        /// </summary>
        private static void AddSprite(AssetViewerTests.Viewer viewer, string file)
        {
            // The side panel is scrolled to its end, where the sprite list is (the wheel over its
            // scroll bar), and the pointer enters the button anew: a GTK button takes a click once
            // entered.
            Point button = Point.Empty;
            viewer.WaitUntil(() =>
            {
                Raise("SpriteSheet.spritesheet - Asset Viewer");
                Xdotool("mousemove 992 300 click --repeat 30 5");
                var icon = Points(Screen(), AddIcon, 640, 1000, 0).ToList();
                button = icon.Count > 0 ? icon[icon.Count / 2] : button;
                return icon.Count > 0;
            });
            Xdotool($"mousemove 0 0 sleep 0.3 mousemove {button.X} {button.Y} click 1");
            Xdotool($"windowfocus --sync {WaitForWindow(viewer, "Select one or more files to add")}");
            Xdotool($"type --delay 50 {file}");
            Xdotool("key Return");
            Xdotool($"windowfocus --sync {WaitForWindow(viewer, "Add new sprite?")}");
            Xdotool("key alt+y");
        }

        /// <summary>
        /// Waits until both sprites are in the view and in the sprite list.
        /// </summary>
        private static void WaitUntilShown(AssetViewerTests.Viewer viewer)
        {
            viewer.WaitUntil(() =>
            {
                Raise("SpriteSheet.spritesheet - Asset Viewer");
                Xdotool("mousemove 992 300 click --repeat 30 5");
                Func<int, int, Color> screen = Screen();
                return new[] { Color.Red, Color.Lime }.All(c => Count(screen, c, 0, 630) > 1000 && Count(screen, c, 640, 1000) > 100);
            });
        }

        /// <summary>
        /// The info file lists both sprites, packed in one sheet: the taller one first.
        /// </summary>
        private static void AssertPacked(string infoPath)
        {
            var sheet = (SpriteSheetModel)WaveEditorServices.SerializationService.Deserialize<AssetModel>(infoPath).Asset;
            Assert.Equal(new[] { "red 0 0 32 32", "lime 0 32 48 24" }, sheet.Resources.Values.Select(r => $"{r.Name} {r.Rectangle.X} {r.Rectangle.Y} {r.Rectangle.Width} {r.Rectangle.Height}"));
            Assert.Equal(new[] { 48, 56 }, new[] { sheet.Width, sheet.Height });
        }

        private static string Png(string path, int width, int height, Color color)
        {
            using (var image = new Bitmap(width, height))
            using (var graphics = Graphics.FromImage(image))
            {
                graphics.Clear(color);
                image.Save(path, ImageFormat.Png);
            }

            return path;
        }

        /// <summary>
        /// Writes a 16-bit sine tone through sox.
        /// </summary>
        private static string Wav(string path, int rate, int channels, double seconds)
        {
            using (var sox = Process.Start(new ProcessStartInfo("sox", $"-n -r {rate} -b 16 -c {channels} \"{path}\" synth {seconds.ToString(System.Globalization.CultureInfo.InvariantCulture)} sine 440") { UseShellExecute = false }))
            {
                sox.WaitForExit();
            }

            return path;
        }

        /// <summary>
        /// Reads the top left 1000x600 pixels of the screen, where the viewer's window opens (no
        /// window manager moves it).
        /// </summary>
        private static Func<int, int, Color> Screen()
        {
            Gtk.Application.Init();
            using (var shot = Gdk.Pixbuf.FromDrawable(Gdk.Global.DefaultRootWindow, Gdk.Colormap.System, 0, 0, 0, 0, 1000, 600))
            {
                var bytes = new byte[shot.Rowstride * 600];
                Marshal.Copy(shot.Pixels, bytes, 0, bytes.Length);
                int stride = shot.Rowstride;
                int channels = shot.NChannels;
                return (x, y) => Color.FromArgb(bytes[(y * stride) + (x * channels)], bytes[(y * stride) + (x * channels) + 1], bytes[(y * stride) + (x * channels) + 2]);
            }
        }

        private static IEnumerable<Point> Points(Func<int, int, Color> screen, Color color, int left, int right, int top)
        {
            for (int y = top; y < 600; y++)
            {
                for (int x = left; x < right; x++)
                {
                    if (screen(x, y).ToArgb() == color.ToArgb())
                    {
                        yield return new Point(x, y);
                    }
                }
            }
        }

        private static int Count(Func<int, int, Color> screen, Color color, int left, int right, int top = 0)
        {
            return Points(screen, color, left, right, top).Count();
        }

        /// <summary>
        /// Brings the viewer's window above the windows of the tests that run beside this one
        /// (all open at the screen's top left).
        /// </summary>
        private static void Raise(string title)
        {
            Xdotool($"search --onlyvisible --name \"{title}\" windowraise");
        }

        private static string WaitForWindow(AssetViewerTests.Viewer viewer, string title)
        {
            string found = string.Empty;
            viewer.WaitUntil(() => (found = Xdotool($"search --onlyvisible --name \"{title}\"")).Length > 0);
            return found.Split('\n')[0];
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
