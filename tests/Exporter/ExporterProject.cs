using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using WaveEngine.Framework;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;

namespace WaveEngine.Tests.Exporter
{
    /// <summary>
    /// A small game project in a temporary folder, laid out as the editor keeps one: a
    /// <c>.weproj</c> and <c>.wgame</c>, and a Content folder whose assets each have their
    /// <c>.winfo</c> (the asset model, written with the data contract serializer as the editor
    /// writes it). Runs the export command line on it.
    /// </summary>
    public sealed class ExporterProject : IDisposable
    {
        public ExporterProject()
        {
            this.Root = Path.Combine(Path.GetTempPath(), "exporter-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Content);
        }

        public string Root { get; }

        public string Content => Path.Combine(this.Root, "Content");

        public string Output => Path.Combine(this.Root, "Output");

        /// <summary>
        /// Writes a PNG of the pixels (ARGB, row after row) and, when given, its info file.
        /// </summary>
        public string AddPng(string relativePath, int width, int height, Func<int, int, Color> pixel, AssetElement asset = null)
        {
            string path = this.ContentPath(relativePath);
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        bitmap.SetPixel(x, y, pixel(x, y));
                    }
                }

                bitmap.Save(path, ImageFormat.Png);
            }

            return this.AddInfo(path, asset);
        }

        /// <summary>
        /// Writes a 16-bit PCM WAV of a sine and, when given, its info file.
        /// </summary>
        public string AddWav(string relativePath, int sampleRate, int channels, int frames, AssetElement asset = null)
        {
            string path = this.ContentPath(relativePath);
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                int dataSize = frames * channels * 2;
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + dataSize);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)channels);
                writer.Write(sampleRate);
                writer.Write(sampleRate * channels * 2);
                writer.Write((short)(channels * 2));
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataSize);
                for (int i = 0; i < frames * channels; i++)
                {
                    writer.Write((short)(8000 * Math.Sin(i * 0.3)));
                }
            }

            return this.AddInfo(path, asset);
        }

        /// <summary>
        /// Writes a .gltf with its buffer in a data URI: a unit quad in the XY plane (positions,
        /// normals +Z, texture coordinates with V down), in a node "Quad" under a node "Root",
        /// and an animation "Move" of the quad's translation (0, 2, 4 on Y at 0, 0.5 and 1 s).
        /// </summary>
        public string AddQuadGltf(string relativePath, AssetElement asset = null)
        {
            var data = new List<byte>();
            void Floats(params float[] values) => data.AddRange(values.SelectMany(BitConverter.GetBytes));
            Floats(0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0);
            Floats(0, 0, 1, 0, 0, 1, 0, 0, 1, 0, 0, 1);
            Floats(0, 1, 1, 1, 1, 0, 0, 0);
            Floats(0, 0.5f, 1);
            Floats(0, 0, 0, 0, 2, 0, 0, 4, 0);
            data.AddRange(new ushort[] { 0, 1, 2, 0, 2, 3 }.SelectMany(BitConverter.GetBytes));

            var gltf = new
            {
                asset = new { version = "2.0" },
                scene = 0,
                scenes = new[] { new { nodes = new[] { 0 } } },
                nodes = new object[] { new { name = "Root", children = new[] { 1 } }, new { name = "Quad", mesh = 0 } },
                meshes = new[] { new { name = "QuadMesh", primitives = new[] { new { attributes = new Dictionary<string, int> { ["POSITION"] = 0, ["NORMAL"] = 1, ["TEXCOORD_0"] = 2 }, indices = 5 } } } },
                animations = new[] { new { name = "Move", samplers = new[] { new { input = 3, output = 4 } }, channels = new[] { new { sampler = 0, target = new { node = 1, path = "translation" } } } } },
                buffers = new[] { new { byteLength = data.Count, uri = "data:application/octet-stream;base64," + Convert.ToBase64String(data.ToArray()) } },
                bufferViews = new[]
                {
                    new { buffer = 0, byteOffset = 0, byteLength = 48 },
                    new { buffer = 0, byteOffset = 48, byteLength = 48 },
                    new { buffer = 0, byteOffset = 96, byteLength = 32 },
                    new { buffer = 0, byteOffset = 128, byteLength = 12 },
                    new { buffer = 0, byteOffset = 140, byteLength = 36 },
                    new { buffer = 0, byteOffset = 176, byteLength = 12 },
                },
                accessors = new object[]
                {
                    new { bufferView = 0, componentType = 5126, count = 4, type = "VEC3", min = new[] { 0, 0, 0 }, max = new[] { 1, 1, 0 } },
                    new { bufferView = 1, componentType = 5126, count = 4, type = "VEC3" },
                    new { bufferView = 2, componentType = 5126, count = 4, type = "VEC2" },
                    new { bufferView = 3, componentType = 5126, count = 3, type = "SCALAR", min = new[] { 0 }, max = new[] { 1 } },
                    new { bufferView = 4, componentType = 5126, count = 3, type = "VEC3" },
                    new { bufferView = 5, componentType = 5123, count = 6, type = "SCALAR" },
                },
            };

            string path = this.ContentPath(relativePath);
            File.WriteAllText(path, JsonConvert.SerializeObject(gltf));
            return this.AddInfo(path, asset);
        }

        /// <summary>
        /// Writes a Wavefront OBJ triangle (a source the exporter converts to glTF first) and,
        /// when given, its info file.
        /// </summary>
        public string AddObjTriangle(string relativePath, AssetElement asset = null)
        {
            string path = this.ContentPath(relativePath);
            File.WriteAllText(path, "v 0 0 0\nv 2 0 0\nv 0 3 0\nvt 0 0\nvt 1 0\nvt 0 1\nvn 0 0 1\nf 1/1/1 2/2/1 3/3/1\n");
            return this.AddInfo(path, asset);
        }

        /// <summary>
        /// Writes the project file and the game info file beside the Content folder.
        /// </summary>
        public string AddProjectFiles()
        {
            string projectPath = Path.Combine(this.Root, "Demo.weproj");
            var project = new ProjectModel() { ResourcesPath = "Content", GameInfoPath = "Demo.wgame" };
            Serialize(projectPath, project);
            Serialize(Path.Combine(this.Root, "Demo.wgame"), new GameInfoModel());
            return projectPath;
        }

        /// <summary>
        /// Writes an asset's info file, as the editor does.
        /// </summary>
        public string AddInfo(string assetPath, AssetElement asset)
        {
            if (asset != null)
            {
                Serialize(assetPath + ".winfo", new AssetModel() { Asset = asset });
            }

            return assetPath;
        }

        /// <summary>
        /// Runs the export command line (under Mono, from its own output folder) with the project
        /// folder as working directory.
        /// </summary>
        public (int ExitCode, string Output) RunConsole(params string[] arguments)
        {
            // tests/bin/<configuration>/net48/ -> WaveEditor.Exporter.Console/bin/<configuration>/net48/
            var testOutput = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            string exe = Path.Combine(testOutput.Parent.Parent.Parent.Parent.FullName, "WaveEditor.Exporter.Console", "bin", testOutput.Parent.Name, testOutput.Name, "WaveEditor.Exporter.Console.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", arguments.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = this.Root,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output + error.Result);
            }
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(this.Root, true);
            }
            catch (IOException)
            {
            }
        }

        private static void Serialize<T>(string path, T model)
        {
            using (var stream = File.Create(path))
            {
                SerializerFactory.GetSerializer<T>(SerializationType.DATACONTRACT).Serialize(stream, model);
            }
        }

        private string ContentPath(string relativePath)
        {
            string path = Path.Combine(this.Content, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }
    }
}
