/*
 * Runs the export command line as an external process against a temporary ExporterProject, in
 * file, directory and project mode, and then checks its exit code, console output and files.
 * Textures are read back through LoadTexture, which gives a package's bytes to the engine's asset
 * loader. Models are read back through ExportedModel, and the sound package is read field by
 * field. The Texture and LoadTexture helpers are internal because ExportServiceTests reuses them.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using WaveEditor.Exporter.Utils;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;
using WaveEngine.Framework.Services;
using WaveEngine.Tests.Framework;
using Xunit;
using Color = System.Drawing.Color;

namespace WaveEngine.Tests.Exporter
{
    /// <summary>
    /// The export command line (WaveEditor.Exporter.Console) run as a user runs it, in its three modes, on a small
    /// project; the outputs are read back with the engine's loaders.
    /// </summary>
    [Collection(FrameworkEnvironment.CollectionName)]
    public class ExportConsoleTests
    {
        [Fact]
        public void FileModeWritesATextureThatTexture2DLoadsAndAResultListingIt()
        {
            using (var project = new ExporterProject())
            {
                // Pixel (0, 0) is opaque RGB 200, 10, 20 and every other pixel is opaque blue;
                // with alpha at 255, premultiplying leaves the colours unchanged.
                project.AddPng("Textures/logo.png", 3, 2, (x, y) => x == 0 && y == 0 ? Color.FromArgb(255, 200, 10, 20) : Color.FromArgb(255, 0, 0, 255), Texture());

                // Input and result paths are relative to the project root. The -r option asks for
                // the ExportResult to be written as XML beside the project.
                var run = project.RunConsole("-t", "Linux", "-i", "Content/Textures/logo.png", "-o", "Output", "-r", "result.xml");

                Assert.Equal(0, run.ExitCode);
                Texture2D texture = LoadTexture(Path.Combine(project.Output, "logo.png.wpk"));
                Assert.Equal(3, texture.Width);
                Assert.Equal(2, texture.Height);
                Assert.Equal(WaveEngine.Common.Graphics.PixelFormat.R8G8B8A8, texture.Format);
                // The first 8 bytes are the two top-left pixels in RGBA order: 200, 10, 20, 255,
                // and then blue, 0, 0, 255, 255.
                Assert.Equal(new byte[] { 200, 10, 20, 255, 0, 0, 255, 255 }, texture.Data[0][0].Take(8).ToArray());

                ExportResult result;
                using (var stream = File.OpenRead(Path.Combine(project.Root, "result.xml")))
                {
                    // The result file is read with the same DataContract serializer factory that
                    // the export code uses.
                    result = (ExportResult)SerializerFactory.GetSerializer<ExportResult>(SerializationType.DATACONTRACT).Deserialize(stream);
                }

                Assert.True(result.Success);
                var output = Assert.Single(result.Outputs);
                // The reported path may be relative to the project root, so it is resolved against
                // the root before it is compared with the full output path.
                Assert.Equal(Path.Combine(project.Output, "logo.png.wpk"), Path.GetFullPath(Path.Combine(project.Root, output.Path)));
                Assert.Equal("WaveEngine.Framework.Graphics.Texture2D", output.ExportType);
            }
        }

        [Fact]
        public void DirectoryModeExportsEveryAssetOfTheFolderAndCopiesContentFiles()
        {
            using (var project = new ExporterProject())
            {
                project.AddPng("Textures/logo.png", 2, 2, (x, y) => Color.White, Texture());
                // The source is 8000 Hz mono, and the profile asks for Medium quality in mono; the
                // output header below expects 22050 Hz at 16 bits.
                project.AddWav("Sounds/beep.wav", 8000, 1, 800, new SoundModel() { Profiles = { new SoundProfileModel() { AudioQuality = SoundProfileModel.AudioQualityType.Medium, ChannelFormat = SoundProfileModel.ChannelFormatType.Mono } } });
                project.AddQuadGltf("Models/quad.gltf", new ModelAssetModel());
                project.AddObjTriangle("Models/triangle.obj", new ModelAssetModel());
                // A .wmat file has no exporter of its own, so directory mode copies it to the
                // output unchanged, as checked below.
                File.WriteAllText(Path.Combine(project.Content, "Textures", "plain.wmat"), "<Material />");

                // Directory mode takes a folder as input and keeps its subfolder layout under the
                // output; --intermediateDir gives the converters a working folder.
                var run = project.RunConsole("-t", "Linux", "-m", "Directory", "-i", "Content", "-o", "Output", "--intermediateDir", "obj");

                Assert.Equal(0, run.ExitCode);
                Assert.Equal(2, LoadTexture(Path.Combine(project.Output, "Textures", "logo.png.wpk")).Width);
                Assert.Equal("<Material />", File.ReadAllText(Path.Combine(project.Output, "Textures", "plain.wmat")));

                // The sound went through sox at the profile's rate, bits and channels: a WAV file.
                using (var reader = new BinaryReader(File.OpenRead(Path.Combine(project.Output, "Sounds", "beep.wav.wpk"))))
                {
                    // The sound package starts with three Int32 values (rate, bits, channels),
                    // followed by the length of the embedded WAV and then its bytes.
                    Assert.Equal(new[] { 22050, 16, 1 }, new[] { reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32() });
                    byte[] wav = reader.ReadBytes(reader.ReadInt32());
                    Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
                    // In a RIFF WAV header, byte 24 holds the sample rate as a little-endian
                    // Int32.
                    Assert.Equal(22050, System.BitConverter.ToInt32(wav, 24));
                    // 800 samples at 8000 Hz last 0.1 s, which at 22050 Hz is about 2205 16-bit
                    // samples, or about 4410 bytes. The range allows a few samples of resampling
                    // slack plus the header.
                    Assert.InRange(wav.Length, 2200 * 2, 2210 * 2 + 100);
                }

                var quad = ExportedModel.Read(Path.Combine(project.Output, "Models", "quad.gltf.wpk"));
                Assert.Equal(new[] { "Root", "Quad" }, quad.Nodes.Select(n => n.Name));
                // Node 0, "Root", is the only root, and "Quad" hangs below it.
                Assert.Equal(new[] { 0 }, quad.RootNodes);
                Assert.Equal(4, Assert.Single(Assert.Single(quad.Meshes).MeshParts).VertexBuffer.VertexCount);

                // The OBJ was converted to glTF by the FBX2glTF stand-in (assimp) on the way.
                var triangle = ExportedModel.Read(Path.Combine(project.Output, "Models", "triangle.obj.wpk"));
                // One triangle gives exactly three indices across all mesh parts.
                Assert.Equal(3, triangle.Meshes.SelectMany(m => m.MeshParts).Single().IndexBuffer.IndexCount);
                // The box maximum comes from the OBJ's vertex positions, which shows the geometry
                // came through the conversion.
                Assert.Equal(new Vector3(2, 3, 0), triangle.BoundingBox.Max);
            }
        }

        [Fact]
        public void ProjectModeExportsTheProjectContentFolderAndItsGameInfo()
        {
            using (var project = new ExporterProject())
            {
                // AddProjectFiles writes a minimal project and returns the path of its project
                // file, which project mode takes as input.
                string projectFile = project.AddProjectFiles();
                project.AddPng("logo.png", 2, 2, (x, y) => Color.White, Texture());

                var run = project.RunConsole("-t", "Linux", "-m", "Project", "-i", projectFile, "-o", "Output");

                Assert.Equal(0, run.ExitCode);
                // The console output is passed as the failure message, so a failed run shows what
                // the exporter printed.
                Assert.True(File.Exists(Path.Combine(project.Output, "Content", "logo.png.wpk")), run.Output);
                // Project mode also writes the game info file at the top of the output, beside the
                // Content folder.
                Assert.True(File.Exists(Path.Combine(project.Output, "Demo.wgame")));
            }
        }

        [Fact]
        public void HelpAndMistakesPrintTheOptionsOrTheErrorAndExportNothing()
        {
            using (var project = new ExporterProject())
            {
                project.AddPng("logo.png", 2, 2, (x, y) => Color.White, Texture());

                var help = project.RunConsole("--help");
                // Help lists the options with their required markers and does not print the ERROR
                // marker used for mistakes.
                Assert.Contains("-i, --input", help.Output);
                Assert.Contains("Required. Target platform", help.Output);
                Assert.DoesNotContain("ERROR", help.Output);

                var missing = project.RunConsole("-t", "Linux", "-o", "Output");
                // Leaving out -i makes the command-line parser name the missing option.
                Assert.Contains("Required option 'i, input' is missing.", missing.Output);

                var badPlatform = project.RunConsole("-t", "Amiga", "-i", "Content/logo.png", "-o", "Output");
                // A platform outside PlatformType is rejected with the value quoted back.
                Assert.Contains("Option 't, platform' has a bad value: 'Amiga'.", badPlatform.Output);

                var absent = project.RunConsole("-t", "Linux", "-i", "Content/none.png", "-o", "Output");
                Assert.Contains("does not exist", absent.Output);
                // None of the failed runs may create the output folder.
                Assert.False(Directory.Exists(project.Output));
            }
        }

        /// <summary>
        /// Builds a texture model with premultiplied alpha and a single profile in the given output
        /// format, which defaults to uncompressed Color.
        /// </summary>
        internal static TextureModel Texture(TextureProfileModel.TextureOutputFormat format = TextureProfileModel.TextureOutputFormat.Color)
        {
            return new TextureModel() { PremultipliedAlpha = true, Profiles = { new TextureProfileModel() { OutputFormat = format } } };
        }

        /// <summary>
        /// Registers the package bytes under a new GUID content path in a newly initialized scene
        /// and loads them as a Texture2D, so that no two loads share a key.
        /// </summary>
        internal static Texture2D LoadTexture(string wpkPath)
        {
            FrameworkEnvironment.CreateInitializedScene();
            string contentPath = "Content/" + System.Guid.NewGuid() + ".wpk";
            FrameworkEnvironment.ContentFiles[contentPath] = File.ReadAllBytes(wpkPath);
            return WaveServices.Assets.Global.LoadAsset<Texture2D>(contentPath);
        }
    }
}
