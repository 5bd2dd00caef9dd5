using System;
using System.Collections.Generic;
using System.Linq;

namespace WaveEditor.Exporter.Exporters.Models
{
    /// <summary>
    /// Extracts internal lists from the mesh tree.
    /// </summary>
    internal class ModelContent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModelContent"/> class.
        /// </summary>
        /// <param name="root">The root node of the input mesh tree.</param>
        public ModelContent(NodeContent root)
        {
            this.Bones = new List<BoneContent>();
            this.Meshes = new List<GeometryContent>();
            this.BboxBone = null;

            this.ExtractNodes(root);
        }

        /// <summary>
        /// Gets or sets the extracted bone list.
        /// </summary>
        public List<BoneContent> Bones
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the extracted mesh list.
        /// </summary>
        public List<GeometryContent> Meshes
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Bounding Box offseting bone.
        /// </summary>
        public BoneContent BboxBone { get; set; }

        /// <summary>
        /// Gets the Bounding Box offseting bone (returns 0 if it's null).
        /// </summary>
        public int BboxBoneIndex
        {
            // Returns -1 if BboxBone is set but is not in Bones.
            get
            {
                if (this.BboxBone != null)
                {
                    return this.Bones.IndexOf(this.BboxBone);
                }

                return 0;
            }
        }

        /// <summary>
        /// Extracts bones and meshes from the given node tree.
        /// </summary>
        /// <param name="node">The node tree where the bone list and mesh list will come from.</param>
        private void ExtractNodes(NodeContent node)
        {
            // Pre-order traversal, so parents appear before children in both lists.
            if (node != null)
            {
                if (node is BoneContent)
                {
                    this.Bones.Add((BoneContent)node);
                }

                if (node is GeometryContent)
                {
                    this.Meshes.Add((GeometryContent)node);
                }

                for (int i = 0; i < node.Children.Count; i++)
                {
                    this.ExtractNodes(node.Children[i]);
                }
            }
        }
    }
}
