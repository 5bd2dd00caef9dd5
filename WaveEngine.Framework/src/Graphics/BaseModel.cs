using System;
using System.Collections.Generic;
using WaveEngine.Common;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Services;
using System.Runtime.Serialization;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Base class from all models.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public abstract class BaseModel : Component
    {
        /// <summary>
        /// Number of models
        /// </summary>
        protected static int instances = 0;

        /// <summary>
        /// Indicates if the custom BoundingBox is set
        /// </summary>
        protected bool customBoundingBoxSet;

        /// <summary>
        /// The boundingBox bounding box
        /// </summary>
        private BoundingBox? boundingBox;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseModel"/> class.
        /// </summary>
        protected BaseModel()
            : this("BaseModel" + BaseModel.instances)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseModel"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        protected BaseModel(string name)
            : base(name)
        {
            BaseModel.instances++;
        }

        /// <summary>
        /// Occurs when the [refreshed event].
        /// </summary>
        public event EventHandler Refreshed;

        /// <summary>
        /// Gets the meshes.
        /// </summary>
        /// <value>
        /// The meshes.
        /// </value>
        public abstract List<Mesh> Meshes { get; }

        /// <summary>
        /// Gets the number of meshes into model.
        /// </summary>
        /// <value>
        /// Get the number of meshes into model.
        /// </value>
        public abstract int MeshCount { get; }

        /// <summary>
        /// Gets or sets the bounding box.
        /// </summary>
        /// <value>
        /// The bounding box.
        /// </value>
        [DontRenderProperty]
        public virtual BoundingBox? BoundingBox
        {
            get
            {
                return this.boundingBox;
            }

            set
            {
                // Setting any value, null included, marks the box as custom and as refreshed.
                this.boundingBox = value;
                this.BoundingBoxRefreshed = true;
                this.customBoundingBoxSet = true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [bounding box refreshed].
        /// Atention: If you set it to true you need to update the BoundingBox!
        /// </summary>
        /// <value>
        ///   <c>true</c> if [bounding box refreshed]; otherwise, <c>false</c>.
        /// </value>
        [DontRenderProperty]
        public bool BoundingBoxRefreshed
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the bone by mesh index.
        /// </summary>
        /// <param name="meshIndex">Index of the mesh.</param>
        /// <returns>Get the bone from a mesh index.</returns>
        public virtual Bone GetBoneByMeshIndex(int meshIndex)
        {
            return null;
        }

        /// <summary>
        /// Throws the refresh event.
        /// </summary>
        protected virtual void ThrowRefreshEvent()
        {
            if (this.Refreshed != null)
            {
                // This passes null instead of EventArgs.Empty, so handlers must not dereference
                // the arguments.
                this.Refreshed(this, null);
            }
        }
    }
}
