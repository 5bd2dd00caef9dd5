/*
 * Creates and owns one GL depth-stencil object sized to a depth texture, either as a sampleable 2D
 * texture or as a renderbuffer, and frees it on Dispose. The choice is made once in the
 * constructor and remembered, so Dispose deletes the handle with the matching GL call. DepthHandle
 * exposes the GL name of the object.
 */
using System;
using OpenTK.Graphics.OpenGL;
using WaveEngine.Common.Graphics;

namespace WaveEngine.OpenGL
{
	public class GLDepth : IDisposable
	{
        private bool disposed;
        private bool isTexture;
        public uint DepthHandle;

        public GLDepth(IGraphics graphics, DepthTexture texture, bool asTexture)
        {
            this.disposed = false;
            this.DepthHandle = 0;
            this.isTexture = asTexture;
            
            if (asTexture)
            {
                // Binding replaces whatever texture was bound to Texture2D, and it stays bound
                // after the constructor returns. Storage is 24-bit depth plus 8-bit stencil, and
                // IntPtr.Zero allocates it without uploading any data.
                GL.GenTextures(1, out DepthHandle);
                GL.BindTexture(TextureTarget.Texture2D, this.DepthHandle);
                GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Depth24Stencil8, texture.Width, texture.Height, 0, OpenTK.Graphics.OpenGL.PixelFormat.DepthStencil, PixelType.UnsignedInt248, IntPtr.Zero);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
                // Nearest filtering returns a single texel's stored depth rather than a blend of
                // neighbouring depths.
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
            }
            else
            {
                GL.GenRenderbuffers(1, out DepthHandle);
                GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, this.DepthHandle);
                // This uses the same Depth24Stencil8 layout as the texture path, so both kinds
                // carry depth and stencil.
                RenderbufferStorage logarithmicDepthBuffer = RenderbufferStorage.Depth24Stencil8;
                GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, logarithmicDepthBuffer, texture.Width, texture.Height);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The flag makes a second Dispose a no-op, so the handle is never deleted twice.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // The handle is freed as the kind of object it was created as.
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
