/*
 * Builds a minimal glTF 2.0 file in memory: one triangle with positions, normals and indices but
 * no texture coordinates. It writes the file into a temporary project with tangent-space
 * generation switched on in its asset info, exports it through the command line, and reads the
 * resulting .wpk back through ExportedModel. The test checks that the export reports no error and
 * that the single mesh part keeps three vertices without a tangent element.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Tests.Framework;
using Xunit;

namespace WaveEngine.Tests.Exporter
{
    /// <summary>
    /// A glTF model without texture coordinates exported by the command line with tangent space
    /// on, the editor's default.
    /// </summary>
    [Collection(FrameworkEnvironment.CollectionName)]
    public class UntexturedModelTests
    {
        [Fact]
        public void ATriangleWithoutTextureCoordinatesExportsWithoutTangents()
        {
            using (var project = new ExporterProject())
            {
                // Positions, normals +Z and the indices 0, 1, 2 in one data URI.
                var data = new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 1, 0, 0, 1 }.SelectMany(BitConverter.GetBytes)
                    .Concat(new ushort[] { 0, 1, 2 }.SelectMany(BitConverter.GetBytes)).ToArray();
                // Under the glTF standard, componentType 5126 is a 32-bit float and 5123 an
                // unsigned short. Each vertex view is 3 VEC3 floats, which is 36 bytes. The
                // POSITION accessor carries the min and max bounds the standard requires.
                var gltf = new
                {
                    asset = new { version = "2.0" },
                    scene = 0,
                    scenes = new[] { new { nodes = new[] { 0 } } },
                    nodes = new[] { new { name = "Triangle", mesh = 0 } },
                    meshes = new[] { new { primitives = new[] { new { attributes = new { POSITION = 0, NORMAL = 1 }, indices = 2 } } } },
                    buffers = new[] { new { byteLength = data.Length, uri = "data:application/octet-stream;base64," + Convert.ToBase64String(data) } },
                    bufferViews = new[]
                    {
                        new { buffer = 0, byteOffset = 0, byteLength = 36 },
                        new { buffer = 0, byteOffset = 36, byteLength = 36 },
                        new { buffer = 0, byteOffset = 72, byteLength = 6 },
                    },
                    accessors = new object[]
                    {
                        new { bufferView = 0, componentType = 5126, count = 3, type = "VEC3", min = new[] { 0, 0, 0 }, max = new[] { 1, 1, 0 } },
                        new { bufferView = 1, componentType = 5126, count = 3, type = "VEC3" },
                        new { bufferView = 2, componentType = 5123, count = 3, type = "SCALAR" },
                    },
                };
                File.WriteAllText(Path.Combine(project.Content, "triangle.gltf"), JsonConvert.SerializeObject(gltf));
                // Tangent space is requested even though the mesh has no texture coordinates; the
                // test expects the exporter to omit tangents rather than report an error.
                project.AddInfo(Path.Combine(project.Content, "triangle.gltf"), new ModelAssetModel() { GenerateTangentSpace = true });

                var run = project.RunConsole("-t", "Linux", "-i", "Content/triangle.gltf", "-o", "Output");

                // Any line containing "Error" fails the test, whichever asset or step it comes
                // from.
                Assert.DoesNotContain("Error", run.Output);
                // The output file name is the source name with ".wpk" appended. Single throws
                // unless there is exactly one mesh with exactly one part.
                Mesh mesh = ExportedModel.Read(Path.Combine(project.Output, "triangle.gltf.wpk")).Meshes.Single().MeshParts.Single();
                Assert.Equal(3, mesh.VertexBuffer.VertexCount);
                // -1 is the value asserted for a vertex format that has no element with the
                // Tangent usage.
                Assert.Equal(-1, mesh.VertexBuffer.VertexBufferFormat.FindVertexElementIndexByUsage(VertexElementUsage.Tangent));
            }
        }
    }
}
