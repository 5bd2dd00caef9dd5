/*
 * Turns an Assimp scene into a skinned model and writes it to a binary stream. The scene is
 * converted to node content, then to a ModelContent. The stream gets the model bounding box and
 * its bone index first, then each mesh in turn: its name, one sub-mesh with draw parameters, a
 * vertex layout declaration, interleaved vertex data and the triangle indices. The
 * GenerateTangentSpace setting picks both the declared layout and the channels written per vertex,
 * so the two stay in step. Channels a mesh lacks are written as zeros, so every vertex matches the
 * declared layout, and the order of writes is the layout of the stream.
 */
namespace WaveEditor.Exporter.Exporters
{
    using System;
    using System.IO;
    using Assimp;
    using WaveEditor.Exporter.Exporters.Models;
    using WaveEngine.Common;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework.Models.Assets;

    internal class SkinnedModelExporter : AModelExporter
    {
        /// <inheritdoc />
        public override string ExportType => SKINNEDMODELEXPORTTYPE;

        /// <inheritdoc />
        public override string ExportAssembly => "WaveEngine.Components";

        /// <summary>
        /// Writes the whole model in one pass through the writer, so nothing can be written between
        /// or after the fields written here without changing how the stream lines up.
        /// </summary>
        protected override void ProcessModel(Assimp.Scene scene, BinaryWriter writer, ModelAssetModel assetModel)
        {
            DateTime start = DateTime.Now;

            // Convert the scene to contents
            NodeContent contents = MeshUtils.ConvertScene(scene);

            // Find the skeleton.
            BoneContent skeleton = MeshUtils.FindSkeleton(contents);

            // We don't want to have to worry about different types of models being unpacked differently by the format reader at runtime
            // so we just always write processed data in a standard format.
            ModelContent model = new ModelContent(contents);

            // Generate Bounding Box
            var modelBoundingBox = GenerateBoundingBox(model.Meshes, model, false);
            // The box, written as Min then Max, is computed over all meshes before any per-mesh
            // data is written.
            writer.Write(modelBoundingBox.Min);
            writer.Write(modelBoundingBox.Max);
            writer.Write(model.BboxBoneIndex);

            // The mesh count comes first so the per-mesh blocks that follow can be counted off; an
            // empty model writes zero and no blocks.
            writer.Write(model.Meshes.Count);
            for (int i = 0; i < model.Meshes.Count; i++)
            {
                // Every field that follows for this mesh reads from this one GeometryContent,
                // including its single vertex buffer and index list.
                GeometryContent mesh = model.Meshes[i];

                // Write the mesh name.
                writer.Write(mesh.Name);

                // Write the number of Meshes.
                writer.Write(1);

                // Define the required information for a triangles mesh.
                /////////////////////////////////////////////////////////////////////////////////////////////////
                // Write all the source vertex buffers.
                // Write the declaration for all the source vertex buffers.
                /////////////////////////////////////////////////////////////////////////////////////////////////
                VertexBufferFormat vbFormat;
                if (assetModel.GenerateTangentSpace)
                {
                    // Offsets follow the element sizes: Position takes 12 bytes, TextureCoordinate
                    // 8, Byte4 indices 4, the Vector2 weights 8, and each Vector3 12. That gives
                    // 0, 12, 20, 24, 32, 44 and 56.
                    vbFormat = new VertexBufferFormat(
                                 new VertexElementProperties(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                                 new VertexElementProperties(12, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0), 
                                 new VertexElementProperties(20, VertexElementFormat.Byte4, VertexElementUsage.BlendIndices, 0), 
                                 new VertexElementProperties(24, VertexElementFormat.Vector2, VertexElementUsage.BlendWeight, 0),
                                 new VertexElementProperties(32, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0), 
                                 new VertexElementProperties(44, VertexElementFormat.Vector3, VertexElementUsage.Tangent, 0),
                                 new VertexElementProperties(56, VertexElementFormat.Vector3, VertexElementUsage.Binormal, 0));
                }
                else
                {
                    // This is the same layout as the tangent-space branch without its last two
                    // elements. Normal still ends the vertex at offset 32 + 12 = 44.
                    vbFormat = new VertexBufferFormat(
                                 new VertexElementProperties(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                                 new VertexElementProperties(12, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                                 new VertexElementProperties(20, VertexElementFormat.Byte4, VertexElementUsage.BlendIndices, 0),
                                 new VertexElementProperties(24, VertexElementFormat.Vector2, VertexElementUsage.BlendWeight, 0),
                                 new VertexElementProperties(32, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0));
                }

                int vertexCount = mesh.VertexCount;

                // Runs exactly once, matching the sub-mesh count of 1 written above, so each mesh
                // holds a single sub-mesh starting at vertex 0 and using vertex buffer 0.
                for (var j = 0; j < 1; j++)
                {
                    /////////////////////////////////////////////////////////////////////////////////////////////////
                    // Write the Mesh.
                    /////////////////////////////////////////////////////////////////////////////////////////////////
                    // Write the Start vertex index used to invoke the DrawIndexPrimitive.
                    writer.Write(0);

                    // Write the number of vertices.
                    writer.Write(mesh.VertexCount);

                    // Write the index of the source vertex buffer.
                    writer.Write(0);

                    // Write the number of triangles.
                    writer.Write(mesh.Indices.Count / 3);

                    /////////////////////////////////////////////////////////////////////////////////////////////////
                    // Write the Vertex Buffers of the Mesh.
                    /////////////////////////////////////////////////////////////////////////////////////////////////
                    // Write the stride of the vertex buffer
                    writer.Write(vbFormat.Stride);

                    // Write the Vertex Elements
                    writer.Write(vbFormat.VertexElements.Length);
                    // Each element is written as four values, its offset, format and usage as ints
                    // and then its usage index, in the same order as the layout above.
                    foreach (VertexElementProperties vertexElement in vbFormat.VertexElements)
                    {
                        writer.Write(vertexElement.Offset);
                        writer.Write((int)vertexElement.Format);
                        writer.Write((int)vertexElement.Usage);
                        writer.Write(vertexElement.UsageIndex);
                    }

                    // Write the Vertices.
                    writer.Write(mesh.VertexCount * vbFormat.Stride);

                    // Each lookup takes the first channel with the given usage. A missing channel
                    // leaves the variable null, and the null checks below handle that case.
                    VertexChannel position = mesh.Channels.Find((c) => { return c.Usage == VertexElementUsage.Position; });
                    VertexChannel texCoord = mesh.Channels.Find((c) => { return c.Usage == VertexElementUsage.TextureCoordinate; });
                    VertexChannel blendWeight = mesh.Channels.Find((c) => { return c.Usage == VertexElementUsage.BlendWeight; });
                    VertexChannel blendIndices = mesh.Channels.Find((c) => { return c.Usage == VertexElementUsage.BlendIndices; });
                    VertexChannel normals = mesh.Channels.Find((c) => { return c.Usage == VertexElementUsage.Normal; });

                    VertexChannel tangents = null;
                    VertexChannel binormals = null;

                    bool texCoordAvailable = texCoord != null;

                    // Tangent and binormal channels are only looked up when the layout declares
                    // them. Otherwise both stay null and nothing for them is written per vertex.
                    if (assetModel.GenerateTangentSpace)
                    {
                        if (mesh.Channels.Exists((c) => { return c.Usage == VertexElementUsage.Tangent; }))
                        {
                            tangents = mesh.Channels.Find((c) => { return c.Usage == VertexElementUsage.Tangent; });
                        }

                        if (mesh.Channels.Exists((c) => { return c.Usage == VertexElementUsage.Binormal; }))
                        {
                            binormals = mesh.Channels.Find((c) => { return c.Usage == VertexElementUsage.Binormal; });
                        }
                    }

                    // Each vertex is written field by field in layout order. Every branch writes
                    // the same number of bytes whether or not the channel exists, so vertex i
                    // always begins at i times the stride.
                    for (int vIdx = 0; vIdx < mesh.VertexCount; vIdx++)
                    {
                        writer.Write((Vector3)position[vIdx]);

                        // A zero Vector2 stands in for missing texture coordinates, keeping the 8
                        // bytes the layout reserves at offset 12.
                        if (texCoordAvailable)
                        {
                            writer.Write((Vector2)texCoord[vIdx]);
                        }
                        else
                        {
                            writer.Write(Vector2.Zero);
                        }

                        // Blend data is written only when both the indices and the weights exist.
                        // If either is missing, zero indices and zero weights are written
                        // together, so a half-present pair never misaligns the vertex.
                        if (blendIndices != null && blendWeight != null)
                        {
                            writer.Write((Byte4)blendIndices[vIdx]);
                            writer.Write((Vector2)blendWeight[vIdx]);
                        }
                        else
                        {
                            writer.Write(new Byte4());
                            writer.Write(Vector2.Zero);
                        }

                        // The normal sits at offset 32 in both layouts, right after the blend
                        // data.
                        writer.Write((Vector3)normals[vIdx]);

                        // This check repeats the one that chose the layout, so tangent and
                        // binormal bytes are written only when their elements were declared.
                        if (assetModel.GenerateTangentSpace)
                        {
                            // A missing tangent or binormal channel is filled with Vector3.Zero,
                            // still taking 12 bytes each, at offsets 44 and 56.
                            if (tangents != null)
                            {
                                writer.Write((Vector3)tangents[vIdx]);
                            }
                            else
                            {
                                writer.Write(Vector3.Zero);
                            }

                            if (binormals != null)
                            {
                                writer.Write((Vector3)binormals[vIdx]);
                            }
                            else
                            {
                                writer.Write(Vector3.Zero);
                            }
                        }
                    }

                    // Write the indices.
                    writer.Write(mesh.Indices.Count);
                    // The index count is written before the indices. Each index is then written
                    // one at a time, in order.
                    for (int iIdx = 0; iIdx < mesh.Indices.Count; iIdx++)
                    {
                        writer.Write(mesh.Indices[iIdx]);
                    }
                }
            }
            TimeSpan span = DateTime.Now - start;
        }
    }
}
