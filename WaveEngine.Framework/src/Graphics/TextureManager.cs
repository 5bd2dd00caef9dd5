using System;
using WaveEngine.Common.Graphics;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Manages Textures creation and data upload.
    /// </summary>
    public sealed class TextureManager
    {
        /// <summary>
        /// Every call is passed straight to the platform manager with no checks of its own.
        /// </summary>
        private ITextureManager manager;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureManager"/> class.
        /// </summary>
        /// <param name="manager">The low level texture manager.</param>
        internal TextureManager(ITextureManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Destroys a graphics native texture.
        /// </summary>
        /// <param name="texture">The Texture.</param>
        public void DestroyTexture(Texture texture)
        {
            this.manager.DestroyTexture(texture);
        }

        /// <summary>
        /// Uploads a texture.
        /// </summary>
        /// <param name="texture">The Texture.</param>
        public void UploadTexture(Texture texture)
        {
            this.manager.UploadTexture(texture);
        }

        /// <summary>
        /// Gets the texture data.
        /// </summary>
        /// <param name="texture">The Texture.</param>
        /// <returns>The texture color array.</returns>
        public Color[] GetData(Texture texture)
        {
            return this.manager.GetData(texture);
        }

        /// <summary>
        /// Sets the texture data.
        /// </summary>
        /// <param name="texture">The texture.</param>
        /// <param name="data">The new texture data</param>
        public void SetData(Texture texture, byte[] data)
        {
            this.manager.SetData(texture, data);
        }

        /// <summary>
        /// Sets the Texture2D data.
        /// </summary>
        /// <param name="texture">The texture.</param>
        /// <param name="dataPointer">The new texture data pointer.</param>
        /// <param name="sizeInBytes">The size in bytes.</param>
        public void SetData(Texture texture, IntPtr dataPointer, int sizeInBytes)
        {
            this.manager.SetData(texture, dataPointer, sizeInBytes);
        }
    }
}
