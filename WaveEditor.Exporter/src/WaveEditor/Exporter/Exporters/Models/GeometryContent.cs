#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Assimp;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEditor.Exporter.Utils;
using Matrix = WaveEngine.Common.Math.Matrix;
using Vector2 = WaveEngine.Common.Math.Vector2;
using Vector3 = WaveEngine.Common.Math.Vector3;
using Vector4 = WaveEngine.Common.Math.Vector4;
#endregion

namespace WaveEditor.Exporter.Exporters.Models
{
    /// <summary>
    /// <see cref="NodeContent"/> that represents geometry e.g. as a sub-mesh of a complete mesh.
    /// </summary>
    internal class GeometryContent : NodeContent
    {
        /// <summary>
        /// Bone weights at or below 0.1 are zeroed before the first two are renormalised.
        /// </summary>
        private const float Threshold = 0.1f;
        private Matrix globalTransform;

        /// <summary>
        /// Gets or sets the index of the material.
        /// </summary>
        /// <value>The index of the material.</value>
        public int MaterialIndex { get; set; }

        /// <summary>
        /// Gets the number of vertices in this geometry.
        /// </summary>
        public int VertexCount { get; private set; }

        /// <summary>
        /// Gets the number of faces in this geometry.
        /// </summary>
        /// <value>The number of faces in this geometry.</value>
        public int FaceCount { get; private set; }

        /// <summary>
        /// The indices that define triangles of the geometry.
        /// This overrides PositionIndices.
        /// </summary>
        public List<ushort> Indices { get; set; }

        /// <summary>
        /// Gets the vertex channel collection.
        /// </summary>
        public List<VertexChannel> Channels { get; set; }
        

