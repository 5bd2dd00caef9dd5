using System;
using System.Collections.Generic;
using System.Linq;
using Assimp;
using Assimp.Configs;
using WaveEditor.Exporter.Utils;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using Bone = WaveEngine.Common.Graphics.Bone;
using Matrix = WaveEngine.Common.Math.Matrix;

namespace WaveEditor.Exporter.Exporters.Models
{
    /// <summary>
    /// Utility methods for the AssImp model conversion.
    /// </summary>
    internal class MeshUtils
    {
        /// <summary>
        /// Go through all mesh and transform the NodeContent tree into a mesh tree.
        /// </summary>
        /// <param name="scene">The AsImp scene.</param>
        /// <returns>The Mesh tree.</returns>
        public static NodeContent ConvertScene(Scene scene)
        {
            var flattenedSkeleton = FlattenSkeleton(scene.RootNode);
            return ConvertNodes(scene, flattenedSkeleton, scene.RootNode);
        }

        /// <summary>
        /// Transform the AssimpNet node tree into a NodeContent tree.
        /// </summary>
        /// <param name="scene">The AsImp scene.</param>
        /// <param name="flattenedSkeleton">The flattened skeleton node hierarchy.</param>
        /// <param name="node">AsImp source node.</param>
        /// <returns>The mesh tree.</returns>
        private static NodeContent ConvertNodes(Scene scene, List<Node> flattenedSkeleton, Node node)
        {
            // Every converted Assimp node becomes a BoneContent, so the whole node hierarchy is
            // treated as the skeleton.
            NodeContent myNode = null;
         
            myNode = new BoneContent();

            myNode.Name = node.Name;
            myNode.Transform = node.Transform.ToWaveMatrix();

            if (node.HasMeshes)
            {
                foreach (int index in node.MeshIndices)
                {
                    // The GeometryContent constructor reads myNode.Parent while building the
                    // global transform. ConvertNodes never sets Parent on children, so only
                    // myNode's own transform is applied.
                    var myMesh = new GeometryContent(flattenedSkeleton, scene.Meshes[index], myNode);
                    myNode.Children.Add(myMesh);
                }
            }

            if (node.HasChildren)
            {
                foreach (Node child in node.Children)
                {
                    myNode.Children.Add(ConvertNodes(scene, flattenedSkeleton, child));
                }
            }

            return myNode;
        }

        // Static methods
        #region Skeleton

        /// <summary>
        /// Finds the skeleton in a NodeContent tree.
        /// </summary>
        /// <param name="rootNode">The root of the tree.</param>
        /// <returns>The skeleton root.</returns>
        public static BoneContent FindSkeleton(NodeContent rootNode)
        {
            // Returns the first BoneContent found. Starting from a bone, it climbs to the topmost
            // bone ancestor. Otherwise it looks at the direct children and then moves up one level
            // at a time.
            BoneContent skeleton;

            if (rootNode == null)
            {
                throw new ArgumentNullException("Root node cannot be null");
            }

            do
            {
                skeleton = rootNode as BoneContent;
                if (skeleton != null)
                {
                    // Go to root bone
                    while (skeleton.Parent is BoneContent)
                    {
                        skeleton = skeleton.Parent as BoneContent;
                    }

                    return skeleton;
                }

                // We should not find two skeletons descending from the same parent
                foreach (NodeContent child in rootNode.Children)
                {
                    // If child node is a bone
                    var content = child as BoneContent;
                    if (content != null)
                    {
                        if (skeleton != null)
                        {
                            // Two bone children under the same node are treated as ambiguous.
                            throw new InvalidOperationException("Duplicate skeleton found");
                        }

                        skeleton = content;
                    }
                }

                if (skeleton != null)
                {
                    return skeleton;
                }

                rootNode = rootNode.Parent;
            }
            while (rootNode != null);

            return null;
        }

        /// <summary>
        /// Given a skeleton contained neatly within a tree, This method flattens it into a simple list.  It must be a list of all the model's bones, in exactly the same order
        /// as the author defined them in the model file.  This is because our animation key frames (which we load separately) have indices which refer to that order.
        /// </summary>
        /// <param name="rootBone">The root of the the AssImp skeleton tree.</param>
        /// <returns> nodes in this tree flattened into a Node list. </returns>
        public static List<Node> FlattenSkeleton(Node rootBone)
        {
            List<Node> bones = new List<Node>();
            MeshUtils.FlattenSkeleton(rootBone, bones);
            return bones;
        }

