/*
 * Checks how cube map folders are exported, using the six template faces that each test copies
 * into a fresh ExporterProject. Successful exports are read back through Load, which gives the
 * .wpk bytes to the engine's asset loader as a TextureCube. The first test exports a folder that
 * has no info file. The second writes an info file from the upgrade template. The third
 * preprocesses three broken folders, writes their info files and exports the whole content
 * directory. The Logger nested class collects the error messages that this third test compares
 * against.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WaveEditor.Exporter;
using WaveEditor.Exporter.Utils;
using WaveEngine.Common;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;
using WaveEngine.Tests.Framework;
using Xunit;
using Color = System.Drawing.Color;

namespace WaveEngine.Tests.Exporter
{
    /// <summary>
    /// A cube map folder as Create Cubemap makes it (the template's six faces), exported through
    /// the export service into what <see cref="TextureCube"/> loads; its info file as the 2.1
    /// upgrade writes it; and the faces that fail the export.
    /// </summary>
    [Collection(FrameworkEnvironment.CollectionName)]
    public class CubeMapExporterTests
    {
        [Fact]
        public void ATemplateCubeMapWithoutInfoGetsItsModelAndProfileAndExportsTheSixFacesInOrder()
        {
            // Each ExporterProject is disposed at the end of its test, so every test starts from
            // an empty content and output tree.
            using (var project = new ExporterProject())
            {
                string folder = CopyTemplate(project, "sky.cubemap");
                // Only the negy face is overwritten, with solid red; the other five faces keep the
                // template's pixels, which the loop below expects to be opaque white.
                project.AddPng("sky.cubemap/negy.png", 16, 16, (x, y) => Color.Red);

                // The folder is exported directly, with no .winfo beside it, so the service must
                // choose the cube map model and its profile by itself.
                ExportResult result = new ExportService(true, null).ExportFile(folder, project.Output, PlatformType.Linux, null, null, project.Root, false, null);
                Assert.True(result.Success);
                Assert.Equal("WaveEngine.Framework.Graphics.TextureCube", result.Outputs.Single().ExportType);

                TextureCube cube = Load(result.Outputs.Single().Path);
                // The size comes from the 16x16 faces, and the cube has a single mip level.
                Assert.Equal((16, 16, 1), (cube.Width, cube.Height, cube.Levels));
                Assert.Equal(6, cube.Data.Length);
                for (int face = 0; face < 6; face++)
                {
                    byte[] pixels = cube.Data[face][0];
                    Assert.Equal(16 * 16 * 4, pixels.Length);
                    // Offset 4 * 17 is pixel 17, which is row 1, column 1 of a 16-wide face at 4
                    // bytes per pixel. Face index 3 is negy in the order posx, negx, posy, negy,
                    // posz, negz, so only that face reads red (255, 0, 0, 255).
                    Assert.Equal(face == 3 ? new byte[] { 255, 0, 0, 255 } : new byte[] { 255, 255, 255, 255 }, pixels.Skip(4 * 17).Take(4));
                }
            }
        }

        [Fact]
        public void AnInfoFileAsTheUpgradeWritesItIsReadAndItsSizeScalesTheFaces()
        {
            using (var project = new ExporterProject())
            {
                string folder = CopyTemplate(project, "sky.cubemap");
                // The upgrade template sits beside the test binaries; its placeholders are filled
                // with a new id, the Color format and a size of 8, and the thumbnail is left
                // empty.
                string info = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpgradeTemplates", "_2_1_0", "CubemapTemplate.txt"))
                    .Replace("$id$", Guid.NewGuid().ToString()).Replace("$outputformat$", "Color").Replace("$size$", "8")
                    .Replace("$zipcompress$", "true").Replace("$antialiastype$", "Smooth").Replace("$thumbnail$", string.Empty);
                // The info file is named after the folder with ".winfo" appended, which is where
                // the exporter looks for it.
                File.WriteAllText(folder + ".winfo", info);

                // Here the export starts from the info file rather than the folder.
                ExportResult result = new ExportService(true, null).ExportFile(folder + ".winfo", project.Output, PlatformType.Linux, null, null, project.Root, false, null);
                Assert.True(result.Success);
                TextureCube cube = Load(result.Outputs.Single().Path);
                // The size of 8 in the info file scales the 16x16 template faces down to 8x8.
                Assert.Equal((8, 8), (cube.Width, cube.Height));
                Assert.All(cube.Data, face => Assert.Equal(8 * 8 * 4, face[0].Length));
            }
        }

        [Fact]
        public void AMissingFaceOrAFaceOfAnotherSizeFailsTheExportWithItsMessage()
        {
            using (var project = new ExporterProject())
            {
                // The three folders fail in different ways: one face deleted, one square face
                // larger than the rest, and one face that is not square.
                string missing = CopyTemplate(project, "missing.cubemap");
                File.Delete(Path.Combine(missing, "negz.png"));
                string larger = CopyTemplate(project, "larger.cubemap");
                project.AddPng("larger.cubemap/posy.png", 32, 32, (x, y) => Color.Blue);
                string oblong = CopyTemplate(project, "oblong.cubemap");
                project.AddPng("oblong.cubemap/negx.png", 16, 8, (x, y) => Color.Blue);
                var service = new ExportService(true, null);
                foreach (string folder in new[] { missing, larger, oblong })
                {
                    // PreprocessAsset fills model.Asset with the cube map model for each folder,
                    // and AddInfo saves it, so the directory export treats all three folders as
                    // cube maps.
                    var model = new WaveEngine.Framework.Models.AssetModel() { Path = folder };
                    service.PreprocessAsset(model, project.Root);
                    project.AddInfo(folder, model.Asset);
                }

                var logger = new Logger();
                // ExportDirectory returns a task, and .Result blocks until every asset of the
                // content folder has been handled.
                List<ExportResult> results = service.ExportDirectory(project.Content, project.Output, PlatformType.Linux, null, false, project.Root, false, null, logger).Result;

                Assert.Equal(3, results.Count);
                Assert.All(results, r => Assert.False(r.Success));
                // Because the output directory may never have been created, a missing directory
                // counts the same as one with no packages.
                Assert.Empty(Directory.Exists(project.Output) ? Directory.GetFiles(project.Output, "*.wpk", SearchOption.AllDirectories) : new string[0]);
                // EndsWith lets the logged message carry any leading text, as long as it ends with
                // the cube map's full path and the name of the missing face.
                Assert.Contains(logger.Errors, e => e.EndsWith($"The cube map {missing} has no negz face"));
                // The size message lists every face with its width and height, in face order, so
                // the single 32x32 face can be told apart from the 16x16 faces.
                Assert.Contains(logger.Errors, e => e.EndsWith($"The faces of the cube map {larger} must be squares of one size: posx is 16x16, negx is 16x16, posy is 32x32, negy is 16x16, posz is 16x16, negz is 16x16"));
                Assert.Contains(logger.Errors, e => e.EndsWith($"The faces of the cube map {oblong} must be squares of one size: posx is 16x16, negx is 16x8, posy is 16x16, negy is 16x16, posz is 16x16, negz is 16x16"));
            }
        }

        /// <summary>
        /// Copies the template folder that Create Cubemap copies from beside the program.
        /// </summary>
        private static string CopyTemplate(ExporterProject project, string name)
        {
            // The returned full path is later used inside the expected error messages, so it must
            // match the path that the exporter reports.
            string folder = Directory.CreateDirectory(Path.Combine(project.Content, name)).FullName;
            // Every file in the template folder is copied; File.Copy throws if the target already
            // exists, so each name passed in must be new within the project.
            foreach (string face in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", "CubemapTemplate")))
            {
                File.Copy(face, Path.Combine(folder, Path.GetFileName(face)));
            }

            return folder;
        }

        /// <summary>
        /// Loads the package at output as a TextureCube by registering its bytes under a new GUID
        /// path in the framework's content files, after setting up an initialized scene.
        /// </summary>
        private static TextureCube Load(string output)
        {
            FrameworkEnvironment.CreateInitializedScene();
            string path = $"Content/{Guid.NewGuid():N}.wpk";
            FrameworkEnvironment.ContentFiles[path] = File.ReadAllBytes(output);
            return WaveServices.Assets.Global.LoadAsset<TextureCube>(path);
        }

        /// <summary>
        /// Records every error, whether given as text or as an exception message, and drops plain
        /// messages and warnings.
        /// </summary>
        private sealed class Logger : IExporterLogger
        {
            public List<string> Errors { get; } = new List<string>();

            public void LogMessage(string message)
            {
            }

            public void LogError(string message)
            {
                this.Errors.Add(message);
            }

            public void LogError(Exception exception)
            {
                this.Errors.Add(exception.Message);
            }

            public void LogWarning(string message)
            {
            }
        }
    }
}
