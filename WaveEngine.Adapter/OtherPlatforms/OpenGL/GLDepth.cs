namespace WaveEngine.OpenGL
{
    using System;
    using WaveEngine.Common.Graphics;
    using OpenTK.Graphics.OpenGL;

    /// <summary>
    /// GL Depth texture encapsulation
    /// </summary>
    public class GLDepth : IDisposable
    {
        /// <summary>
        /// Graphics object disposed indicator
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Whether the handle is a texture instead of a renderbuffer
        /// </summary>
        private bool isTexture;
        
        /// <summary>
        /// Texture ID
        /// </summary>
        public uint DepthHandle;                       

        /// <summary>
        /// Initializes a new instance of the <see cref="GLDepth" /> class.
        /// </summary> 
        /// <param name="graphics">Graphics object</param>
        /// <param name="texture">texture descriptor</param>
        /// <param name="asTexture">create a texture instead of a renderbuffer</param>
        public GLDepth(IGraphics graphics, DepthTexture texture, bool asTexture)
        {
            this.disposed = false;
            this.isTexture = asTexture;

            this.DepthHandle = 0;
            if (asTexture)
            {
                GL.GenTextures(1, out this.DepthHandle);
                GL.BindTexture(TextureTarget.Texture2D, this.DepthHandle);
                // No pixel data is passed, so GL allocates the storage but leaves it
                // uninitialized.
                GL.TexImage2D(
                                TextureTarget.Texture2D, 0,
                                (PixelInternalFormat)All.Depth24Stencil8, texture.Width, texture.Height, 0,
                                PixelFormat.DepthStencil, PixelType.UnsignedInt248, IntPtr.Zero);
                // Clamp and nearest filtering avoid blending depth values across texels or edges
                // when the texture is sampled.
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
                // Nearest filtering without mipmaps means the texture is complete even though only
                // level 0 exists.
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
            }
            else
            {
                // A renderbuffer can be attached as a depth and stencil target but cannot be
                // sampled.
                GL.GenRenderbuffers(1, out this.DepthHandle);
                GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, this.DepthHandle);
                var depthInternalFormat = (RenderbufferStorage)All.Depth24Stencil8;
                GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, depthInternalFormat, texture.Width, texture.Height);
            }
        }

        /// <summary>
        /// Default dispose method
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Basic dispose code
        /// </summary>
        /// <param name="disposing">Manual dispose of graphics element</param>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.isTexture)
                    {
                        GL.DeleteTextures(1, ref this.DepthHandle);
                    }
                    else
                    {
                        GL.DeleteRenderbuffers(1, ref this.DepthHandle);
                    }
                }

                this.disposed = true;
            }
        }
    }
}
