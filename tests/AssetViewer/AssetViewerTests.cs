/*
 * Runs the asset viewer as a separate mono process on projects built through the editor services.
 * Each test waits on the viewer's printed output and on pixels read back from its X window, then
 * closes the window with a delete-window message. It then checks the exit code and what the viewer
 * left in the asset's info file. NewProject builds the project and a small glTF asset in memory.
 * Viewer owns the child process, collects its standard output and error under a lock, finds the
 * window through xdotool, and polls every condition with a 90 second limit; disposing it kills a
 * viewer that is still running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using WaveEditor.Core;
using WaveEngine.Common;
using WaveEngine.Framework.Models;
using WaveEngine.Tests.EditorCore;
using Xunit;

namespace WaveEngine.Tests.AssetViewer
{
    /// <summary>
    /// The asset viewer run as the editor runs it (<c>WaveAssetViewer.exe "project" "asset.winfo"</c>),
    /// on a project made by New Project's converter with a glTF model and the info file the editor
    /// writes for a new file; its window is read and closed through the X server as a user's
    /// window manager would. (Its GTK widget types are registered once a process, and the editor's
    /// tests register some of them here, so the viewer runs in a process of its own.)
    /// </summary>
    public class AssetViewerTests
    {
        [Fact]
        public void TheModelIsShownAndClosingTheWindowWritesItsThumbnailIntoTheInfoFile()
        {
            // Writes the quad's info file and returns its path; the project folder comes back
            // through project.
            string info = NewProject(out string project);
            using (var viewer = new Viewer(project, info))
            {
                // The viewport turns from black to the model's view once the asset is exported and
                // shown (before the window's first layout, the point may fall on another widget).
                viewer.WaitUntil(() => viewer.Output.Contains("Exported ") && viewer.Pixel(200, 150) != 0);
                // The condition only sees the first non-black pixel; one more second passes before
                // the window is closed.
                Thread.Sleep(1000);
                Assert.Equal(0, viewer.Close());
            }

            // The thumbnail is the model drawn into a render target on a transparent background.
            byte[] thumbnail = WaveEditorServices.SerializationService.Deserialize<AssetModel>(info).Thumbnail;
            // 100 x 100 pixels at four bytes each gives 40000 bytes.
            Assert.Equal(100 * 100 * 4, thumbnail.Length);
            // Counts the pixels whose fourth byte, alpha, is fully opaque.
            int opaque = Enumerable.Range(0, 100 * 100).Count(i => thumbnail[(i * 4) + 3] == 255);
            // At least 500 opaque pixels show the model was drawn, and at most 9999 of 10000
            // leaves at least one pixel of transparent background.
            Assert.InRange(opaque, 500, 9999);
        }

        [Fact]
        public void AnAssetThatDoesNotExistShowsNothingAndClosingTheWindowWritesNothing()
        {
            NewProject(out string project);
            // An info path beside an asset that was never written.
            string info = Path.Combine(project, "Content", "missing.png.winfo");
            using (var viewer = new Viewer(project, info))
            {
                // The viewer reports the missing asset using the info path exactly as given.
                viewer.WaitUntil(() => viewer.Output.Contains("The asset " + info + " does not exist"));
                Thread.Sleep(1000);
                // The viewport at (200, 150) stays black.
                Assert.Equal(0, viewer.Pixel(200, 150));
                Assert.Equal(0, viewer.Close());
            }

            // Closing the viewer created no info file for the missing asset.
            Assert.False(File.Exists(info));
        }

        [Fact]
        public void AProjectThatDoesNotExistIsReportedAndTheViewerEndsWhenClosed()
        {
            string info = NewProject(out string project);
            // The info file exists, but the project folder passed to the viewer does not.
            using (var viewer = new Viewer(project + "-gone", info))
            {
                viewer.WaitUntil(() => viewer.Output.Contains("does not exist"));
                // The path ends in Viewer-gone/Viewer.weproj because Viewer builds the project
                // argument as the folder plus Viewer.weproj.
                Assert.Contains("Viewer-gone/Viewer.weproj does not exist", viewer.Output);
                Assert.Equal(0, viewer.Close());
            }

            // The info file still has no thumbnail after the viewer has ended.
            Assert.Null(WaveEditorServices.SerializationService.Deserialize<AssetModel>(info).Thumbnail);
        }

        [Fact]
        public void ANewSpriteSheetWithoutSpritesIsShownEmptyAndTheViewerEndsWhenClosed()
        {
            NewProject(out string project);
            string folder = Path.Combine(project, "Content", "Sheet.spritesheet");
            // An empty folder with the sprite sheet extension is preprocessed with no output
            // folder and saved as its info file, as for a new file.
            Directory.CreateDirectory(folder);
            var model = new AssetModel() { Path = folder };
            WaveEditorServices.ExportService.PreprocessAsset(model, null);
            WaveEditorServices.SerializationService.Serialize(folder + ".winfo", model);
            using (var viewer = new Viewer(project, folder + ".winfo"))
            {
                // The export line names the sheet's folder.
                viewer.WaitUntil(() => viewer.Output.Contains("Exported " + folder));
                Thread.Sleep(3000); // the sheet is shown (an empty one draws nothing)
                Assert.Equal(0, viewer.Close());
            }
        }

        /// <summary>
        /// Makes a project as New Project does and adds a glTF quad with a material and an
        /// animation, with the info file the editor writes for a new file.
        /// </summary>
        private static string NewProject(out string project)
        {
            // Start is called before any editor service is used.
            EditorEnvironment.Start();
            // Creates a Linux-only project named Viewer in a new folder; the returned path is its
            // project file.
            string projectFile = WaveEditorServices.ConverterService.CreateProject(EditorEnvironment.NewFolder(), "Viewer", "2.5.0.0", new List<PlatformType> { PlatformType.Linux });
            project = Path.GetDirectoryName(projectFile);

            // The whole glTF buffer; each section's byte size must match the bufferViews below.
            var data = new List<byte>();
            // Appends the four bytes of each float in turn.
            void Floats(params float[] values) => data.AddRange(values.SelectMany(BitConverter.GetBytes));
            // Four corners of a 2 x 2 quad at z = 0: 12 floats, which is 48 bytes at offset 0.
            Floats(-1, -1, 0, 1, -1, 0, 1, 1, 0, -1, 1, 0);
            // Four normals along +Z: 48 bytes at offset 48.
            Floats(0, 0, 1, 0, 0, 1, 0, 0, 1, 0, 0, 1);
            // Four texture coordinates: 8 floats, which is 32 bytes at offset 96.
            Floats(0, 1, 1, 1, 1, 0, 0, 0);
            // Three key times: 12 bytes at offset 128.
            Floats(0, 0.5f, 1);
            // Three translations, moving up by one at time 0.5 and back again: 9 floats, which is
            // 36 bytes at offset 140.
            Floats(0, 0, 0, 0, 1, 0, 0, 0, 0);
            // Two triangles, 0 1 2 and 0 2 3, as six two-byte indices: 12 bytes at offset 176, for
            // 188 bytes in all.
            data.AddRange(new ushort[] { 0, 1, 2, 0, 2, 3 }.SelectMany(BitConverter.GetBytes));
            // Json.NET serializes anonymous objects with their property names as the glTF keys.
            object View(int offset, int length) => new { buffer = 0, byteOffset = offset, byteLength = length };
            // Accessors 0 to 5 read the views in the order above. The mesh's attributes use
            // accessors 0 to 2 and its indices use 5. The animation's sampler takes times from 3
            // and translations from 4 for node 1, the Quad under Root. The buffer is embedded as a
            // base64 data URI, so no separate binary file is written.
            var gltf = new
            {
                asset = new { version = "2.0" },
                scene = 0,
                scenes = new[] { new { nodes = new[] { 0 } } },
                nodes = new object[] { new { name = "Root", children = new[] { 1 } }, new { name = "Quad", mesh = 0 } },
                materials = new[] { new { name = "Orange", pbrMetallicRoughness = new { baseColorFactor = new[] { 1, 0.5f, 0, 1 } } } },
                meshes = new[] { new { primitives = new[] { new { attributes = new Dictionary<string, int> { ["POSITION"] = 0, ["NORMAL"] = 1, ["TEXCOORD_0"] = 2 }, indices = 5, material = 0 } } } },
                animations = new[] { new { name = "Move", samplers = new[] { new { input = 3, output = 4 } }, channels = new[] { new { sampler = 0, target = new { node = 1, path = "translation" } } } } },
                buffers = new[] { new { byteLength = data.Count, uri = "data:application/octet-stream;base64," + Convert.ToBase64String(data.ToArray()) } },
                bufferViews = new[] { View(0, 48), View(48, 48), View(96, 32), View(128, 12), View(140, 36), View(176, 12) },
                accessors = new object[]
                {
                    new { bufferView = 0, componentType = 5126, count = 4, type = "VEC3", min = new[] { -1, -1, 0 }, max = new[] { 1, 1, 0 } },
                    new { bufferView = 1, componentType = 5126, count = 4, type = "VEC3" },
                    new { bufferView = 2, componentType = 5126, count = 4, type = "VEC2" },
                    new { bufferView = 3, componentType = 5126, count = 3, type = "SCALAR", min = new[] { 0 }, max = new[] { 1 } },
                    new { bufferView = 4, componentType = 5126, count = 3, type = "VEC3" },
                    new { bufferView = 5, componentType = 5123, count = 6, type = "SCALAR" },
                },
            };

            // The glTF goes into Content; PreprocessAsset then fills the model, given the temp
            // folder, and the model is saved beside the glTF as the .winfo file the tests open.
            string path = Path.Combine(project, "Content", "quad.gltf");
            File.WriteAllText(path, JsonConvert.SerializeObject(gltf));
            var model = new AssetModel() { Path = path };
            WaveEditorServices.ExportService.PreprocessAsset(model, Path.GetTempPath());
            WaveEditorServices.SerializationService.Serialize(path + ".winfo", model);
            return path + ".winfo";
        }

        /// <summary>
        /// The viewer's process, started from its own output folder, and its window.
        /// </summary>
        internal sealed class Viewer : IDisposable
        {
            /// <summary>
            /// Started in the constructor and killed in Dispose if it has not ended.
            /// </summary>
            private readonly Process process;

            /// <summary>
            /// Holds lines from both standard output and standard error, appended from the
            /// process's reader threads, so every access locks it.
            /// </summary>
            private readonly StringBuilder output = new StringBuilder();

            /// <summary>
            /// Filled by the Window getter through TryParse; it is 0 until a window is found.
            /// </summary>
            private uint window;

            public Viewer(string project, string info)
            {
                // tests/bin/<configuration>/net48/ -> WaveAssetViewer/bin/<configuration>/net48/
                var testOutput = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // Four parents up from net48 reach the folder that holds tests; the viewer's
                // output is then found under the same configuration and framework folder names.
                string folder = Path.Combine(testOutput.Parent.Parent.Parent.Parent.FullName, "WaveAssetViewer", "bin", testOutput.Parent.Name, testOutput.Name);
                // Both paths are quoted so that spaces in them stay within one argument.
                var start = new ProcessStartInfo("mono", $"WaveAssetViewer.exe \"{Path.Combine(project, "Viewer.weproj")}\" \"{info}\"")
                {
                    WorkingDirectory = folder,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                // Points the viewer's config home at a folder inside this project.
                start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(project, "config");
                this.process = Process.Start(start);
                // Handlers are attached before reading begins, so no line is missed; the null line
                // that ends a stream appends an empty line.
                this.process.OutputDataReceived += (s, e) => this.Append(e.Data);
                this.process.ErrorDataReceived += (s, e) => this.Append(e.Data);
                this.process.BeginOutputReadLine();
                this.process.BeginErrorReadLine();
            }

            public string Output
            {
                get
                {
                    // Returns a snapshot of everything collected so far.
                    lock (this.output)
                    {
                        return this.output.ToString();
                    }
                }
            }

            /// <summary>
            /// Gets the window's X id, once it is shown.
            /// </summary>
            private uint Window
            {
                get
                {
                    // Reruns the search every 100 ms until a visible window of this process titled
                    // Asset Viewer is found; each getter call runs the search again.
                    this.WaitUntil(() =>
                    {
                        var search = Process.Start(new ProcessStartInfo("xdotool", $"search --onlyvisible --pid {this.process.Id} --name \"Asset Viewer\"") { UseShellExecute = false, RedirectStandardOutput = true });
                        string found = search.StandardOutput.ReadToEnd().Trim();
                        search.WaitForExit();
                        // When several windows match, only the first id is used.
                        return found.Length > 0 && uint.TryParse(found.Split('\n')[0], out this.window);
                    });
                    return this.window;
                }
            }

            public void WaitUntil(Func<bool> condition)
            {
                // Each wait gets 90 seconds; checking the process first makes an early exit fail
                // with the viewer's output instead of waiting for the timeout.
                var timeout = DateTime.UtcNow.AddSeconds(90);
                while (!condition())
                {
                    Assert.False(this.process.HasExited, "The viewer ended: " + this.Output);
                    Assert.True(DateTime.UtcNow < timeout, "Timed out: " + this.Output);
                    Thread.Sleep(100);
                }
            }

            /// <summary>
            /// Reads a pixel of the window, as R, G and B bytes in one number.
            /// </summary>
            public int Pixel(int x, int y)
            {
                // GTK is initialised in the test process before any Gdk call, on every read.
                Gtk.Application.Init();
                // Copies a 1 x 1 region at (x, y) of the viewer's window, opened as a foreign
                // window by its X id.
                using (var pixbuf = Gdk.Pixbuf.FromDrawable(Gdk.Window.ForeignNew(this.Window), Gdk.Colormap.System, x, y, 0, 0, 1, 1))
                {
                    byte[] pixel = new byte[3];
                    Marshal.Copy(pixbuf.Pixels, pixel, 0, 3);
                    // Packs the bytes as 0xRRGGBB; for example, (255, 128, 0) gives 0xFF8000, and
                    // masking with 0xFF leaves only blue.
                    return (pixel[0] << 16) | (pixel[1] << 8) | pixel[2];
                }
            }

            /// <summary>
            /// Asks the window to close, as a window manager's close button does, and waits for
            /// the viewer to end.
            /// </summary>
            /// <returns>The viewer's exit code.</returns>
            public int Close()
            {
                // Opens a connection of its own to the default display, closed again below.
                IntPtr display = XOpenDisplay(IntPtr.Zero);
                var message = new XClientMessageEvent()
                {
                    Type = 33,
                    Window = (IntPtr)this.Window,
                    MessageType = XInternAtom(display, "WM_PROTOCOLS", false),
                    Format = 32,
                    Data = new IntPtr[19],
                };
                // The first data item names the protocol, WM_DELETE_WINDOW, as a close button
                // sends it.
                message.Data[0] = XInternAtom(display, "WM_DELETE_WINDOW", false);
                // Sent straight to the viewer's window, with propagation off and an empty event
                // mask.
                XSendEvent(display, message.Window, false, IntPtr.Zero, ref message);
                // Closing the display flushes the queued event to the server.
                XCloseDisplay(display);
                // Fails with the viewer's output if the viewer has not ended within 60 seconds.
                Assert.True(this.process.WaitForExit(60000), "The viewer did not end: " + this.Output);
                // The wait without a timeout also waits until the redirected output has been
                // drained, so Output holds the last lines.
                this.process.WaitForExit();
                return this.process.ExitCode;
            }

            public void Dispose()
            {
                // Kills a viewer still running after a failed assertion, so the next test starts
                // without it.
                if (!this.process.HasExited)
                {
                    this.process.Kill();
                }

                this.process.Dispose();
            }

            /// <summary>
            /// Runs on the output and error reader threads.
            /// </summary>
            private void Append(string line)
            {
                lock (this.output)
                {
                    this.output.AppendLine(line);
                }
            }

            /// <summary>
            /// Xlib calls, loaded from libX11.so.6.
            /// </summary>
            [DllImport("libX11.so.6")]
            private static extern IntPtr XOpenDisplay(IntPtr name);

            [DllImport("libX11.so.6")]
            private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);

            [DllImport("libX11.so.6")]
            private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XClientMessageEvent message);

            [DllImport("libX11.so.6")]
            private static extern int XCloseDisplay(IntPtr display);

            /// <summary>
            /// Xlib's client message event, padded to the size of an XEvent.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private struct XClientMessageEvent
            {
                /// <summary>
                /// Fields follow Xlib's order, with C longs and pointers declared as IntPtr.
                /// </summary>
                public int Type;
                public IntPtr Serial;
                public int SendEvent;
                public IntPtr Display;
                public IntPtr Window;
                public IntPtr MessageType;
                public int Format;
                /// <summary>
                /// Marshalled inline as 19 pointer-sized items, so Data is created with exactly 19.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 19)]
                public IntPtr[] Data;
            }
        }
    }
}
