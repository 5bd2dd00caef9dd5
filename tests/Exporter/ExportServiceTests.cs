/*
 * Covers the export service's rules directly, without the command line except where a sound needs
 * the console's converter. It tests re-export by timestamp, model options and animation clip
 * cutting, glTF files without a default scene or with channels of unequal length, Targa and DXT5
 * textures, sprite sheet packing, picking an asset kind when there is no info file, and the font
 * service. Most tests build assets in a temporary ExporterProject, call ExportFile on a new
 * ExportService whose first argument forces export, and read the package back through the engine's
 * loaders or ExportedModel. Texture helpers come from ExportConsoleTests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using WaveEditor.Exporter;
using WaveEditor.Exporter.Utils;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Animation;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;
using WaveEngine.Framework.Services;
using WaveEngine.Tests.Framework;
using Xunit;
using Color = System.Drawing.Color;

namespace WaveEngine.Tests.Exporter
{
    /// <summary>
    /// The rules of the export service and its exporters that the command line, the editor
    /// (WaveEditor.Core's AssetVM, through the asynchronous ExportFile) and the build task rest on.
    /// </summary>
    [Collection(FrameworkEnvironment.CollectionName)]
    public class ExportServiceTests
    {
        [Fact]
        public void AnAssetIsExportedAgainOnlyWhenItsSourceOrInfoIsNewerThanItsOutputOrWhenForced()
        {
            using (var project = new ExporterProject())
            {
                string png = project.AddPng("logo.png", 2, 2, (x, y) => Color.White, ExportConsoleTests.Texture());
                // The flag becomes the service's force argument; this overload returns a task, and
                // .Result waits for it.
                ExportResult Export(bool force) => new ExportService(force, null)
                    .ExportFile(png + ".winfo", project.Output, PlatformType.Linux, null, inplace: false, sourcesDirectory: project.Content, intermediateDirectory: project.Root).Result;

                // There is no output yet, so the first export does real work.
                Assert.False(Export(false).Cached);
                ExportResult again = Export(false);
                // With nothing newer than the package, the second export is skipped but still
                // reports the package path as its output.
                Assert.True(again.Cached);
                Assert.Equal(Path.Combine(project.Output, "logo.png.wpk"), again.Outputs.Single().Path);

                // Moving the info file's write time a minute ahead makes it newer than the
                // package, which triggers a fresh export.
                File.SetLastWriteTimeUtc(png + ".winfo", DateTime.UtcNow.AddMinutes(1));
                Assert.False(Export(false).Cached);
                // Forcing exports again even though the package is now newer than its sources.
                Assert.False(Export(true).Cached);
            }
        }

        [Fact]
        public void AModelGetsItsTangentSpaceSwappedWindingAndClipsCutFromItsTracks()
        {
            using (var project = new ExporterProject())
            {
                // The two clips cut the same Move track: Walk keeps its second half, and Offset
                // keeps all of it as an additive clip referenced to frame 15 of the same track.
                var model = new ModelAssetModel() { GenerateTangentSpace = true, SwapWindingOrder = true, ExportAnimations = true };
                model.Clips.Add(new AnimationClipModel() { Name = "Walk", SourceTrack = "Move", StartTime = 0.5f, EndTime = 1 });
                model.Clips.Add(new AnimationClipModel() { Name = "Offset", SourceTrack = "Move", StartTime = 0, EndTime = 1, IsAditiveClip = true, AdditiveReferenceSourceTrack = "Move", AdditiveReferenceFrame = 15 });
                string gltf = project.AddQuadGltf("quad.gltf", model);

                Assert.True(new ExportService(true, null).ExportFile(gltf, project.Output, PlatformType.Linux, null, null, project.Root, false, null).Success);
                var exported = ExportedModel.Read(Path.Combine(project.Output, "quad.gltf.wpk"));

                Mesh mesh = exported.Meshes.Single().MeshParts.Single();
                // With SwapWindingOrder set, the two triangles of the quad come out as 2, 1, 0 and
                // 3, 2, 0.
                Assert.Equal(new ushort[] { 2, 1, 0, 3, 2, 0 }, mesh.IndexBuffer.Data);
                VertexBufferFormat format = mesh.VertexBuffer.VertexBufferFormat;
                var bytes = new byte[mesh.VertexBuffer.VertexCount * format.Stride];
                // The vertex data is unmanaged memory, so it is copied into a byte array before
                // single floats are read from it.
                Marshal.Copy(mesh.VertexBuffer.Data, bytes, 0, bytes.Length);
                Vector3 Element(int vertex, VertexElementUsage usage)
                {
                    // An element's position is the vertex index times the stride plus the
                    // element's offset within the vertex; three consecutive floats then form the
                    // vector.
                    int offset = (vertex * format.Stride) + format.VertexElements[format.FindVertexElementIndexByUsage(usage)].Offset;
                    return new Vector3(BitConverter.ToSingle(bytes, offset), BitConverter.ToSingle(bytes, offset + 4), BitConverter.ToSingle(bytes, offset + 8));
                }

                for (int vertex = 0; vertex < 4; vertex++)
                {
                    // U grows along +X; V grows down the quad (glTF's V), along -Y.
                    Assert.Equal(Vector3.UnitX, Element(vertex, VertexElementUsage.Tangent));
                    Assert.Equal(-Vector3.UnitY, Element(vertex, VertexElementUsage.Binormal));
                }

                AnimationClip walk = exported.Clips.Single(c => c.Name == "Walk");
                // Cutting 0.5 to 1 s leaves 0.5 s at the default 30 frames per second.
                Assert.Equal(0.5f, walk.Duration);
                Assert.Equal(30f, walk.Framerate);
                AnimationChannel channel = walk.Channels.Single();
                // Node index 1 is "Quad", the child that the Move track animates.
                Assert.Equal(1, channel.NodeIndex);
                Assert.Equal("LocalPosition", channel.PropertyName);
                var keys = ((AnimationCurve<Vector3>)channel.Curve).Keyframes;
                // Keys are shifted so that the clip starts at 0: the source times 0.5 and 1 become
                // 0 and 0.5.
                Assert.Equal(new[] { 0f, 0.5f }, keys.Select(k => k.Time));
                Assert.Equal(new[] { new Vector3(0, 2, 0), new Vector3(0, 4, 0) }, keys.Select(k => k.Value));

                // The additive clip keeps the difference from the track's pose at frame 15 (0.5 s).
                AnimationClip additive = exported.Clips.Single(c => c.Name == "Offset");
                Assert.Equal(AnimationClipType.Difference, additive.Type);
                var offsetKeys = ((AnimationCurve<Vector3>)additive.Channels.Single().Curve).Keyframes;
                // Frame 15 at 30 fps is 0.5 s, where the position is (0, 2, 0). Subtracting it
                // from the track's Y values 0, 2 and 4 gives -2, 0 and 2.
                Assert.Equal(new[] { new Vector3(0, -2, 0), Vector3.Zero, new Vector3(0, 2, 0) }, offsetKeys.Select(k => k.Value));
            }
        }

        [Fact]
        public void AModelWithoutADefaultSceneTakesItsRootsFromItsFirstScene()
        {
            using (var project = new ExporterProject())
            {
                string gltf = project.AddQuadGltf("quad.gltf", new ModelAssetModel());
                var json = JObject.Parse(File.ReadAllText(gltf));
                // Removing "scene" leaves the file with no default scene, so the roots must come
                // from scenes[0].
                json.Remove("scene");
                File.WriteAllText(gltf, json.ToString());

                Assert.True(new ExportService(true, null).ExportFile(gltf, project.Output, PlatformType.Linux, null, null, project.Root, false, null).Success);
                var exported = ExportedModel.Read(Path.Combine(project.Output, "quad.gltf.wpk"));

                Assert.Equal(new[] { "Root", "Quad" }, exported.Nodes.Select(n => n.Name));
                Assert.Equal(new[] { 0 }, exported.RootNodes);
            }
        }

        [Fact]
        public void AClipCutPastTheEndOfAShorterChannelKeepsThatChannelWithinItsKeys()
        {
            using (var project = new ExporterProject())
            {
                var model = new ModelAssetModel() { ExportAnimations = true };
                model.Clips.Add(new AnimationClipModel() { Name = "All", SourceTrack = "Move", StartTime = 0, EndTime = 1 });
                string gltf = project.AddQuadGltf("quad.gltf", model);

                // A first channel moves "Root" from 0 to 1 on Y in 0.5 s, half the track.
                var json = JObject.Parse(File.ReadAllText(gltf));
                var buffer = (JObject)json["buffers"][0];
                // The quad's only buffer is an embedded base64 data URI; it is decoded so that new
                // bytes can be appended after its current end.
                var data = Convert.FromBase64String(((string)buffer["uri"]).Split(',')[1]).ToList();
                int offset = data.Count;
                // Eight floats: the two key times 0 and 0.5, followed by the two VEC3 values (0,
                // 0, 0) and (0, 1, 0). This takes 8 bytes of times and 24 bytes of values.
                data.AddRange(new float[] { 0, 0.5f, 0, 0, 0, 0, 1, 0 }.SelectMany(BitConverter.GetBytes));
                // byteLength and the data URI are both rewritten, so the buffer keeps describing
                // the grown data.
                buffer["byteLength"] = data.Count;
                buffer["uri"] = "data:application/octet-stream;base64," + Convert.ToBase64String(data.ToArray());
                ((JArray)json["bufferViews"]).Add(JObject.FromObject(new { buffer = 0, byteOffset = offset, byteLength = 8 }));
                ((JArray)json["bufferViews"]).Add(JObject.FromObject(new { buffer = 0, byteOffset = offset + 8, byteLength = 24 }));
                ((JArray)json["accessors"]).Add(JObject.FromObject(new { bufferView = 6, componentType = 5126, count = 2, type = "SCALAR", min = new[] { 0f }, max = new[] { 0.5f } }));
                ((JArray)json["accessors"]).Add(JObject.FromObject(new { bufferView = 7, componentType = 5126, count = 2, type = "VEC3" }));
                // The new sampler is index 1 in Move, and inserting its channel first puts the
                // Root channel ahead of the Quad one.
                var move = (JObject)json["animations"][0];
                ((JArray)move["samplers"]).Add(JObject.FromObject(new { input = 6, output = 7 }));
                ((JArray)move["channels"]).Insert(0, JObject.FromObject(new { sampler = 1, target = new { node = 0, path = "translation" } }));
                File.WriteAllText(gltf, json.ToString());

                Assert.True(new ExportService(true, null).ExportFile(gltf, project.Output, PlatformType.Linux, null, null, project.Root, false, null).Success);
                var exported = ExportedModel.Read(Path.Combine(project.Output, "quad.gltf.wpk"));

                AnimationClip all = exported.Clips.Single(c => c.Name == "All");
                // The clip still lasts the full second of the longer channel.
                Assert.Equal(1f, all.Duration);
                var keys = ((AnimationCurve<Vector3>)all.Channels.Single(c => c.NodeIndex == 0).Curve).Keyframes;
                Assert.Equal(1f, keys.Last().Time);
                // Past 0.5 s the Root channel holds its last value instead of going past 1.
                Assert.All(keys, k => Assert.InRange(k.Value.Y, 0f, 1f));
            }
        }

        [Fact]
        public void TargaSourcesAndCompressedProfilesGiveTheirPixelsAndFormats()
        {
            using (var project = new ExporterProject())
            {
                // A 2x2 24-bit Targa stored bottom row first: bottom red, red; top green, blue.
                string tga = Path.Combine(project.Content, "tiles.tga");
                var header = new byte[18];
                // Header byte 2 set to 2 means uncompressed true colour; bytes 12 and 14 hold the
                // width and height, and byte 16 holds the bits per pixel.
                header[2] = 2;
                header[12] = 2;
                header[14] = 2;
                header[16] = 24;
                // Pixels are stored as BGR: two red pixels on the bottom row, then green and blue
                // on the top row.
                File.WriteAllBytes(tga, header.Concat(new byte[] { 0, 0, 255, 0, 0, 255, 0, 255, 0, 255, 0, 0 }).ToArray());
                project.AddInfo(tga, ExportConsoleTests.Texture());
                // An 8x8 white image at alpha 128, with a DXTA profile, so that the compressed
                // path is taken.
                string png = project.AddPng("plain.png", 8, 8, (x, y) => Color.FromArgb(128, 255, 255, 255), ExportConsoleTests.Texture(TextureProfileModel.TextureOutputFormat.DXTA));

                var service = new ExportService(true, null);
                Assert.True(service.ExportFile(tga, project.Output, PlatformType.Linux, null, null, project.Root, false, null).Success);
                Assert.True(service.ExportFile(png, project.Output, PlatformType.Linux, null, null, project.Root, false, null).Success);

                Texture2D tiles = ExportConsoleTests.LoadTexture(Path.Combine(project.Output, "tiles.tga.wpk"));
                // The texture comes out as RGBA with the top row first: green, blue, red, red.
                Assert.Equal(new byte[] { 0, 255, 0, 255, 0, 0, 255, 255, 255, 0, 0, 255, 255, 0, 0, 255 }, tiles.Data[0][0]);

                // Linux compresses with the profile's DXT5: 16 bytes for each 4x4 block, every level.
                Texture2D plain = ExportConsoleTests.LoadTexture(Path.Combine(project.Output, "plain.png.wpk"));
                Assert.Equal(WaveEngine.Common.Graphics.PixelFormat.DXT5, plain.Format);
                // Mip levels for 8x8 are 8, 4, 2 and 1, which makes four.
                Assert.Equal(4, plain.Levels);
                // The 8x8 top level is four 4x4 blocks at 16 bytes each, which is 64 bytes.
                Assert.Equal(64, plain.Data[0][0].Length);
            }
        }

        [Fact]
        public void ASpriteSheetFolderIsPackedIntoAnAtlasThatSpriteSheetLoads()
        {
            using (var project = new ExporterProject())
            {
                string folder = Path.Combine(project.Content, "hero.spritesheet");
                project.AddPng("hero.spritesheet/a.png", 4, 2, (x, y) => Color.Red);
                project.AddPng("hero.spritesheet/b.png", 2, 3, (x, y) => Color.Lime);
                // Sorted paths keep the packer's input order the same on every run.
                var files = Directory.GetFiles(folder).OrderBy(f => f).ToList();

                var packer = new ImagePacker();
                Dictionary<string, SpriteSheetResource> resources = null;
                int width = 0, height = 0;
                // A 4x4 limit cannot hold both images, so packing fails with FailedToPackImage and
                // leaves the atlas size unset.
                Assert.Equal((int)FailCode.FailedToPackImage, packer.Pack(files, true, false, 4, 4, 1, false, ref resources, ref width, ref height));
                Assert.Equal(0, packer.Pack(files, true, false, 64, 64, 1, false, ref resources, ref width, ref height));
                // With a 64x64 limit, the packed atlas comes out at 16x8.
                Assert.Equal((16, 8), (width, height));

                var sheet = new SpriteSheetModel() { Resources = resources, Width = width, Height = height };
                sheet.Profiles.Add(new SpriteSheetProfileModel() { OutputFormat = TextureProfileModel.TextureOutputFormat.Color });
                // The packed rectangles and atlas size are stored in the info file, which the
                // export reads back.
                project.AddInfo(folder, sheet);

                Assert.True(new ExportService(true, null).ExportFile(folder + ".winfo", project.Output, PlatformType.Linux, null, null, project.Root, false, null).Success);

                FrameworkEnvironment.CreateInitializedScene();
                FrameworkEnvironment.ContentFiles["Content/hero.wpk"] = File.ReadAllBytes(Path.Combine(project.Output, "hero.spritesheet.wpk"));
                var loaded = WaveServices.Assets.Global.LoadAsset<SpriteSheet>("Content/hero.wpk");
                // Sprites come back in the packed order, with b ahead of a.
                Assert.Equal(new[] { "b", "a" }, loaded.Sprites.Select(s => s.Name));
                Assert.Equal((16, 8), (loaded.Texture.Width, loaded.Texture.Height));
                WaveEngine.Common.Graphics.Color[] pixels = loaded.Texture.GetData();
                foreach (var sprite in loaded.Sprites)
                {
                    var r = sprite.Rectangle;
                    var expected = sprite.Name == "a" ? WaveEngine.Common.Graphics.Color.Red : new WaveEngine.Common.Graphics.Color(0, 255, 0, 255);
                    // Checking two opposite corners of each rectangle shows that the sprite was
                    // copied into the atlas at its recorded place and size.
                    Assert.Equal(expected, pixels[(r.Y * width) + r.X]);
                    Assert.Equal(expected, pixels[((r.Y + r.Height - 1) * width) + r.X + r.Width - 1]);
                }
            }
        }

        [Fact]
        public void ASoundAndASpriteSheetFolderWithoutInfoGetTheirKindAndExport()
        {
            using (var project = new ExporterProject())
            {
                string wav = project.AddWav("beep.wav", 22050, 1, 2205);
                string folder = Path.Combine(project.Content, "hero.spritesheet");
                project.AddPng("hero.spritesheet/a.png", 4, 2, (x, y) => Color.Red);

                // The sound goes through sox, beside the command line's exporter.
                Assert.Equal(0, project.RunConsole("-t", "Linux", "-i", wav, "-o", project.Output).ExitCode);
                Assert.True(File.Exists(Path.Combine(project.Output, "beep.wav.wpk")));
                // A sprite sheet folder with no info file is still packed and exported.
                ExportResult result = new ExportService(true, null).ExportFile(folder, project.Output, PlatformType.Linux, null, null, project.Root, false, null);
                Assert.True(File.Exists(result.Outputs.Single().Path));

                var model = new AssetModel() { Path = wav };
                // With no info file, PreprocessAsset chooses the sound model from the file and
                // gives it one sound profile.
                new ExportService(false, null).PreprocessAsset(model, project.Root);
                Assert.IsType<SoundProfileModel>(Assert.IsType<SoundModel>(model.Asset).Profiles.Single());
            }
        }

        [Fact]
        public void TheFontServiceListsInstalledFamiliesAndRendersASampleOfAFont()
        {
            var fonts = new FontService();
            Assert.Contains("DejaVu Sans", fonts.FontFamilies);
            // The Book style of the family gives a font file path that must exist on disk.
            var book = fonts.FontPathListByFontFamily("DejaVu Sans").First(f => f.Style == "Book");
            Assert.True(File.Exists(book.Path));

            // The sample is drawn in white at size 24 on a 64x32 image and returned as encoded
            // image bytes.
            byte[] thumbnail = fonts.GetFontThumbnail(book.Path, 24, WaveEngine.Common.Graphics.Color.White, 64, 32);
            using (var image = new Bitmap(new MemoryStream(thumbnail)))
            {
                Assert.Equal((64, 32), (image.Width, image.Height));
                var alphas = Enumerable.Range(0, 64 * 32).Select(i => image.GetPixel(i % 64, i / 64).A).ToList();
                Assert.Contains(alphas, a => a == 0);
                // Some pixels stay fully transparent while others are nearly opaque, which shows
                // glyphs drawn on a clear background.
                Assert.Contains(alphas, a => a > 200);
            }
        }
    }
}
