/*
 * Holds a drawable range of a vertex buffer and an index buffer, and converts meshes to and from a
 * binary stream. WriteMesh writes the mesh type, the bounding box and an eight-integer header of
 * counts, offsets, material and primitive type. It then writes the vertex buffer, the index list
 * and, for skinned meshes, one vertex buffer per morph target slot. ReadMesh reads the same layout
 * in the same order, checks each count against the bytes present and against the buffer it
 * indexes, and builds either a Mesh or a SkinnedMesh from the stored type. The two private helpers
 * share one vertex buffer layout: an element table, a vertex count, a byte size and the raw bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Mesh
    /// </summary>
    public class Mesh
    {
        /// <summary>
        /// The vertex buffer
        /// </summary>
        public VertexBuffer VertexBuffer;

        /// <summary>
        /// The index buffer
        /// </summary>
        public IndexBuffer IndexBuffer;

        /// <summary>
        /// The vertex offset
        /// </summary>
        public int VertexOffset;

        /// <summary>
        /// The number of used vertices
        /// </summary>
        public int NumVertices;
        
        /// <summary>
        /// The index offset
        /// </summary>
        public int IndexOffset;

        /// <summary>
        /// The number of primitives
        /// </summary>
        public int NumPrimitives;

        /// <summary>
        /// The type of the primitive
        /// </summary>
        public PrimitiveType PrimitiveType;

        /// <summary>
        /// The name
        /// </summary>
        public string Name;

        /// <summary>
        /// The bounding box
        /// </summary>
        public BoundingBox? BoundingBox;

        /// <summary>
        /// Disable batch
        /// </summary>
        public bool DisableBatch;

        /// <summary>
        /// The Z-Order
        /// </summary>
        public float ZOrder;

        /// <summary>
        /// The material id
        /// </summary>
        public int MaterialIndex;

        /// <summary>
        /// WriteMesh writes this value first and ReadMesh uses it to pick the class to build.
        /// Subclasses override it, so a SkinnedMesh reports SkinnedMesh here.
        /// </summary>
        public virtual MeshType MeshType
        {
            get
            {
                return Graphics.MeshType.StaticMesh;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Mesh" /> class.
        /// </summary>
        /// <param name="vertexBuffer">The vertex buffer.</param>
        /// <param name="indexBuffer">The index buffer.</param>
        /// <param name="primitiveType">Type of the primitive.</param>
        /// <exception cref="System.ArgumentNullException">vertexBuffer</exception>
        public Mesh(VertexBuffer vertexBuffer, IndexBuffer indexBuffer, PrimitiveType primitiveType)
        {
            if (vertexBuffer == null)
            {
                throw new ArgumentNullException("vertexBuffer");
            }

            if (indexBuffer == null)
            {
                throw new ArgumentNullException("indexBuffer");
            }

            // Covers the whole of both buffers: the offsets start at zero and the counts come from
            // the buffers, which is why both are checked for null first.
            this.VertexOffset = 0;
            this.NumVertices = vertexBuffer.VertexCount;
            this.IndexOffset = 0;
            // The index buffer derives the primitive count from the given primitive type.
            this.NumPrimitives = indexBuffer.GetElementCount(primitiveType);

            this.VertexBuffer = vertexBuffer;
            this.IndexBuffer = indexBuffer;
            this.PrimitiveType = primitiveType;
            this.DisableBatch = false;
            this.ZOrder = 0;
            this.MaterialIndex = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Mesh" /> class.
        /// </summary>
        /// <param name="vertexOffset">The vertex offset.</param>
        /// <param name="numVertices">The number vertices.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="primitiveCount">The primitive count.</param>
        /// <param name="vertexBuffer">The vertex buffer.</param>
        /// <param name="indexBuffer">The index buffer.</param>
        /// <param name="primitiveType">Type of the primitive.</param>
        /// <param name="materialID">The material ID.</param>
        public Mesh(int vertexOffset, int numVertices, int startIndex, int primitiveCount, VertexBuffer vertexBuffer, IndexBuffer indexBuffer, PrimitiveType primitiveType, int materialID = 0)
        {
            // Uses the given sub-range as is. ReadMesh checks the vertex range against the buffer
            // before it calls this constructor.
            this.VertexOffset = vertexOffset;
            this.NumVertices = numVertices;
            this.IndexOffset = startIndex;
            this.NumPrimitives = primitiveCount;

            this.VertexBuffer = vertexBuffer;
            this.IndexBuffer = indexBuffer;
            this.PrimitiveType = primitiveType;
            this.DisableBatch = false;
            this.ZOrder = 0;

            this.MaterialIndex = materialID;
        }

        /// <summary>
        /// Requires BoundingBox to be set: reading Value of an empty nullable throws
        /// InvalidOperationException after the type has already been written. The field order here
        /// must match the reads in ReadMesh exactly, because the format carries no field names.
        /// </summary>
        public static void WriteMesh(Mesh mesh, BinaryWriter writer)
        {
            writer.Write((int)mesh.MeshType);
            writer.Write(mesh.BoundingBox.Value.Min);
            writer.Write(mesh.BoundingBox.Value.Max);
            // These eight integers form the fixed 32-byte header that ReadMesh reads in one block.
            // The buffers' full vertex and index counts are stored beside the used range.
            writer.Write(mesh.NumVertices);
            writer.Write(mesh.VertexOffset);
            writer.Write(mesh.VertexBuffer.VertexCount);
            writer.Write(mesh.NumPrimitives);
            writer.Write(mesh.IndexOffset);
            writer.Write(mesh.IndexBuffer.IndexCount);
            writer.Write(mesh.MaterialIndex);
            writer.Write((int)mesh.PrimitiveType);
            WriteVertexBuffer(mesh.VertexBuffer, writer);
            // The index count is written again just before the index values, and ReadMesh uses
            // this copy to size the index data.
            writer.Write(mesh.IndexBuffer.IndexCount);
            for (int i = 0; i < mesh.IndexBuffer.IndexCount; i++)
            {
                writer.Write(mesh.IndexBuffer.Data[i]);
            }

            // Morph target data follows only for skinned meshes. A null slot array is written as a
            // count of zero, which ReadMesh reads back as null slots.
            if (mesh.MeshType == MeshType.SkinnedMesh)
            {
                SkinnedMesh sMesh = mesh as SkinnedMesh;
                if (sMesh.MorphTargetSlots != null)
                {
                    writer.Write(sMesh.MorphTargetSlots.Length);
                    for (int j = 0; j < sMesh.MorphTargetSlots.Length; j++)
                    {
                        var mt = sMesh.MorphTargetSlots[j];
                        WriteVertexBuffer(mt.VertexBuffer, writer);
                    }
                }
                else
                {
                    writer.Write(0);
                }
            }
        }

        /// <summary>
        /// Each element takes four integers (16 bytes), matching the record size ReadVertexBuffer
        /// expects. The raw vertex bytes are then copied straight from the buffer's unmanaged
        /// memory, DataSize bytes starting at Data.
        /// </summary>
        private static unsafe void WriteVertexBuffer(VertexBuffer vertexBuffer, BinaryWriter writer)
        {
            VertexBufferFormat format = vertexBuffer.VertexBufferFormat;
            writer.Write(format.VertexElements.Length);
            foreach (var ve in format.VertexElements)
            {
                writer.Write(ve.Offset);
                writer.Write((int)ve.Format);
                writer.Write((int)ve.Usage);
                writer.Write(ve.UsageIndex);
            }

            writer.Write(vertexBuffer.VertexCount);
            writer.Write(vertexBuffer.DataSize);
            using (var vbStream = new UnmanagedMemoryStream((byte*)vertexBuffer.Data.ToPointer(), vertexBuffer.DataSize))
            {
                vbStream.CopyTo(writer.BaseStream);
            }
        }

        /// <summary>
        /// Reads a mesh in the layout WriteMesh produces. Throws InvalidDataException when a count
        /// is negative, would overflow, runs past the end of the stream or exceeds the vertex
        /// buffer.
        /// </summary>
        public static Mesh ReadMesh(BinaryReader reader)
        {
            MeshType meshType = (MeshType)reader.ReadInt32();

            // Bounding box
            BoundingBox bb = default(BoundingBox);
            bb.Min = reader.ReadVector3();
            bb.Max = reader.ReadVector3();

            // Mesh
            byte[] indexInfo = reader.ReadBytes(8 * 4);

            // Decodes the header fields in the order WriteMesh wrote them, each at a 4-byte step.
            int numVertices = BitConverter.ToInt32(indexInfo, 0 * 4);
            int vertexOffset = BitConverter.ToInt32(indexInfo, 1 * 4);
            int nVertices = BitConverter.ToInt32(indexInfo, 2 * 4);
            int primitiveCount = BitConverter.ToInt32(indexInfo, 3 * 4);
            int startIndex = BitConverter.ToInt32(indexInfo, 4 * 4);
            int nIndices = BitConverter.ToInt32(indexInfo, 5 * 4);
            int materialID = BitConverter.ToInt32(indexInfo, 6 * 4);
            PrimitiveType primitiveType = (PrimitiveType)BitConverter.ToInt32(indexInfo, 7 * 4);

            // Buffers
            VertexBuffer vertexBuffer = ReadVertexBuffer(reader, meshType == MeshType.SkinnedMesh);
            // The used range must lie inside the buffer. The sum is taken as a long so a large
            // offset cannot wrap past int.MaxValue. Example: offset 10 with 20 vertices needs a
            // buffer of at least 30 vertices.
            if (vertexOffset < 0 || numVertices < 0 || (long)vertexOffset + numVertices > vertexBuffer.VertexCount)
            {
                throw new InvalidDataException("Mesh vertex range exceeds the vertex buffer");
            }

            int nIndexValues = reader.ReadInt32();
            // The upper bound keeps nIndexValues * 2 from overflowing an int, since each index is
            // read as two bytes.
            if (nIndexValues < 0 || nIndexValues > int.MaxValue / 2)
            {
                throw new InvalidDataException("Invalid index count");
            }

            byte[] indexValues = reader.ReadBytes(nIndexValues * 2);
            // ReadBytes returns fewer bytes at the end of the stream rather than throwing, so the
            // length is compared.
            if (indexValues.Length != nIndexValues * 2)
            {
                throw new InvalidDataException("Unexpected end of index data");
            }
            // For triangle lists, a trailing partial triangle is dropped only after all its bytes
            // have been consumed, so the stream stays aligned. Example: 10 indices become 9.
            if (primitiveType == PrimitiveType.TriangleList)
            {
                nIndexValues = (nIndexValues / 3) * 3;
            }

            ushort[] indices = new ushort[nIndexValues];
            for (int i = 0; i < nIndexValues; i++)
            {
                // Each index is an unsigned 16-bit value at byte offset i * 2.
                indices[i] = BitConverter.ToUInt16(indexValues, i * 2);
            }

            IndexBuffer indexBuffer = new IndexBuffer(indices);
            Mesh m;
            switch (meshType)
            {
                case MeshType.SkinnedMesh:
                    // The slot count follows the index data; zero or a negative count leaves the
                    // slots null. Morph buffers are read as plain vertex buffers, while the main
                    // buffer is read as skinned.
                    int nTargetSlots = reader.ReadInt32();
                    MorphTargetSlot[] morphTargetSlots = null;
                    if (nTargetSlots > 0)
                    {
                        morphTargetSlots = new MorphTargetSlot[nTargetSlots];
                        for (int i = 0; i < nTargetSlots; i++)
                        {
                            morphTargetSlots[i].VertexBuffer = ReadVertexBuffer(reader, false);
                        }
                    }

                    // The cast succeeds because ReadVertexBuffer was told the mesh is skinned and
                    // so built a SkinnedVertexBuffer. The SkinnedMesh constructor then checks each
                    // morph slot against that buffer.
                    m = new SkinnedMesh(
                    vertexOffset,
                    numVertices,
                    startIndex,
                    primitiveCount,
                    vertexBuffer as SkinnedVertexBuffer,
                    indexBuffer,
                    primitiveType,
                    materialID,
                    morphTargetSlots);
                    break;
                case MeshType.StaticMesh:
                // Unknown type values fall back to a static mesh.
                default:
                    m = new Mesh(vertexOffset, numVertices, startIndex, primitiveCount, vertexBuffer, indexBuffer, primitiveType, materialID);
                    break;
            }

            // The bounding box is set after construction because no constructor takes one.
            m.BoundingBox = bb;
            return m;
        }

        /// <summary>
        /// Reads one vertex buffer: the element table, the vertex count, the data size and the raw
        /// bytes. isSkinned chooses a SkinnedVertexBuffer, which SkinnedMesh requires, instead of a
        /// plain VertexBuffer.
        /// </summary>
        private static VertexBuffer ReadVertexBuffer(BinaryReader reader, bool isSkinned)
        {
            int count = reader.ReadInt32();
            // The bound keeps count * 16, the table size in bytes, from overflowing an int.
            if (count < 0 || count > int.MaxValue / 16)
            {
                throw new InvalidDataException("Invalid vertex element count");
            }

            VertexElementProperties[] ves = new VertexElementProperties[count];
            byte[] vesData = reader.ReadBytes(count * 4 * 4);
            if (vesData.Length != count * 16)
            {
                throw new InvalidDataException("Unexpected end of vertex element data");
            }
            for (int i = 0; i < count; i++)
            {
                // The element is copied out, filled and stored back, so the array holds the
                // decoded values.
                VertexElementProperties ve = ves[i];
                ve.Offset = BitConverter.ToInt32(vesData, i * 16);
                ve.Format = (VertexElementFormat)BitConverter.ToInt32(vesData, 4 + i * 16);
                ve.Usage = (VertexElementUsage)BitConverter.ToInt32(vesData, 8 + i * 16);
                ve.UsageIndex = BitConverter.ToInt32(vesData, 12 + i * 16);

                ves[i] = ve;
            }

            VertexBufferFormat format = new VertexBufferFormat(ves);
            foreach (var ve in ves)
            {
                // Every element offset must fall within one vertex, that is, below the stride the
                // format computes from the elements.
                if (ve.Offset < 0 || ve.Offset >= format.Stride)
                {
                    throw new InvalidDataException("Vertex element offset exceeds the vertex stride");
                }
            }

            int vertexCount = reader.ReadInt32();
            int dataSize = reader.ReadInt32();
            // The data must hold at least vertexCount full vertices, computed as a long to avoid
            // overflow; extra bytes are allowed. Example: a stride of 32 with 100 vertices needs
            // at least 3200 bytes.
            if (vertexCount < 0 || dataSize < 0 || (long)vertexCount * format.Stride > dataSize)
            {
                throw new InvalidDataException("Vertex data size does not match the vertex count");
            }

            byte[] vertexBufferData = reader.ReadBytes(dataSize);
            if (vertexBufferData.Length != dataSize)
            {
                throw new InvalidDataException("Unexpected end of vertex data");
            }
            VertexBuffer vertexBuffer;
            if (isSkinned)
            {
                vertexBuffer = new SkinnedVertexBuffer(format);
            }
            else
            {
                vertexBuffer = new VertexBuffer(format);
            }

            // Only vertexCount vertices are passed on with the data array.
            vertexBuffer.SetData(vertexBufferData, vertexCount);

            return vertexBuffer;
        }
    }
}
