using System;
using System.Runtime.Serialization;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Base class of the textures. The adapter's texture manager uploads <see cref="Data"/> and
    /// keeps the native texture under <see cref="TextureHandle"/>.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Common.Graphics")]
    public abstract class Texture
    {
        /// <summary>
        /// The sampler state used when the texture is bound without another one.
        /// </summary>
        public SamplerStateDescription SamplerState;

        /// <summary>
        /// Initializes a new instance of the <see cref="Texture"/> class, with the default sampler
        /// state.
        /// </summary>
        protected Texture()
        {
            this.SamplerState = SamplerStateDescription.Default;
        }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets the pixel format.
        /// </summary>
        public PixelFormat Format { get; set; }

        /// <summary>
        /// Gets or sets the number of mip levels.
        /// </summary>
        public int Levels { get; set; }

        /// <summary>
        /// Gets or sets the pixel data, indexed by face and then by mip level: a 2D texture has
        /// one face, a cube texture six.
        /// </summary>
        public byte[][][] Data { get; set; }

        /// <summary>
        /// Gets or sets the texture type.
        /// </summary>
        public TextureType Type { get; set; }

        /// <summary>
        /// Gets or sets the path of the asset the texture was loaded from.
        /// </summary>
        public string AssetPath { get; protected set; }

        /// <summary>
        /// Gets or sets the handle of the native texture in the adapter.
        /// </summary>
        public uint TextureHandle { get; set; }

        /// <summary>
        /// Gets or sets the pointer to the native texture.
        /// </summary>
        public IntPtr NativePointer { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the texture is uploaded to the adapter.
        /// </summary>
        public bool IsUploaded { get; set; }

        /// <summary>
        /// Releases the native texture.
        /// </summary>
        public abstract void Unload();

        /// <summary>
        /// Gets the pixels of the texture.
        /// </summary>
        /// <returns>The pixels, or null when the texture has none to read.</returns>
        public virtual Color[] GetData()
        {
            return null;
        }
    }
}
