/*
 * Creates the GL texture that backs a render target, sized from the given Texture and laid out
 * according to the engine pixel format, with storage allocated but no pixel data uploaded.
 * TextureHandle is a plain texture name that GLFramebuffer.SetColorAttachment can attach as a
 * color target, and Dispose deletes it.
 */
using System;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using WaveEngine.Common.Graphics;
using PixelFormat = WaveEngine.Common.Graphics.PixelFormat;

namespace WaveEngine.OpenGL
{
    public class GLRenderTarget : IDisposable
    {
        private bool disposed;

        private uint textureHandle;

        /// <summary>
        /// Raw pixel-type values used by the two floating-point formats in the switch below.
        /// </summary>
        private const PixelType PixelType_HalfFloat = (PixelType)0x140B;
        private const PixelType PixelType_Float = (PixelType)0x1406;

        public uint TextureHandle
        {
            get
            {
                return this.textureHandle;
            }
        }

        public GLRenderTarget(IGraphics graphics, Texture texture, PixelFormat pixelFormat)
        {
            this.disposed = false;

            this.textureHandle = 0;
            GL.GenTextures(1, out this.textureHandle);
            // The texture stays bound to Texture2D while its parameters and storage are set, and
            // is unbound at the end.
            GL.BindTexture(TextureTarget.Texture2D, this.textureHandle);
            // Clamp to edge on both axes and linear filtering with no mipmap mode, so the texture
            // can be sampled using only its base level.
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);

            PixelInternalFormat internalFormat;
            OpenTK.Graphics.OpenGL.PixelFormat glPixelFormat;
            PixelType pixelType;

            // Each engine format maps to an internal format, a client format and a component type;
            // e.g. R8G8B8A8 becomes Rgba with unsigned bytes, while both float vector formats use
            // Rgba and differ only in pixel type. Any other format throws NotSupportedException.
            switch (pixelFormat)
            {
                case PixelFormat.R8G8B8:
                    internalFormat = PixelInternalFormat.Rgb;
                    glPixelFormat = OpenTK.Graphics.OpenGL.PixelFormat.Rgb;
                    pixelType = PixelType.UnsignedByte;
                    break;
                case PixelFormat.R8G8B8A8:
                    internalFormat = PixelInternalFormat.Rgba;
                    glPixelFormat = OpenTK.Graphics.OpenGL.PixelFormat.Rgba;
                    pixelType = PixelType.UnsignedByte;
                    break;
                case PixelFormat.L8:
                    internalFormat = PixelInternalFormat.Luminance;
                    glPixelFormat = OpenTK.Graphics.OpenGL.PixelFormat.Luminance;
                    pixelType = PixelType.UnsignedByte;
                    break;
                case PixelFormat.Alpha8:
                    internalFormat = PixelInternalFormat.Alpha;
                    glPixelFormat = OpenTK.Graphics.OpenGL.PixelFormat.Alpha;
                    pixelType = PixelType.UnsignedByte;
                    break;
                case PixelFormat.L8A8:
                    internalFormat = PixelInternalFormat.LuminanceAlpha;
                    glPixelFormat = OpenTK.Graphics.OpenGL.PixelFormat.LuminanceAlpha;
                    pixelType = PixelType.UnsignedByte;
                    break;
                case PixelFormat.RH_Vector4:
                    internalFormat = PixelInternalFormat.Rgba;
                    glPixelFormat = OpenTK.Graphics.OpenGL.PixelFormat.Rgba;
                    pixelType = PixelType_Float;
                    break;
                case PixelFormat.RH_Half_Vector4:
                    internalFormat = PixelInternalFormat.Rgba;
                    glPixelFormat = OpenTK.Graphics.OpenGL.PixelFormat.Rgba;
                    pixelType = PixelType_HalfFloat;
                    break;
                default:
                    throw new NotSupportedException("RenderTarget format " + pixelFormat.ToString() + " not supported");
            }

            // Caps the mip range at level 0 through the parameter TextureManager.TextureMaxLevel,
            // so the single allocated level is enough.
            GL.TexParameter(TextureTarget.Texture2D, (TextureParameterName)TextureManager.TextureMaxLevel, 0);

            // A null data pointer allocates width by height storage without copying any pixels.
            GL.TexImage2D(TextureTarget.Texture2D, 0, internalFormat, texture.Width, texture.Height, 0, glPixelFormat, pixelType, IntPtr.Zero);

            GL.BindTexture(TextureTarget.Texture2D, 0);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // The texture is deleted only on an explicit Dispose.
                if (disposing)
                {
                    GL.DeleteTextures(1, ref this.textureHandle);
                }

                this.disposed = true;
            }
        }
    }
}
