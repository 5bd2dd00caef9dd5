using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WaveEditor.Core;
using WaveEditor.Core.ViewModels;

namespace WaveEngine.Tests.EditorViewport
{
    /// <summary>
    /// A hand-made glTF as a user imports it, and the colours a frame shows of it: three unit
    /// squares side by side along X in the XZ plane, facing up, each a primitive of one mesh with a
    /// material of its own, "Red" and "Green" by colour and "Pattern" by a 2×1 texture, blue then
    /// yellow; its buffer and image are data URIs.
    /// </summary>
    internal static class HandMadeGltf
    {
        /// <summary>
        /// Imports the glTF into the project's root folder under a name, as Import Asset does,
        /// and gives the task that ends once the import has written the materials.
        /// </summary>
        public static async Task<AssetVM> Import(string name)
        {
            string source = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "HandMadeGltf", Guid.NewGuid().ToString("N"))).FullName, name);
            File.WriteAllText(source, Json());
            var folder = WaveEditorServices.ProjectService.AssetFolder;
            AssetVM asset = await folder.AddNewAsset(source);
            while (!folder.FoldersVM.Any(f => f.Name == "Materials" && f.MaterialsVM.Count == 3))
            {
                await Task.Delay(20);
            }

            return asset;
        }

        /// <summary>
        /// Gets the pixels of an RGBA frame that are clearly red, green, blue or yellow: how many,
        /// and their mean column; the view's 100x100 corners (axis gizmo, view cube) left out.
        /// </summary>
        public static Dictionary<string, (int Count, double X)> Colours(byte[] frame, int width)
        {
            int height = frame.Length / 4 / width;
            bool Corner(int i) => (i % width < 100 && i / width >= height - 100) || (i % width >= width - 100 && i / width < 100);
            var pixels = Enumerable.Range(0, frame.Length / 4).Where(i => !Corner(i)).Select(i => (X: i % width, R: frame[i * 4] > 150, G: frame[(i * 4) + 1] > 150, B: frame[(i * 4) + 2] > 150, Dark: frame[i * 4] < 60 || frame[(i * 4) + 1] < 60 || frame[(i * 4) + 2] < 60)).ToList();
            var colours = new Dictionary<string, Func<(int X, bool R, bool G, bool B, bool Dark), bool>>
            {
                ["red"] = p => p.R && !p.G && !p.B,
                ["green"] = p => p.G && !p.R && !p.B,
                ["blue"] = p => p.B && !p.R && !p.G,
                ["yellow"] = p => p.R && p.G && !p.B,
            };
            return colours.ToDictionary(c => c.Key, c =>
            {
                var matching = pixels.Where(p => p.Dark && c.Value(p)).ToList();
                return (matching.Count, matching.Count > 0 ? matching.Average(p => p.X) : 0);
            });
        }

        private static string Json()
        {
            var data = new List<byte>();
            void Floats(params float[] values) => data.AddRange(values.SelectMany(BitConverter.GetBytes));
            float[] left = { -1.6f, -0.5f, 0.6f };
            foreach (float x in left)
            {
                Floats(x, 0, 0.5f, x + 1, 0, 0.5f, x + 1, 0, -0.5f, x, 0, -0.5f);
            }

            Floats(Enumerable.Repeat(new float[] { 0, 1, 0 }, 12).SelectMany(n => n).ToArray());
            Floats(Enumerable.Repeat(new float[] { 0, 1, 1, 1, 1, 0, 0, 0 }, 3).SelectMany(n => n).ToArray());
            data.AddRange(Enumerable.Repeat(new ushort[] { 0, 1, 2, 0, 2, 3 }, 3).SelectMany(n => n).SelectMany(BitConverter.GetBytes));

            byte[] png;
            using (var image = new System.Drawing.Bitmap(2, 1))
            using (var stream = new MemoryStream())
            {
                image.SetPixel(0, 0, System.Drawing.Color.Blue);
                image.SetPixel(1, 0, System.Drawing.Color.Yellow);
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                png = stream.ToArray();
            }

            var accessors = new List<object>();
            var primitives = new List<object>();
            for (int p = 0; p < 3; p++)
            {
                primitives.Add(new { attributes = new Dictionary<string, int> { ["POSITION"] = accessors.Count, ["NORMAL"] = accessors.Count + 1, ["TEXCOORD_0"] = accessors.Count + 2 }, indices = accessors.Count + 3, material = p });
                accessors.Add(new { bufferView = 0, byteOffset = p * 48, componentType = 5126, count = 4, type = "VEC3", min = new[] { left[p], 0, -0.5f }, max = new[] { left[p] + 1, 0, 0.5f } });
                accessors.Add(new { bufferView = 1, byteOffset = p * 48, componentType = 5126, count = 4, type = "VEC3" });
                accessors.Add(new { bufferView = 2, byteOffset = p * 32, componentType = 5126, count = 4, type = "VEC2" });
                accessors.Add(new { bufferView = 3, byteOffset = p * 12, componentType = 5123, count = 6, type = "SCALAR" });
            }

            return JsonConvert.SerializeObject(new
            {
                asset = new { version = "2.0" },
                scene = 0,
                scenes = new[] { new { nodes = new[] { 0 } } },
                nodes = new[] { new { name = "Tiles", mesh = 0 } },
                meshes = new[] { new { name = "TilesMesh", primitives } },
                materials = new object[]
                {
                    new { name = "Red", pbrMetallicRoughness = new { baseColorFactor = new[] { 1f, 0, 0, 1 } } },
                    new { name = "Green", pbrMetallicRoughness = new { baseColorFactor = new[] { 0, 1f, 0, 1 } } },
                    new { name = "Pattern", pbrMetallicRoughness = new { baseColorTexture = new { index = 0 } } },
                },
                textures = new[] { new { source = 0 } },
                images = new[] { new { uri = "data:image/png;base64," + Convert.ToBase64String(png), mimeType = "image/png" } },
                buffers = new[] { new { byteLength = data.Count, uri = "data:application/octet-stream;base64," + Convert.ToBase64String(data.ToArray()) } },
                bufferViews = new[]
                {
                    new { buffer = 0, byteOffset = 0, byteLength = 144 },
                    new { buffer = 0, byteOffset = 144, byteLength = 144 },
                    new { buffer = 0, byteOffset = 288, byteLength = 96 },
                    new { buffer = 0, byteOffset = 384, byteLength = 36 },
                },
                accessors,
            });
        }
    }
}
