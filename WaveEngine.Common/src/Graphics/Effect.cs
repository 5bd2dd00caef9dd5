using System.Runtime.Serialization;
using WaveEngine.Common.IO;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Base class of the materials: the adapter's shader manager compiles its techniques, and on
    /// apply pushes <see cref="Matrices"/> and the fields of <see cref="Parameters"/> to the
    /// uniforms of the same name.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Common.Graphics")]
    public abstract class Effect : SerializableObject
    {
        /// <summary>
        /// The transform matrices of the object being drawn.
        /// </summary>
        public ShaderMatrices Matrices;

        /// <summary>
        /// Gets or sets the shader parameters: a struct whose public fields map to uniforms, or
        /// null when there are none.
        /// </summary>
        public object Parameters { get; set; }

        /// <summary>
        /// Gets the name of the technique to apply.
        /// </summary>
        public abstract string CurrentTechnique { get; }

        /// <summary>
        /// Sets the parameters before they are pushed to the shader.
        /// </summary>
        /// <param name="cached">True if the technique was already applied and stays bound.</param>
        public abstract void SetParameters(bool cached);
    }
}
