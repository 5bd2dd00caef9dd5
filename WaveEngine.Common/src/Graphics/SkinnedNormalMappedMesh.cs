using WaveEngine.Common.Math;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Describes a skinned normal mapped <see cref="Mesh"/> type.
    /// </summary>
    public class SkinnedNormalMappedMesh : Mesh
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SkinnedNormalMappedMesh"/> class.
        /// </summary>
        /// <param name="vertexOffset">
        /// Offset where start the vertux array in the <see cref="Mesh"/>
        /// </param>
        /// <param name="numVertices">
        /// Numbers of vertex in the <see cref="Mesh"/>
        /// </param>
        /// <param name="startIndex">
        /// Start index in the <see cref="Mesh"/>.
        /// </param>
        /// <param name="primitiveCount">
        /// Numbers of primitive in the <see cref="Mesh"/>.
        /// </param>
        /// <param name="vertexBuffer">
        /// Array of <see cref="SkinnedVertexBuffer"/>
        /// </param>
        /// <param name="indexBuffer">
        /// Array of <see cref="IndexBuffer"/>
        /// </param>
        /// <param name="primitiveType">
        /// Primitive type.
        /// </param>
        public SkinnedNormalMappedMesh(
            int vertexOffset,
            int numVertices, 
            int startIndex, 
            int primitiveCount, 
            SkinnedVertexBuffer vertexBuffer, 
            IndexBuffer indexBuffer, 
            PrimitiveType primitiveType) :
            base(vertexOffset, numVertices, startIndex, primitiveCount, vertexBuffer, indexBuffer, primitiveType, 0)
        {
        }

        /// <summary>
        /// Sets the bone matrices for skinning.
        /// </summary>
        /// <param name="bones">
        /// Bone matrices for skinning.
        /// </param>
        /// <param name="skinNormals">
        /// Skinn normals flag.
        /// </param>
        public void SetBones(Matrix[] bones, bool skinNormals)
        {
            (this.VertexBuffer as SkinnedVertexBuffer).SkinVertices(bones, skinNormals);
        }
    }
}
