using System.Collections.Generic;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Platform render target manager: creates render targets and depth textures and binds them
    /// for drawing.
    /// </summary>
    public interface IRenderTargetManager
    {
        /// <summary>
        /// Gets the depth texture of the screen.
        /// </summary>
        DepthTexture DefaultDepthTexture { get; }

        /// <summary>
        /// Gets the platform render targets, by render target handle.
        /// </summary>
        Dictionary<uint, object> RenderTargetHandles { get; }

        /// <summary>
        /// Gets the platform depth textures, by depth texture handle.
        /// </summary>
        Dictionary<uint, object> DepthTextureHandles { get; }

        /// <summary>
        /// Gets a value indicating whether a render target, rather than the screen, is bound.
        /// </summary>
        bool RenderTargetActive { get; }

        /// <summary>
        /// Gets a value indicating whether several render targets can be bound at once.
        /// </summary>
        bool IsMRTsupported { get; }

        /// <summary>
        /// Gets a value indicating whether depth textures can be sampled.
        /// </summary>
        bool IsDepthAsTextureSupported { get; }

        /// <summary>
        /// Determines whether render targets of a pixel format can be created.
        /// </summary>
        /// <param name="pixelFormat">The pixel format.</param>
        /// <returns><c>true</c> if the format is supported; otherwise, <c>false</c>.</returns>
        bool PixelFormatSupported(PixelFormat pixelFormat);

        /// <summary>
        /// Creates a render target.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="pixelFormat">The pixel format.</param>
        /// <returns>The render target.</returns>
        RenderTarget CreateRenderTarget(int width, int height, PixelFormat pixelFormat);

        /// <summary>
        /// Creates a depth texture.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <returns>The depth texture.</returns>
        DepthTexture CreateDepthTexture(int width, int height);

        /// <summary>
        /// Destroys a render target.
        /// </summary>
        /// <param name="renderTarget">The render target.</param>
        void DestroyRenderTarget(RenderTarget renderTarget);

        /// <summary>
        /// Destroys a depth texture.
        /// </summary>
        /// <param name="depthTexture">The depth texture.</param>
        void DestroyDepthTexture(DepthTexture depthTexture);

        /// <summary>
        /// Binds render targets and a depth texture for drawing; null targets bind the screen.
        /// </summary>
        /// <param name="depthTexture">The depth texture.</param>
        /// <param name="renderTargets">The render targets.</param>
        void SetRenderTarget(DepthTexture depthTexture, params RenderTarget[] renderTargets);

        /// <summary>
        /// Gets the platform render target of a handle.
        /// </summary>
        /// <typeparam name="T">The platform render target type.</typeparam>
        /// <param name="handle">The render target handle.</param>
        /// <returns>The platform render target.</returns>
        T TargetFromHandle<T>(uint handle);

        /// <summary>
        /// Gets the platform depth texture of a handle.
        /// </summary>
        /// <typeparam name="T">The platform depth texture type.</typeparam>
        /// <param name="handle">The depth texture handle.</param>
        /// <returns>The platform depth texture.</returns>
        T DepthFromHandle<T>(uint handle);

        /// <summary>
        /// Reads the pixels of a render target.
        /// </summary>
        /// <param name="renderTarget">The render target.</param>
        /// <returns>The pixels.</returns>
        Color[] GetData(RenderTarget renderTarget);
    }
}
