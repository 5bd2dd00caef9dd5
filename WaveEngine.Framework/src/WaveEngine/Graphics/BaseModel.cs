using WaveEngine.Common.Math;
using WaveEngine.Framework.Shared;
using WaveEngine.Framework.Services;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework;

namespace WaveEngine.Graphics
{
    /// <summary>
    /// Base class of 3D models (without skinning)
    /// </summary>
    public abstract class BaseModel : WaveEngine.Framework.Component
    {
        /// <summary>
        /// Counter to generate identifiers
        /// </summary>
        private static int instances;

        /// <summary>
        /// Mesh count
        /// </summary>
        public abstract int MeshCount { get; }

        /// <summary>
        /// True if he model has initialized the collision mesh data
        /// </summary>
        public abstract bool HasCollisionInfo { get; }        

        /// <summary>
        /// The bounding box enclosing the model
        /// </summary>
        public BoundingBox BoundingBox;

        /// <summary>
        /// Gets or sets if is true, indicates that the bounding box are refreshed and not is necessary compute the bounding box.
        /// </summary>
        public bool BoundingBoxRefreshed { get; set; }

        /// <summary>
        /// Returns an array with the vertices of the model
        /// </summary>
        /// <returns>Vertices array</returns>
        public abstract Vector3[] GetVertices();

        /// <summary>
        /// Returns an array with the indices of the model
        /// </summary>
        /// <returns>Indices array</returns>
        public abstract int[] GetIndices();        

        /// <summary>
        /// Gets or sets the model path.
        /// </summary>
        [ComponentField]
        protected string ModelPath { get; set; }

        /// <summary>
        /// Inits a new instance of the <see cref="BaseModel" /> class.
        /// </summary>
        protected BaseModel()
            : this("BaseModel" + instances)
        {            
        }

        /// <summary>
        /// Inits a new instance of the <see cref="BaseModel" /> class.
        /// </summary>
        /// <param name="name">The model name.</param>
        protected BaseModel(string name)
            : base(name)
        {            
            // Incremented after the base constructor runs, so the parameterless constructor reads
            // the count before this instance is added; the first default-named model is
            // "BaseModel0". The counter is static and unsynchronized, so it is shared by all
            // subclasses and names are unique only when models are created on one thread.
            instances++;
        }
    }    
}