        /// <summary>
        /// Add all members of an AssImp tree into a list.  This helper method recurses on itself.
        /// </summary>
        /// <param name="bone">The bone to add to list.</param>
        /// <param name="bones">A list used to the data.</param>
        private static void FlattenSkeleton(Node bone, List<Node> bones)
        {
            // Pre-order traversal that skips child nodes which carry meshes, along with their
            // subtrees.
            bones.Add(bone);

            if (bone.HasChildren)
            {
                foreach (Node subBone in bone.Children)
                {
                    if (subBone.MeshCount == 0)
                    {
                        FlattenSkeleton(subBone, bones);
                    }
                }
            }
        }

        /// <summary>
        /// Given a skeleton contained neatly within a tree, This method flattens it into a simple list.  It must be a list of all the model's bones, in exactly the same order
        /// as the author defined them in the model file.  This is because our animation key frames (which we load separately) have indices which refer to that order.
        /// </summary>
        /// <param name="rootBone">The root of the the skeleton tree.</param>
        /// <returns> nodes in this tree flattened into a BoneContent list. </returns>
        public static List<BoneContent> FlattenSkeleton(BoneContent rootBone)
        {
            List<BoneContent> bones = new List<BoneContent>();
            MeshUtils.FlattenSkeleton(rootBone, bones);
            return bones;
        }

        /// <summary>
        /// Add all members of a tree into a list.  This helper method recurses on itself.
        /// </summary>
        /// <param name="bone">The bone to add to list.</param>
        /// <param name="bones">A list used to the data.</param>
        private static void FlattenSkeleton(BoneContent bone, List<BoneContent> bones)
        {
            // Pre-order: a parent always precedes its children, so a bone's index is its position
            // in this list.
            bones.Add(bone);
            foreach (NodeContent child in bone.Children)
            {
                if (child is BoneContent)
                {
                    FlattenSkeleton((BoneContent)child, bones);
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds a Framework-ready list of <see cref="Bone"/>
        /// </summary>
        /// <param name="bones">The skeleton bones.</param>
        /// <returns>
        /// The Framework-compatible <see cref="Bone"/> collection that represents the model's skeleton.
        /// </returns>
        public static List<Bone> ConvertBones(List<BoneContent> bones)
        {
            List<Bone> resultBones = new List<Bone>();
            for (int i = 0; i < bones.Count; i++)
            {
                // If the parent is not in the list, or the bone is the root, the index is -1. When
                // names are duplicated, the last matching bone wins.
                int parentIndex = -1;
                if (bones[i].Parent != null)
                {
                    for (int j = 0; j < bones.Count; j++)
                    {
                        if (bones[j].Name == bones[i].Parent.Name)
                        {
                            parentIndex = j;
                        }
                    }
                }

                resultBones.Add(new Bone(i, parentIndex, bones[i].Name, bones[i].Transform));
            }

            return resultBones;
        }

        /// <summary>
        /// Builds a Framework-ready <see cref="VertexBufferFormat"/> from a channel set.
        /// </summary>
        /// <param name="channels">A <see cref="VertexChannel"/> collection.</param>
        /// <param name="includeTangentSpace">if set to <c>true</c> create a BinormalTangent channel.</param>
        /// <returns>A <see cref="VertexBufferFormat"/> with all the channels.</returns>
        public static VertexBufferFormat MeshFormatFromChannels(List<VertexChannel> channels, bool includeTangentSpace)
        {
            List<VertexElementProperties> elements = new List<VertexElementProperties>();
            int offset = 0;

            foreach (VertexChannel channel in channels)
            {
                if (channel.Usage == VertexElementUsage.Binormal || channel.Usage == VertexElementUsage.Tangent)
                {
                    if (!includeTangentSpace)
                    {
                        continue;
                    }
                }

                VertexElementProperties element = new VertexElementProperties(
                    offset,
                    channel.Format,
                    channel.Usage,
                    channel.UsageIndex);
                
                // Offsets accumulate, so each element starts where the previous one ends. For
                // example, Position(12) and Normal(12) give offsets 0 and 12.
                offset += element.Size;

                elements.Add(element);
            }

            return new VertexBufferFormat(elements.ToArray());
        }

        /// <summary>
        /// Flattens the geometry node found inside the input argument
        /// into the meshes list.
        /// </summary>
        /// <param name="node">The initial node to start searching.</param>
        /// <param name="meshes">The list with the geometry nodes.</param>
        public static void FindGeometry(NodeContent node, List<GeometryContent> meshes)
        {
            // If node is a mesh node add it to the list
            if (node is GeometryContent)
            {
                meshes.Add((GeometryContent)node);
            }

            // Call recursively for all childs
            foreach (NodeContent child in node.Children)
            {
                MeshUtils.FindGeometry(child, meshes);
            }
        }
    }
}