        /// <summary>
        /// Initializes a new instance of the <see cref="GeometryContent"/> class.
        /// </summary>
        /// <param name="parentNode">The AssImp parent node of the geometry.</param>
        /// <param name="mesh">The AssImp mesh of the geometry.</param>
        public GeometryContent(Assimp.Node parentNode, Assimp.Mesh mesh)
        {
            this.Channels = new List<VertexChannel>();
            this.globalTransform = Matrix.Identity;

            if (mesh.HasFaces)
            {
                this.FaceCount = mesh.FaceCount;
                this.Indices = this.CreateIndices(mesh.Faces);
            }

            if (mesh.HasVertices)
            {
                this.VertexCount = mesh.VertexCount;
                this.Channels.Add(this.CreatePositionsChannel(mesh.Vertices));
            }

            if (mesh.HasNormals)
            {
                this.Channels.Add(this.CreateNormalsChannel(mesh.Normals));
            }

            if (mesh.HasTangentBasis)
            {
                this.Channels.Add(this.CreateBinormalsChannel(mesh.BiTangents));
                this.Channels.Add(this.CreateTangentsChannel(mesh.Tangents));
            }

            if (mesh.TextureCoordinateChannelCount > 0)
            {
                for (int i = 0; i < mesh.TextureCoordinateChannelCount; i++)
                {
                    this.Channels.Add(this.CreateTexCoordsChannel(mesh.TextureCoordinateChannels[i], i));
                }
            }

            if (mesh.VertexColorChannelCount > 0)
            {
                for (int i = 0; i < mesh.VertexColorChannelCount; i++)
                {
                    this.Channels.Add(this.CreateVertexColorChannel(mesh.VertexColorChannels[i], i));
                }
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="GeometryContent"/> class.
        /// </summary>
        /// <param name="flattenedSkeleton">The flattened skeleton of the skinned mesh.</param>
        /// <param name="mesh">The AssImp mesh of the geometry.</param>
        /// <param name="parent">The parent node of the geometry.</param>
        public GeometryContent(List<Assimp.Node> flattenedSkeleton, Assimp.Mesh mesh, NodeContent parent)
        {
            this.Channels = new List<VertexChannel>();
            this.Parent = parent;

            if (string.IsNullOrEmpty(mesh.Name))
            {
                this.Name = parent.Name;
            }
            else
            {
                this.Name = mesh.Name;
            }

            this.MaterialIndex = mesh.MaterialIndex;
            this.globalTransform = Matrix.Identity;
            
            // The mesh has a global transform but the vertices are in the local space
            // so first we have to calculate the global position transform that will 
            // be applied.
            NodeContent node = Parent;
            // Walks up to the root, post-multiplying each ancestor's transform. For parent P under
            // root R the result is P * R, which applies to row vectors. The position and normal
            // channels are created after this so they are baked into world space.
            while (node != null)
            {
                this.globalTransform = this.globalTransform * node.Transform;
                node = node.Parent;
            }

            // Fill vertex channels
            if (mesh.HasFaces)
            {
                this.FaceCount = mesh.FaceCount;
                this.Indices = this.CreateIndices(mesh.Faces);
            }

            if (mesh.HasVertices)
            {
                this.VertexCount = mesh.VertexCount;
                this.Channels.Add(this.CreatePositionsChannel(mesh.Vertices));
            }

            if (mesh.HasNormals)
            {
                this.Channels.Add(this.CreateNormalsChannel(mesh.Normals));
            }

            if (mesh.HasTangentBasis)
            {
                this.Channels.Add(this.CreateBinormalsChannel(mesh.BiTangents));
                this.Channels.Add(this.CreateTangentsChannel(mesh.Tangents));
            }

            if (mesh.TextureCoordinateChannelCount > 0)
            {
                for (int i = 0; i < mesh.TextureCoordinateChannelCount; i++)
                {
                    this.Channels.Add(
                        this.CreateTexCoordsChannel(mesh.TextureCoordinateChannels[i], i));
                }
            }

            if (mesh.HasBones)
            {
                // Create the blend channels (skeleton necessary to create them)
                var blendChannel = new VertexChannelGeneric<Byte4>(
                    "BlendIndices",
                    VertexElementUsage.BlendIndices,
                    0);
                var blendWeightChannel = new VertexChannelGeneric<Vector2>(
                    "BlendWeights",
                    VertexElementUsage.BlendWeight,
                    0);

                // Since AssImp weights each bone individually, first we have to de-project the data
                // to build the per-vertex information.
                var dictOfBoneWeights = new Dictionary<int, List<KeyValuePair<int, float>>>();

                foreach (Assimp.Bone bone in mesh.Bones)
                {
                    int boneIdx = 0;
                    // When no bone name matches, boneIdx ends at flattenedSkeleton.Count.
                    for (; boneIdx < flattenedSkeleton.Count; boneIdx++)
                    {
                        if (flattenedSkeleton[boneIdx].Name.Equals(
                                bone.Name,
                                System.StringComparison.CurrentCulture))
                        {
                            break;
                        }
                    }

                    if (bone.HasVertexWeights)
                    {
                        foreach (Assimp.VertexWeight weight in bone.VertexWeights)
                        {
                            if (!dictOfBoneWeights.ContainsKey(weight.VertexID))
                            {
                                dictOfBoneWeights[weight.VertexID] =
                                    new List<KeyValuePair<int, float>>();
                            }

                            KeyValuePair<int, float> boneWeight =
                                new KeyValuePair<int, float>(boneIdx, weight.Weight);

                            dictOfBoneWeights[weight.VertexID].Add(boneWeight);
                        }
                    }
                }

                // Once we have the per-vertex information sorted, create the blend channels
                var sortedVertexWeights = Enumerable.Range(0, mesh.VertexCount)
                    .Select(v => dictOfBoneWeights.ContainsKey(v) ? dictOfBoneWeights[v] : new List<KeyValuePair<int, float>>())
                    .ToList();
                var indices = new byte[4];
                var weights = new float[4];
                foreach (var influences in sortedVertexWeights)
                {
                    int j = 0;
                    indices[0] = indices[1] = indices[2] = indices[3] = 0;
                    weights[0] = weights[1] = weights[2] = weights[3] = 0;
                    foreach (var pair in influences.OrderByDescending(p => p.Value))
                    {
                        // Keeps at most four influences, strongest first.
                        if (j > 3)
                        {
                            break;
                        }
                        // The byte cast keeps only the low 8 bits of the index, so bone index 256
                        // becomes 0.
                        indices[j] = (byte)pair.Key;
                        weights[j] = (pair.Value > Threshold) ? pair.Value : 0;
                        j++;
                    }

                    blendChannel.Add(new Byte4(indices[0], indices[1], indices[2], indices[3]));
                    var blendWeight = new Vector2(weights[0], weights[1]);
                    // Only two weights are stored, normalised to sum to 1. For example, 0.6 and
                    // 0.2 become 0.75 and 0.25. If both are zero, they are left as zero.
                    if (weights[0] + weights[1] > 0)
                    {
                        blendWeight /= (weights[0] + weights[1]); // The remaining weights are not saved
                    }
                    blendWeightChannel.Add(blendWeight);
                }

                this.Channels.Add(blendChannel);
                this.Channels.Add(blendWeightChannel);
            }
        }

        #region Create Channels
        private VertexChannelGeneric<Vector3> CreatePositionsChannel(List<Vector3D> vertices)
        {
            VertexChannelGeneric<Vector3> channel = new VertexChannelGeneric<Vector3>(
                "Position",
                VertexElementUsage.Position,
                0);

            foreach (var item in vertices)
            {
                Vector3 position = item.ToWaveVector3();
                position = Vector3.Transform(position, this.globalTransform);
                channel.Add(position);
            }

            return channel;
        }

        private VertexChannelGeneric<Vector3> CreateNormalsChannel(List<Vector3D> normals)
        {
            VertexChannelGeneric<Vector3> channel = new VertexChannelGeneric<Vector3>(
                "Normal",
                VertexElementUsage.Normal,
                0);

            foreach (var item in normals)
            {
                Vector3 normal = item.ToWaveVector3();
                // TransformNormal ignores translation, so only the rotation and scale of the
                // global transform apply.
                normal = Vector3.TransformNormal(normal, this.globalTransform);
                channel.Add(normal);
            }

            return channel;
        }

        private VertexChannelGeneric<Vector3> CreateBinormalsChannel(List<Vector3D> binormals)
        {
            VertexChannelGeneric<Vector3> channel = new VertexChannelGeneric<Vector3>(
                "Binormal",
                VertexElementUsage.Binormal,
                0);

            foreach (var item in binormals)
            {
                // The bitangent is negated before it is transformed.
                Vector3 binormal = -item.ToWaveVector3();
                binormal = Vector3.TransformNormal(binormal, this.globalTransform);
                channel.Add(binormal);
            }

            return channel;
        }

        private VertexChannelGeneric<Vector3> CreateTangentsChannel(List<Vector3D> tangents)
        {
            VertexChannelGeneric<Vector3> channel = new VertexChannelGeneric<Vector3>(
                "Tangent",
                VertexElementUsage.Tangent,
                0);

            foreach (var item in tangents)
            {
                Vector3 tangent = item.ToWaveVector3();
                tangent = Vector3.TransformNormal(tangent, this.globalTransform);
                channel.Add(tangent);
            }

            return channel;
        }

        private VertexChannelGeneric<Vector2> CreateTexCoordsChannel(List<Vector3D> texCoords, int index)
        {
            VertexChannelGeneric<Vector2> channel = new VertexChannelGeneric<Vector2>(
                "TexCoord",
                VertexElementUsage.TextureCoordinate,
                index);

            foreach (var item in texCoords)
            {
                // Only the first two components of each texture coordinate are kept.
                channel.Add(item.ToWaveVector2());
            }

            return channel;
        }

        private VertexChannelGeneric<Vector4> CreateVertexColorChannel(List<Color4D> vertexColors, int index)
        {
            VertexChannelGeneric<Vector4> channel = new VertexChannelGeneric<Vector4>(
                "Color",
                VertexElementUsage.Color,
                index);

            foreach (var item in vertexColors)
            {
                channel.Add(item.ToWaveVector4());
            }

            return channel;
        }
        
        #endregion

        private List<ushort> CreateIndices(List<Assimp.Face> faces)
        {
            List<ushort> indices = new List<ushort>();

            foreach (Assimp.Face face in faces)
            {
                // A face with fewer than three indices is taken to have two, so a one-index point
                // face would throw. Faces with more than three indices keep only their first
                // triangle.
                if (face.Indices.Count < 3)
                {
                    // Lines
                    indices.Add((ushort)face.Indices[0]);
                    indices.Add((ushort)face.Indices[1]);
                    indices.Add((ushort)face.Indices[0]); // Due we actually don't draw lines, to ensure that amount of vertices is a multiple of 3, we add a third point
                }
                else
                {
                    // Triangles
                    indices.Add((ushort)face.Indices[0]);
                    indices.Add((ushort)face.Indices[1]);
                    indices.Add((ushort)face.Indices[2]);
                }
            }
            
            return indices;
        }
    }
}
