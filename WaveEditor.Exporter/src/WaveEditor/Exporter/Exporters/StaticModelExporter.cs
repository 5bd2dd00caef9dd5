/*
 * Serializes an imported scene as a static model into a binary stream: a model bounding box, the
 * bone list and the material names, then the asset's node tree with the geometry matched to each
 * node. ProcessModel converts the scene into a content tree, flattens its skeleton and its
 * geometry, and writes the header sections. It then hands the asset's node list to
 * ProcessMeshNodes, which walks the nodes depth first and consumes the shared flattened geometry
 * list, so each geometry is written at most once. WriteMesh emits one mesh record with a single
 * part, an interleaved vertex buffer and a 16-bit index buffer, and any reader depends on the
 * exact order of these writes.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Assimp;
using Assimp.Configs;
using Node = WaveEngine.Framework.Models.Assets.NodeModel;
using Mesh = WaveEngine.Framework.Models.Assets.MeshModel;
using Material = WaveEngine.Framework.Models.Assets.ModelMaterialModel;
using Bone = WaveEngine.Common.Graphics.Bone;
using WaveEditor.Exporter.Exporters.Models;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Common;

namespace WaveEditor.Exporter.Exporters
{
    // this exporter exports meshes from a file and exports them as Meshes for a static Model.
    internal class StaticModelExporter : AModelExporter
    {
        public override string ExportType
        {
            get { return STATICMODELEXPORTTYPE; }
        }

        public override string ExportAssembly
        {
            get { return "WaveEngine.Components"; }
        }

        protected override void ProcessModel(Scene scene, BinaryWriter writer, ModelAssetModel assetModel)
        {
            var rootContent = this.ProcessScene(scene.RootNode, scene, true);

            var skeleton = MeshUtils.FindSkeleton(rootContent);
            var flatSkeleton = MeshUtils.FlattenSkeleton(skeleton);

            // Each bone's index is its position in the flattened list, and its parent index is
            // found by name, or -1 when it has no parent.
            var modelBones = MeshUtils.ConvertBones(flatSkeleton);

            var flatMeshes = new List<GeometryContent>();
            MeshUtils.FindGeometry(rootContent, flatMeshes);

            List<Material> materials = assetModel.Materials;

            // A placeholder root bone keeps the list non-empty, which WriteMesh relies on when it
            // falls back to modelBones[0].
            if (modelBones.Count == 0)
            {
                modelBones.Add(new Bone(0, -1, "Root", Matrix.Identity));
            }

            var bbox = GenerateBoundingBox(flatMeshes, null, true);

            writer.Write(bbox.Min);
            writer.Write(bbox.Max);
            // Each bone record is its index, its parent index, its name (empty when null) and its
            // local transform.
            writer.Write(modelBones.Count);
            for (int i = 0; i < modelBones.Count; i++)
            {
                writer.Write(modelBones[i].Index);
                writer.Write(modelBones[i].ParentIndex);
                writer.Write(modelBones[i].Name == null ? string.Empty : modelBones[i].Name);
                writer.Write(modelBones[i].LocalTransform);
            }

            // Only material names are written, and mesh records refer to them through
            // MaterialIndex.
            writer.Write(materials.Count);
            for (int i = 0; i < materials.Count; i++)
            {
                writer.Write(materials[i].Name);
            }

            var nodes = assetModel.Nodes;
            this.ProcessMeshNodes(ref writer, ref nodes, ref flatMeshes, ref assetModel, ref modelBones);
        }

        private void ProcessMeshNodes(ref BinaryWriter writer, ref List<Node> nodes, ref List<GeometryContent> flattenMeshes, ref ModelAssetModel assetModel, ref List<Bone> modelBones)
        {
            // Each level writes its node count, then for each node its mesh count, its meshes and
            // its children's section. A node with no meshes and two leaf children writes 0, then
            // 2, then two child records.
            writer.Write(nodes.Count);
            foreach (Node node in nodes)
            {
                var matchedMeshes = new List<GeometryContent>();
                foreach (Mesh meshModel in node.Meshes)
                {
                    // Meshes are matched by node name and material index. Each match is removed so
                    // that a second mesh with the same name and material picks up the next
                    // geometry. When there is no match nothing is written, and the mesh count
                    // written for this node only counts the matched meshes.
                    GeometryContent mesh = flattenMeshes.Where(m => m.Name == node.Name && m.MaterialIndex == meshModel.MaterialIndex).FirstOrDefault();
                    if (mesh != null)
                    {
                        flattenMeshes.Remove(mesh);
                        matchedMeshes.Add(mesh);
                    }
                }

                writer.Write(matchedMeshes.Count);
                for (int k = 0; k < matchedMeshes.Count; k++)
                {
                    GeometryContent mesh = matchedMeshes[k];
                    this.WriteMesh(ref writer, ref mesh, ref assetModel, ref modelBones);
                }

                // The same flattened list is passed down, so geometry matched at an upper level
                // cannot be matched again deeper in the tree.
                List<Node> childs = node.Children;
                this.ProcessMeshNodes(ref writer, ref childs, ref flattenMeshes, ref assetModel, ref modelBones);
            }
        }

        private void WriteMesh(ref BinaryWriter writer, ref GeometryContent mesh, ref ModelAssetModel assetModel, ref List<Bone> modelBones)
        {
            // The mesh is attached to the first bone whose name equals its parent node's name, or
            // to bone 0 when no name matches.
            Bone meshParentBone = modelBones[0];
            for (int i = 0; i < modelBones.Count; i++)
            {
                if (modelBones[i].Name.Equals(mesh.Parent.Name, System.StringComparison.InvariantCulture))
                {
                    meshParentBone = modelBones[i];
                    break;
                }
            }

            // Channel 0 is taken as the position channel because GeometryContent adds positions
            // before any other channel. Its count is the vertex count, and every other channel
            // must match it or the method throws.
            var positions = (VertexChannelGeneric<Vector3>)mesh.Channels[0];
            int vertexCount = positions.Count;
            for (int i = 0; i < mesh.Channels.Count; i++)
            {
                if (mesh.Channels[i].Count != vertexCount)
                {
                    throw new InvalidOperationException(string.Concat(new object[]
					{
						"Channel ",
						mesh.Channels[i].Name,
						" has a wrong number of elements: ",
						mesh.Channels[i].Count,
						" instead of ",
						vertexCount
					}));
                }
            }

            writer.Write(mesh.Name);
            writer.Write(mesh.MaterialIndex);

            var bbox = this.GenerateBoundingBox(mesh);
            writer.Write(bbox.Min);
            writer.Write(bbox.Max);

            writer.Write(meshParentBone.Index);
            // One part spans the whole mesh, starting at index 0 and vertex 0.
            writer.Write(1); // parts

            for (int j = 0; j < 1; j++)
            {
                // parts
                writer.Write(0); // startIndex
                writer.Write(positions.Count); // vertexCount
                writer.Write(0); // startVertex
                // This assumes a triangle list: 36 indices give 12 primitives. CreateIndices pads
                // each line to three indices, so the count stays divisible by 3.
                writer.Write(mesh.Indices.Count / 3); // primitiveCount

                // Tangent and binormal channels are left out of the format unless
                // GenerateTangentSpace is set. Each element's offset is the sum of the sizes of
                // the elements before it.
                VertexBufferFormat sourceFormat = MeshUtils.MeshFormatFromChannels(mesh.Channels, assetModel.GenerateTangentSpace);

                writer.Write(sourceFormat.Stride);
                writer.Write(sourceFormat.VertexElements.Length);
                foreach (var element in sourceFormat.VertexElements)
                {
                    writer.Write(element.Offset);
                    writer.Write((int)element.Format);
                    writer.Write((int)element.Usage);
                    writer.Write(element.UsageIndex);
                }

                // Write vertex buffer
                writer.Write(false); // write data
                // The vertex buffer size in bytes: for example, 100 vertices with a stride of 32
                // give 3200.
                writer.Write(positions.Count * sourceFormat.Stride);
                // The data is interleaved: for each vertex, one element from each channel in
                // channel order, which matches the element offsets.
                for (int i = 0; i < positions.Count; i++)
                {
                    foreach (var channel in mesh.Channels)
                    {
                        // This skip must mirror the filter in MeshFormatFromChannels, or the data
                        // would no longer line up with the declared format and stride.
                        if (!(!assetModel.GenerateTangentSpace && (channel.Usage == VertexElementUsage.Tangent || channel.Usage == VertexElementUsage.Binormal)))
                        {
                            object element = channel[i];
                            // Only Vector2, Vector3 and Vector4 elements are written; an element
                            // of any other type throws.
                            if (element is Vector2)
                            {
                                writer.Write((Vector2)element);
                            }
                            else if (element is Vector3)
                            {
                                writer.Write((Vector3)element);
                            }
                            else if (element is Vector4)
                            {
                                writer.Write((Vector4)element);
                            }
                            else
                            {
                                throw new InvalidOperationException("Writer not implemented for " + element.GetType());
                            }
                        }
                    }
                }

                // Index buffer
                writer.Write(mesh.Indices.Count);

                // Each index is written as a ushort, which takes two bytes.
                for (int indices = 0; indices < mesh.Indices.Count; indices++)
                {
                    writer.Write(mesh.Indices[indices]);
                }
            }
        }
    }
}
