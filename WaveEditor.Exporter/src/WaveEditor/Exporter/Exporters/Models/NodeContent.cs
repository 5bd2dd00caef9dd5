#region Using Statements
using System;
using System.Collections.Generic;
using WaveEngine.Common.Math;
#endregion

namespace WaveEditor.Exporter.Exporters.Models
{
    /// <summary>
    /// Holds data for a node of a mesh tree.
    /// </summary>
    internal class NodeContent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NodeContent"/> class.
        /// </summary>
        public NodeContent()
        {
            this.Name = String.Empty;
            this.Parent = null;
            this.Children = new List<NodeContent>();
            this.Transform = Matrix.Identity;
        }

        /// <summary>
        /// Gets or sets the name of this node.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the parent node.
        /// </summary>
        /// <value>The parent node.</value>
        public NodeContent Parent
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the children of this node.
        /// </summary>
        public List<NodeContent> Children
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the transform.
        /// </summary>
        /// <value>The transform.</value>
        public Matrix Transform
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the absolute transform matrix of this node.
        /// </summary>
        public Matrix AbsoluteTransform
        {
            // Recurses to the root and applies the node's own transform first, then each
            // ancestor's: Transform * Parent * ... * Root.
            get
            {
                if (this.Parent != null)
                {
                    return this.Transform * this.Parent.AbsoluteTransform;
                }
                else
                {
                    return this.Transform;
                }
            }
        }
    }
}
