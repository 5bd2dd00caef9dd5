/*
 * Extends Mesh with a skinned vertex buffer and optional morph target slots, and drives skinning
 * of that buffer. Both constructors let Mesh set up the ranges first and then check every morph
 * slot against the vertex buffer, so an incompatible slot fails at construction. SetBones pins the
 * bone matrices and passes them, with the slots and morph weights, to the skinned vertex buffer,
 * which does the vertex work. Clone builds a new mesh whose skinned buffer is created from this
 * one and which shares the morph slots.
 */
using System;
using System.IO;
using WaveEngine.Common.Graphics.VertexFormats;
using WaveEngine.Common.Math;
using WaveEngine.Common.Shared.Graphics;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Mesh
    /// </summary>
    public class SkinnedMesh : Mesh
    {
        /// <summary>
        /// Set once by the constructors; null means the mesh has no morph targets.
        /// </summary>
        private MorphTargetSlot[] morphTargetSlots;

        /// <summary>
        /// Gets the type of the mesh.
        /// </summary>
        public override MeshType MeshType
        {
            get
            {
                // Reporting this type makes WriteMesh emit morph data and makes ReadMesh rebuild
                // this class.
                return Graphics.MeshType.SkinnedMesh;
            }
        }

        /// <summary>
        /// Gets the morph targets reference data.
        /// </summary>
        /// <value>The morf targets reference data.</value>
        public MorphTargetSlot[] MorphTargetSlots
        {
            get
            {
                return this.morphTargetSlots;
            }
        }

        /// <summary>
        /// Gets the skinned vertex buffer.
        /// </summary>
        public SkinnedVertexBuffer SkinnedVertexBuffer
        {
            get
            {
                // Returns null if the public VertexBuffer field has since been set to a buffer of
                // another type.
                return this.VertexBuffer as SkinnedVertexBuffer;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SkinnedMesh" /> class.
        /// </summary>
        /// <param name="vertexOffset">The vertex offset.</param>
        /// <param name="numVertices">The number vertices.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="primitiveCount">The primitive count.</param>
        /// <param name="vertexBuffer">The vertex buffer.</param>
        /// <param name="indexBuffer">The index buffer.</param>
        /// <param name="primitiveType">Type of the primitive.</param>
        /// <param name="materialID">The material ID.</param>
        /// <param name="morphTargetSlots">The morp targets reference data.</param>
        public SkinnedMesh(int vertexOffset, int numVertices, int startIndex, int primitiveCount, SkinnedVertexBuffer vertexBuffer, IndexBuffer indexBuffer, PrimitiveType primitiveType, int materialID, MorphTargetSlot[] morphTargetSlots = null)
            : base(vertexOffset, numVertices, startIndex, primitiveCount, vertexBuffer, indexBuffer, primitiveType, materialID)
        {
            // Assigned after the base constructor has set VertexBuffer, which the coherence check
            // needs.
            this.morphTargetSlots = morphTargetSlots;
            this.CheckMorphCoherence();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SkinnedMesh"/> class.
        /// </summary>
        /// <param name="vertexBuffer">The vertex buffer.</param>
        /// <param name="indexBuffer">The index buffer.</param>
        /// <param name="primitiveType">Type of the primitive.</param>
        /// <param name="morphTargetSlots">The morp targets reference data.</param>
        public SkinnedMesh(SkinnedVertexBuffer vertexBuffer, IndexBuffer indexBuffer, PrimitiveType primitiveType, MorphTargetSlot[] morphTargetSlots = null)
            : base(vertexBuffer, indexBuffer, primitiveType)
        {
            this.morphTargetSlots = morphTargetSlots;
            this.CheckMorphCoherence();
        }

        public void SetMorphTargetWeights(float[] weights, bool morphNormals, bool morphTangentSpace)
        {
        }

        /// <summary>
        /// A non-null bones array must hold at least one matrix, because its first element is
        /// pinned. The pointer is valid only inside the fixed block, which spans the skinning call.
        /// </summary>
        public unsafe void SetBones(Matrix[] bones, SkinQuality skinQuality, float[] morphWeights, bool skinNormals, bool skinTangentSpace)
        {
            if (bones != null)
            {
                // Fixed bone matrices
                fixed (Matrix* bonesPtr = &bones[0])
                {
                    this.SkinnedVertexBuffer.SkinVertices(
                        bonesPtr,
                        skinQuality,
                        this.morphTargetSlots,
                        morphWeights,
                        skinNormals,
                        skinTangentSpace);
                }
            }
            else
            {
                // Without bones a null pointer is passed, but the morph slots and weights are
                // still passed through.
                this.SkinnedVertexBuffer.SkinVertices(
                    null,
                    skinQuality,
                    this.morphTargetSlots,
                    morphWeights,
                    skinNormals,
                    skinTangentSpace);
            }
        }

        /// <summary>
        /// The new vertex buffer is built from this mesh's buffer through the reference
        /// constructor, and the new index buffer from the same Data array. The morph slots are
        /// shared, the primitive type is set to TriangleList and the name is copied.
        /// </summary>
        public SkinnedMesh Clone()
        {
            SkinnedMesh mesh = this;
            SkinnedVertexBuffer newVertexBuffer = mesh.SkinnedVertexBuffer;
            SkinnedVertex[] newVertices = new SkinnedVertex[mesh.NumVertices];
            SkinnedVertexBuffer skinnedVertexBuffer = new SkinnedVertexBuffer(newVertexBuffer);
            IndexBuffer indexBuffer = new IndexBuffer(mesh.IndexBuffer.Data);
            SkinnedMesh skinnedMesh = new SkinnedMesh(mesh.VertexOffset, mesh.NumVertices, mesh.IndexOffset, mesh.NumPrimitives, skinnedVertexBuffer, indexBuffer, PrimitiveType.TriangleList, this.MaterialIndex, this.morphTargetSlots);
            skinnedMesh.Name = mesh.Name;
            return skinnedMesh;
        }

        /// <summary>
        /// Null or empty slots pass. Otherwise the first slot whose CheckCompatibility fails raises
        /// InvalidDataException naming its index.
        /// </summary>
        private void CheckMorphCoherence()
        {
            if (this.morphTargetSlots != null && this.morphTargetSlots.Length > 0)
            {
                for (int i = 0; i < morphTargetSlots.Length; ++i)
                {
                    var mt = morphTargetSlots[i];
                    if (!mt.CheckCompatibility(this.VertexBuffer))
                    {
                        throw new InvalidDataException(String.Format("Error in Morph Targets: TargetSlot #{0} is incompatible", i));
                    }
                }
            }
        }
    }
}
