using System;
using System.Collections.Generic;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Platform texture manager: uploads textures to the graphics device and reads them back.
    /// </summary>
    public interface ITextureManager
    {
        /// <summary>
        /// Gets the platform textures, by texture handle.
        /// </summary>
        Dictionary<uint, object> TextureHandles { get; }

        /// <summary>
        /// Uploads a texture and sets its handle.
        /// </summary>
        /// <param name="texture">The texture.</param>
        void UploadTexture(Texture texture);

        /// <summary>
        /// Gets the platform texture of a handle.
        /// </summary>
        /// <typeparam name="T">The platform texture type.</typeparam>
        /// <param name="handle">The texture handle.</param>
        /// <returns>The platform texture.</returns>
        T TextureFromHandle<T>(uint handle);

        /// <summary>
        /// Destroys a texture on the graphics device.
        /// </summary>
        /// <param name="texture">The texture.</param>
        void DestroyTexture(Texture texture);

        /// <summary>
        /// Replaces the pixels of an uploaded texture.
        /// </summary>
        /// <param name="texture">The texture.</param>
        /// <param name="data">The pixel data.</param>
        void SetData(Texture texture, byte[] data);

        /// <summary>
        /// Replaces the pixels of an uploaded texture from unmanaged memory.
        /// </summary>
        /// <param name="texture">The texture.</param>
        /// <param name="dataPointer">Pointer to the pixel data.</param>
        /// <param name="sizeInBytes">Size of the pixel data in bytes.</param>
        void SetData(Texture texture, IntPtr dataPointer, int sizeInBytes);

        /// <summary>
        /// Reads the pixels of an uploaded texture.
        /// </summary>
        /// <param name="texture">The texture.</param>
        /// <returns>The pixels.</returns>
        Color[] GetData(Texture texture);
    }
}
