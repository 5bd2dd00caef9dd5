/*
 * Checks the graphics types the engine and its exporter share. Vertex formats are compared with
 * the memory layout of their structs, meshes go through Mesh.WriteMesh and Mesh.ReadMesh in a
 * MemoryStream, and skinning is traced on a hand-built two-vertex buffer. A layer preset is
 * checked for the render state it yields. Floats packs raw vertex bytes for the skinning test, and
 * WriteAndRead serves both mesh round trips.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Graphics.VertexFormats;
using WaveEngine.Common.Math;
using Xunit;

namespace WaveEngine.Tests.Common
{
    /// <summary>
    /// The graphics rules the adapter and the exporter rest on: vertex layouts, the mesh data the
    /// exporter writes and the engine reads, skinning, and the render state of a layer preset.
    /// </summary>
    public class GraphicsTests
    {
        [Fact]
        public void VertexFormatsMatchTheMemoryOfTheirStructs()
        {
            // The GL adapter points its attributes at Offset with Stride as the step.
            VertexBufferFormat format = VertexPositionColorTexture.VertexFormat;
            // A stride that differs from the struct's marshalled size would make every vertex
            // after the first be read at the wrong address.
            Assert.Equal(Marshal.SizeOf(typeof(VertexPositionColorTexture)), format.Stride);
            // Element 2 is compared with the struct's TexCoord field, so the element's offset and
            // the field's real offset must agree.
            Assert.Equal((int)Marshal.OffsetOf(typeof(VertexPositionColorTexture), "TexCoord"), format.VertexElements[2].Offset);
            Assert.Equal(Marshal.SizeOf(typeof(VertexPositionColorTextureAxis)), VertexPositionColorTextureAxis.VertexFormat.Stride);
            Assert.Equal(20, VertexPositionTexture.VertexFormat.Stride);

            // Elements are found by usage and usage index, as a material checks a mesh.
            Assert.Equal(3, VertexPositionColorTextureAxis.VertexFormat.FindVertexElementIndexByUsage(VertexElementUsage.TextureCoordinate, 1));
            // -1 means no element has that usage; this format has no normal.
            Assert.Equal(-1, format.FindVertexElementIndexByUsage(VertexElementUsage.Normal));

            // Equal layouts are one key for the adapter's vertex array cache.
            var copy = new VertexBufferFormat(format.VertexElements);
            // A copy built from the same elements must be equal and hash alike, or equal layouts
            // would count as two different formats.
            Assert.Equal(format, copy);
            Assert.Equal(format.GetHashCode(), copy.GetHashCode());
        }

        [Fact]
        public void AMeshWrittenByTheExporterIsReadBackByTheEngine()
        {
            var vertices = new[]
            {
                new VertexPositionColorTexture(new Vector3(0, 0, 0), Color.White, new Vector2(0, 0)),
                new VertexPositionColorTexture(new Vector3(1, 0, 0), Color.White, new Vector2(1, 0)),
                new VertexPositionColorTexture(new Vector3(1, 1, 0), Color.White, new Vector2(1, 1)),
                new VertexPositionColorTexture(new Vector3(0, 1, 0), Color.White, new Vector2(0, 1)),
            };
            var vertexBuffer = new VertexBuffer(VertexPositionColorTexture.VertexFormat);
            vertexBuffer.SetData(vertices);
            // Six indices make two triangles over the square's four corners, sharing the diagonal
            // from corner 0 to corner 2.
            var mesh = new Mesh(vertexBuffer, new IndexBuffer(new ushort[] { 0, 1, 2, 2, 3, 0 }), PrimitiveType.TriangleList);
            mesh.BoundingBox = new BoundingBox(Vector3.Zero, new Vector3(1, 1, 0));

            Mesh read = WriteAndRead(mesh);

            // Two primitives come from six indices at three per triangle.
            Assert.Equal(2, read.NumPrimitives);
            Assert.Equal(4, read.VertexBuffer.VertexCount);
            Assert.Equal(VertexPositionColorTexture.VertexFormat, read.VertexBuffer.VertexBufferFormat);
            Assert.Equal(new ushort[] { 0, 1, 2, 2, 3, 0 }, read.IndexBuffer.Data);
            Assert.Equal(new Vector3(1, 1, 0), read.BoundingBox.Value.Max);

            // Offsets 48 and 72 are vertices 2 and 3 at a 24-byte stride, so vertex 2's position
            // is (1, 1, 0) and vertex 3's coordinate is (0, 1).
            Assert.Equal(new Vector3(1, 1, 0), Marshal.PtrToStructure<VertexPositionColorTexture>(read.VertexBuffer.Data + 48).Position);
            Assert.Equal(new Vector2(0, 1), Marshal.PtrToStructure<VertexPositionColorTexture>(read.VertexBuffer.Data + 72).TexCoord);
        }

        [Fact]
        public void ALineListMeshKeepsAllItsIndicesThroughWriteAndRead()
        {
            var vertexBuffer = new VertexBuffer(VertexPositionColorTexture.VertexFormat);
            vertexBuffer.SetData(new[]
            {
                new VertexPositionColorTexture(new Vector3(0, 0, 0), Color.White, new Vector2(0, 0)),
                new VertexPositionColorTexture(new Vector3(1, 0, 0), Color.White, new Vector2(1, 0)),
                new VertexPositionColorTexture(new Vector3(1, 1, 0), Color.White, new Vector2(1, 1)),
                new VertexPositionColorTexture(new Vector3(0, 1, 0), Color.White, new Vector2(0, 1)),
            });

            // Four lines around a square: eight indices, not a multiple of three.
            var indices = new ushort[] { 0, 1, 1, 2, 2, 3, 3, 0 };
            // Eight indices with no triangle grouping show whether the writer keeps every index
            // and the primitive type.
            var mesh = new Mesh(vertexBuffer, new IndexBuffer(indices), PrimitiveType.LineList);
            mesh.BoundingBox = new BoundingBox(Vector3.Zero, new Vector3(1, 1, 0));

            Mesh read = WriteAndRead(mesh);

            Assert.Equal(PrimitiveType.LineList, read.PrimitiveType);
            Assert.Equal(indices, read.IndexBuffer.Data);
        }

        private static Mesh WriteAndRead(Mesh mesh)
        {
            using (var stream = new MemoryStream())
            {
                Mesh.WriteMesh(mesh, new BinaryWriter(stream));
                // The writer leaves the stream at its end; without the rewind ReadMesh would start
                // reading where the data stops.
                stream.Position = 0;
                return Mesh.ReadMesh(new BinaryReader(stream));
            }
        }

        [Fact]
        public void SkinningMovesVerticesByTheirWeightedJointsAndMorphTargets()
        {
            // Position, joint indices and two weights: 12 + 4 + 8 bytes.
            var format = new VertexBufferFormat(
                new VertexElementProperties(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                new VertexElementProperties(12, VertexElementFormat.Byte4, VertexElementUsage.BlendIndices, 0),
                new VertexElementProperties(16, VertexElementFormat.Vector2, VertexElementUsage.BlendWeight, 0));
            // Two vertices at a 24-byte stride fill 48 bytes: vertex 0 at (1, 0, 0) uses joints 0
            // and 1 weighted 0.25 and 0.75, and vertex 1 at (0, 1, 0) uses joint 1 at weight 1.
            var data = new byte[48];
            Floats(data, 0, 1, 0, 0);
            data[12] = 0;
            data[13] = 1;
            Floats(data, 16, 0.25f, 0.75f);
            Floats(data, 24, 0, 1, 0);
            // Byte 37, vertex 1's second joint, stays 0, and its weight at bytes 44 to 47 is 0.
            data[36] = 1;
            Floats(data, 40, 1, 0);
            var reference = new SkinnedVertexBuffer(format);
            reference.SetData(data, 2);

            // Only the first vertex has a morph delta, 2 along Y.
            var deltas = new VertexBuffer(new VertexBufferFormat(new VertexElementProperties(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0)));
            deltas.SetData(new[] { new Vector3(0, 2, 0), Vector3.Zero });
            var skinned = new SkinnedVertexBuffer(reference);
            // The index buffer only forms a triangle over the two vertices; the checks read vertex
            // data alone.
            var mesh = new SkinnedMesh(skinned, new IndexBuffer(new ushort[] { 0, 1, 0 }), PrimitiveType.TriangleList, new[] { new MorphTargetSlot { VertexBuffer = deltas } });

            // Joint 1 moves 4 along X: the first vertex takes three quarters of it.
            var bones = new[] { Matrix.Identity, Matrix.CreateTranslation(4, 0, 0) };
            mesh.SetBones(bones, SkinQuality._4Joints, null, false, false);
            // Vertex 0 gives 0.25 * (1, 0, 0) + 0.75 * (5, 0, 0) = (4, 0, 0).
            Assert.Equal(new Vector3(4, 0, 0), Marshal.PtrToStructure<Vector3>(skinned.Data));
            // Vertex 1 is moved fully by joint 1: (0, 1, 0) + (4, 0, 0) = (4, 1, 0).
            Assert.Equal(new Vector3(4, 1, 0), Marshal.PtrToStructure<Vector3>(skinned.Data + 24));

            // With one joint per vertex only the heavier weight is kept, at full weight.
            mesh.SetBones(bones, SkinQuality._1Joint, null, false, false);
            // Only joint 1, with weight 0.75, remains: (1, 0, 0) + (4, 0, 0) = (5, 0, 0).
            Assert.Equal(new Vector3(5, 0, 0), Marshal.PtrToStructure<Vector3>(skinned.Data));

            // A morph target adds its deltas times its weight before the joints move the vertex.
            mesh.SetBones(bones, SkinQuality._4Joints, new[] { 0.5f }, false, false);
            // The delta (0, 2, 0) * 0.5 gives (1, 1, 0), then 0.25 * (1, 1, 0) + 0.75 * (5, 1, 0)
            // = (4, 1, 0). That result only follows from the rest position, not from the previous
            // call's (5, 0, 0).
            Assert.Equal(new Vector3(4, 1, 0), Marshal.PtrToStructure<Vector3>(skinned.Data));
        }

        [Fact]
        public void ALayerPresetGivesItsRenderState()
        {
            var layer = new RenderLayerDescription { DepthRange = new DepthRange(0.999f, 1.0f) };
            IRenderLayerMode mode = layer;
            // Before any mode is set, the layer gives opaque blending and counter-clockwise
            // culling.
            Assert.Equal(BlendStates.Opaque, layer.RenderState.BlendState);
            Assert.Equal(CullMode.CullCounterClockwiseFace, layer.RenderState.RasterizerState.CullMode);

            // The modes are set through IRenderLayerMode, and RenderState read afterwards reflects
            // all three.
            mode.RasterizeMode = RasterizeStateEnum.CullNone;
            mode.BlendMode = BlendStateEnum.Alpha;
            mode.DepthStencilMode = DepthStencilStateEnum.DepthRead;
            RenderStateDescription state = layer.RenderState;
            Assert.Equal(CullMode.None, state.RasterizerState.CullMode);
            Assert.False(state.RasterizerState.DepthClipEnable);
            Assert.Equal(BlendStates.AlphaBlend, state.BlendState);
            Assert.Equal(DepthStencilStates.Read, state.DepthStencilState);
            Assert.NotEqual(DepthStencilStates.Write, state.DepthStencilState);

            // The layer's depth range is placed inside the camera's.
            var camera = new DepthRange(0, 0.5f);
            // The layer range is scaled into the camera's: min 0 + 0.999 * 0.5 = 0.4995, max 0 + 1
            // * 0.5 = 0.5.
            DepthRange result = DepthRange.ComputeDepthRange(ref camera, ref state.DepthRange);
            Assert.Equal(0.4995f, result.MinDepth, 5);
            Assert.Equal(0.5f, result.MaxDepth, 5);

            // The adapter caches native rasterizer states by hash: culling the same winding with
            // the opposite front face must share it, and the other cull modes must not.
            RasterizerStateDescription front = RasterizerStates.CullFront;
            front.FrontCounterClockwise = true;
            // Front-face culling with counter-clockwise fronts culls the same triangles as
            // CullBack, so its hash matches.
            Assert.Equal(RasterizerStates.CullBack.GetHashCode(), front.GetHashCode());
            Assert.NotEqual(RasterizerStates.CullBack.GetHashCode(), RasterizerStates.CullFront.GetHashCode());
        }

        /// <summary>
        /// Each float takes four bytes from offset onward in the machine's byte order; Floats(data,
        /// 16, 0.25f, 0.75f) fills bytes 16 to 23.
        /// </summary>
        private static void Floats(byte[] data, int offset, params float[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                BitConverter.GetBytes(values[i]).CopyTo(data, offset + (i * 4));
            }
        }
    }
}
