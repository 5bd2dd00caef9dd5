/*
 * Uploads engine Texture objects to OpenGL through OpenTK and keeps a dictionary from engine
 * handles, taken from a counter, to the generated GL texture names. UploadTexture creates the GL
 * texture, writes all supplied mip levels or cube faces and registers the handle on the Texture;
 * SetData, GetData, DestroyTexture and TextureFromHandle all look the handle up in TextureHandles,
 * so they need a prior upload and throw KeyNotFoundException otherwise. Every call issues GL
 * commands, so a GL context must be current on the calling thread. GetData reads level 0 back by
 * attaching the texture to a temporary framebuffer and restores the previous framebuffer binding
 * afterwards.
 */
using System;
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;
using WaveEngine.Common.Graphics;
using GLPixelFormat = OpenTK.Graphics.OpenGL.PixelFormat;
using PixelFormat = WaveEngine.Common.Graphics.PixelFormat;

namespace WaveEngine.OpenGL
{
    /// <summary>
    /// Manage texture operations
    /// </summary>
    public class TextureManager : ITextureManager, IDisposable
    {
        /// <summary>
        /// Etc1 extension flag
        /// </summary>
        public static readonly int Etc1Rgb8Oes = 36196;

        /// <summary>
        /// Pvrtc2 extension flag
        /// </summary>
        public static readonly int CompressedRgbaPvrtc2Bppv1Img = 35843;

        /// <summary>
        /// Pvrtc4 extension flag
        /// </summary>
        public static readonly int CompressedRgbaPvrtc4Bppv1Img = 35842;

        /// <summary>
        /// The texture max level glenum
        /// </summary>
        public static readonly int TextureMaxLevel = 0x813D;

        /// <summary>
        /// Next engine handle to hand out; it only increases, so uploads after a DestroyTexture do
        /// not get the destroyed texture's handle again.
        /// </summary>
        private uint textureCount;
        private Graphics graphics;

        /// <summary>
        /// Gets the texture handle dictionary
        /// </summary>
        /// <value>
        /// The texture handle dictionary
        /// </value>
        public Dictionary<uint, object> TextureHandles { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureManager" /> class.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        public TextureManager(Graphics graphics)
        {
            // Keys are engine handles; values are the GL texture names stored as boxed uint.
            this.TextureHandles = new Dictionary<uint, object>();
            this.textureCount = 0;
            this.graphics = graphics;
        }

        /// <summary>
        /// Uploads the texture in the graphics system.
        /// </summary>
        /// <param name="texture">The texture.</param>
        public void UploadTexture(Texture texture)
        {
            uint textureId = 0;
            // One GL texture name is allocated up front; the switch below binds it and fills it
            // according to the texture type.
            GL.GenTextures(1, out textureId);

            // width and height are halved after each level and clamped at 1, e.g. 256x64 with 9
            // levels gives 256x64, 128x32, 64x16, 32x8, 16x4, 8x2, 4x1, 2x1, 1x1.
            int width = texture.Width;
            int height = texture.Height;
            switch (texture.Type)
            {
                case TextureType.Texture2D:
                    GL.BindTexture(TextureTarget.Texture2D, textureId);
                    // The highest sampled level is Levels - 1, so a texture with 1 level uses only
                    // level 0 and one with 5 levels stops at level 4.
                    GL.TexParameter(TextureTarget.Texture2D, (TextureParameterName)TextureMaxLevel, texture.Levels - 1);
                    GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
                    GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);

                    // Trilinear minification is used only when more than one level is supplied; a
                    // single-level texture uses plain Linear.
                    if (texture.Levels > 1)
                    {
                        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.LinearMipmapLinear);
                    }
                    else
                    {
                        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
                    }

                    GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
                    // With no Data only sampling parameters are set and no storage is allocated;
                    // the texture is still registered below, so SetData can fill it later.
                    if (texture.Data != null)
                    {
                        switch (texture.Format)
                        {
                            case PixelFormat.Gray:
                                for (int i = 0; i < texture.Levels; i++)
                                {
                                    // Data is indexed [face][level]; 2D textures use face 0, and
                                    // each level array must match that level's halved size for the
                                    // format.
                                    GL.TexImage2D(TextureTarget.Texture2D, i, PixelInternalFormat.Luminance, width, height, 0, GLPixelFormat.Luminance, PixelType.UnsignedByte, texture.Data[0][i]);
                                    width /= 2;
                                    height /= 2;
                                    if (width < 1)
                                    {
                                        width = 1;
                                    }

                                    if (height < 1)
                                    {
                                        height = 1;
                                    }
                                }

                                break;
                            case PixelFormat.Alpha:
                                for (int i = 0; i < texture.Levels; i++)
                                {
                                    GL.TexImage2D(TextureTarget.Texture2D, i, PixelInternalFormat.Alpha, width, height, 0, GLPixelFormat.Alpha, PixelType.UnsignedByte, texture.Data[0][i]);
                                    width /= 2;
                                    height /= 2;
                                    if (width < 1)
                                    {
                                        width = 1;
                                    }

                                    if (height < 1)
                                    {
                                        height = 1;
                                    }
                                }

                                break;
                            case PixelFormat.LuminanceAlpha:
                                for (int i = 0; i < texture.Levels; i++)
                                {
                                    GL.TexImage2D(TextureTarget.Texture2D, i, PixelInternalFormat.LuminanceAlpha, width, height, 0, GLPixelFormat.LuminanceAlpha, PixelType.UnsignedByte, texture.Data[0][i]);
                                    width /= 2;
                                    height /= 2;
                                    if (width < 1)
                                    {
                                        width = 1;
                                    }

                                    if (height < 1)
                                    {
                                        height = 1;
                                    }
                                }

                                break;
                            case PixelFormat.Rgb:
                                for (int i = 0; i < texture.Levels; i++)
                                {
                                    GL.TexImage2D(TextureTarget.Texture2D, i, PixelInternalFormat.Rgb, width, height, 0, GLPixelFormat.Rgb, PixelType.UnsignedByte, texture.Data[0][i]);
                                    width /= 2;
                                    height /= 2;
                                    if (width < 1)
                                    {
                                        width = 1;
                                    }

                                    if (height < 1)
                                    {
                                        height = 1;
                                    }
                                }

                                break;
                            case PixelFormat.Rgb32:
                                for (int i = 0; i < texture.Levels; i++)
                                {
                                    // Rgb32 is uploaded as packed 16-bit 5-6-5 pixels, so each
                                    // level array holds two bytes per pixel.
                                    GL.TexImage2D(TextureTarget.Texture2D, i, PixelInternalFormat.Rgb, width, height, 0, GLPixelFormat.Rgb, PixelType.UnsignedShort565, texture.Data[0][i]);
                                    width /= 2;
                                    height /= 2;
                                    if (width < 1)
                                    {
                                        width = 1;
                                    }

                                    if (height < 1)
                                    {
                                        height = 1;
                                    }
                                }

                                break;
                            case PixelFormat.Rgba16:
                                for (int i = 0; i < texture.Levels; i++)
                                {
                                    // Rgba16 is uploaded as packed 16-bit 4-4-4-4 pixels, two
                                    // bytes per pixel.
                                    GL.TexImage2D(TextureTarget.Texture2D, i, PixelInternalFormat.Rgba, width, height, 0, GLPixelFormat.Rgba, PixelType.UnsignedShort4444, texture.Data[0][i]);
                                    width /= 2;
                                    height /= 2;
                                    if (width < 1)
                                    {
                                        width = 1;
                                    }

                                    if (height < 1)
                                    {
                                        height = 1;
                                    }
                                }

                                break;
                            case PixelFormat.Rgba:
                                for (int i = 0; i < texture.Levels; i++)
                                {
                                    GL.TexImage2D(TextureTarget.Texture2D, i, PixelInternalFormat.Rgba, width, height, 0, GLPixelFormat.Rgba, PixelType.UnsignedByte, texture.Data[0][i]);
                                    width /= 2;
                                    height /= 2;
                                    if (width < 1)
                                    {
                                        width = 1;
                                    }

                                    if (height < 1)
                                    {
                                        height = 1;
                                    }
                                }

                                break;
                            case PixelFormat.Etc1:
                                for (int i = 0; i < texture.Levels; i++)
                                {
                                    // The byte count passed is the level array's length, so each
                                    // array must hold exactly the compressed data for that level's
                                    // size.
                                    GL.CompressedTexImage2D(TextureTarget.Texture2D, i, (PixelInternalFormat)Etc1Rgb8Oes, width, height, 0, texture.Data[0][i].Length, texture.Data[0][i]);
                                    width /= 2;
                                    height /= 2;
                                    if (width < 1)
                                    {
                                        width = 1;
                                    }

                                    if (height < 1)
                                    {
                                        height = 1;
                                    }
                                }

                                break;
                            case PixelFormat.Pvrtc2:
                            case PixelFormat.Pvrtc4:
                                // Both variants share the loop below, with only the internal
                                // format constant differing.
                                int pvrtc = (texture.Format == PixelFormat.Pvrtc2) ? CompressedRgbaPvrtc2Bppv1Img : CompressedRgbaPvrtc4Bppv1Img;
                                int lastLargeMip = 0;
                                for (int i = 0; i < texture.Levels; i++)
                                {
                                    // Levels with both sides above 4 use their own data and record
                                    // their index; smaller levels reuse the bytes of the last such
                                    // level. For 32x32 with 6 levels, levels 0 to 2 (32, 16, 8)
                                    // use their own arrays and levels 3 to 5 (4, 2, 1) all upload
                                    // Data[0][2]. If level 0 is already 4 wide or less, every
                                    // level reuses Data[0][0].
                                    if (width > 4 && height > 4)
                                    {
                                        GL.CompressedTexImage2D(TextureTarget.Texture2D, i, (PixelInternalFormat)pvrtc, width, height, 0, texture.Data[0][i].Length, texture.Data[0][i]);
                                        lastLargeMip = i;
                                    }
                                    else
                                    {
                                        GL.CompressedTexImage2D(TextureTarget.Texture2D, i, (PixelInternalFormat)pvrtc, width, height, 0, texture.Data[0][lastLargeMip].Length, texture.Data[0][lastLargeMip]);
                                    }

                                    width /= 2;
                                    height /= 2;
                                    if (width < 1)
                                    {
                                        width = 1;
                                    }

                                    if (height < 1)
                                    {
                                        height = 1;
                                    }
                                }

                                break;
                            case PixelFormat.DXT1:
                            case PixelFormat.DXT5:
                                // S3TC blocks, as the desktop profiles export them; each level's
                                // array holds exactly that level's compressed bytes.
                                PixelInternalFormat s3tc = (texture.Format == PixelFormat.DXT1) ? PixelInternalFormat.CompressedRgbaS3tcDxt1Ext : PixelInternalFormat.CompressedRgbaS3tcDxt5Ext;
                                for (int i = 0; i < texture.Levels; i++)
                                {
                                    GL.CompressedTexImage2D(TextureTarget.Texture2D, i, s3tc, width, height, 0, texture.Data[0][i].Length, texture.Data[0][i]);
                                    width /= 2;
                                    height /= 2;
                                    if (width < 1)
                                    {
                                        width = 1;
                                    }

                                    if (height < 1)
                                    {
                                        height = 1;
                                    }
                                }

                                break;
                            default:
                                throw new InvalidOperationException("Texture format " + texture.Format + " not supported");
                        }
                    }

                    // Unbinding keeps later GL calls aimed at Texture2D from changing this
                    // texture.
                    GL.BindTexture(TextureTarget.Texture2D, 0);
                    break;
                case TextureType.TextureCube:
                    GL.BindTexture(TextureTarget.TextureCubeMap, textureId);
                    if (texture.Data != null)
                    {
                        // Faces are addressed as PositiveX + j, relying on the six cube map
                        // targets being consecutive in the order +X, -X, +Y, -Y, +Z, -Z; Data[j]
                        // is face j.
                        for (int j = 0; j < 6; j++)
                        {
                            // set the textures to the faces of the cube.
                            int faceWidth = texture.Width;
                            TextureTarget target = TextureTarget.TextureCubeMapPositiveX + j;

                            for (int i = 0; i < texture.Levels; i++)
                            {
                                // Cube faces are always uploaded as RGBA unsigned bytes whatever
                                // Format says, and every face is square with side Width; Height is
                                // not used here.
                                GL.TexImage2D(target, i, PixelInternalFormat.Rgba, faceWidth, faceWidth, 0, GLPixelFormat.Rgba, PixelType.UnsignedByte, texture.Data[j][i]);
                                faceWidth /= 2;
                                if (faceWidth < 1)
                                {
                                    faceWidth = 1;
                                }
                            }
                        }
                    }

                    // set the texture to clamp on all sides.
                    GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
                    GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
                    // Cube maps use nearest filtering and get no max-level setting, unlike the 2D
                    // path.
                    GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
                    GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);

                    GL.BindTexture(TextureTarget.TextureCubeMap, 0);
                    break;
                default:
                    throw new NotSupportedException("Texture type " + texture.Type + " not supported");
            }

            // Registration happens only after the type switch completes, so a type or format that
            // throws leaves no entry in TextureHandles.
            this.TextureHandles.Add(this.textureCount, textureId);
            // The engine handle is the counter value, while NativePointer carries the GL texture
            // name itself.
            texture.TextureHandle = this.textureCount;
            texture.NativePointer = (IntPtr)textureId;
            // The CPU copy is dropped once uploaded; a later UploadTexture call on the same
            // Texture would find Data null and create an empty GL texture under a new handle.
            texture.Data = null;
            texture.IsUploaded = true;
            this.textureCount++;
        }

        /// <summary>
        /// Gets the texture from the texture handle
        /// </summary>
        /// <param name="handle">The texture handle</param>
        /// <returns>
        /// The native texture object
        /// </returns>
        public T TextureFromHandle<T>(uint handle)
        {
            // The stored value is a boxed uint, so the unboxing cast only succeeds when T is uint;
            // an unknown handle throws KeyNotFoundException.
            return (T)this.TextureHandles[handle];
        }

        /// <summary>
        /// Destroys the texture in the graphics system.
        /// </summary>
        /// <param name="texture">The texture.</param>
        public void DestroyTexture(Texture texture)
        {
            // The GL name is deleted before the entry is removed; the Texture keeps its
            // TextureHandle and NativePointer values, so using them afterwards fails the
            // dictionary lookup.
            uint textureId = (uint)this.TextureHandles[texture.TextureHandle];
            GL.DeleteTextures(1, ref textureId);
            this.TextureHandles.Remove(texture.TextureHandle);
            texture.IsUploaded = false;
        }

        /// <summary>
        /// Sets the Texture data
        /// </summary>
        /// <param name="texture">The texture</param>
        /// <param name="data">Byte array that represents the image</param>
        public void SetData(Texture texture, byte[] data)
        {
            // Only 2D textures can be rewritten; cube maps throw before anything is bound.
            if (texture.Type != TextureType.Texture2D)
            {
                throw new NotSupportedException("Texture type " + texture.Type + " not supported");
            }

            // The texture stays bound to Texture2D after this method returns.
            GL.BindTexture(TextureTarget.Texture2D, (uint)this.TextureHandles[texture.TextureHandle]);
            switch (texture.Format)
            {
                case PixelFormat.Gray:
                    for (int i = 0; i < texture.Levels; i++)
                    {
                        // Every level is written at full size from the same buffer, and levels
                        // above 0 are then regenerated from level 0. data must hold Width*Height
                        // pixels in the given layout.
                        GL.TexImage2D(TextureTarget.Texture2D, i, PixelInternalFormat.Luminance, texture.Width, texture.Height, 0, GLPixelFormat.Luminance, PixelType.UnsignedByte, data);
                    }

                    break;
                case PixelFormat.Alpha:
                    for (int i = 0; i < texture.Levels; i++)
                    {
                        GL.TexImage2D(TextureTarget.Texture2D, i, PixelInternalFormat.Alpha, texture.Width, texture.Height, 0, GLPixelFormat.Alpha, PixelType.UnsignedByte, data);
                    }

                    break;
                case PixelFormat.LuminanceAlpha:
                    for (int i = 0; i < texture.Levels; i++)
                    {
                        GL.TexImage2D(TextureTarget.Texture2D, i, PixelInternalFormat.LuminanceAlpha, texture.Width, texture.Height, 0, GLPixelFormat.LuminanceAlpha, PixelType.UnsignedByte, data);
                    }

                    break;
                case PixelFormat.Rgb:
                case PixelFormat.Rgb32:
                    for (int i = 0; i < texture.Levels; i++)
                    {
                        // Rgb32 shares the Rgb path here and takes three bytes per pixel, unlike
                        // the packed 16-bit layout UploadTexture uses for it; Rgba16 likewise
                        // takes four bytes per pixel.
                        GL.TexImage2D(TextureTarget.Texture2D, i, PixelInternalFormat.Rgb, texture.Width, texture.Height, 0, GLPixelFormat.Rgb, PixelType.UnsignedByte, data);
                    }

                    break;
                case PixelFormat.Rgba:
                case PixelFormat.Rgba16:
                    for (int i = 0; i < texture.Levels; i++)
                    {
                        GL.TexImage2D(TextureTarget.Texture2D, i, PixelInternalFormat.Rgba, texture.Width, texture.Height, 0, GLPixelFormat.Rgba, PixelType.UnsignedByte, data);
                    }

                    break;
                default:
                    throw new InvalidOperationException("Texture format " + texture.Format + " not supported");
            }

            if (texture.Levels > 1)
            {
                // Regenerating rebuilds the levels above 0 from level 0, replacing the full-size
                // copies written in the loop.
                GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
            }
        }

        /// <summary>
        /// Sets the Texture data
        /// </summary>
        /// <param name="texture">The texture</param>
        /// <param name="dataPointer">Pointer that represents the image</param>
        /// <param name="sizeInBytes">Image size in bytes</param>
        public void SetData(Texture texture, IntPtr dataPointer, int sizeInBytes)
        {
            if (texture.Type != TextureType.Texture2D)
            {
                throw new NotSupportedException("Texture type " + texture.Type + " not supported");
            }

            // Behaves like the byte array overload, but GL reads directly from dataPointer, which
            // must address Width*Height pixels in the format's layout.
            GL.BindTexture(TextureTarget.Texture2D, (uint)this.TextureHandles[texture.TextureHandle]);
            switch (texture.Format)
            {
                case PixelFormat.Gray:
                    for (int i = 0; i < texture.Levels; i++)
                    {
                        GL.TexImage2D(TextureTarget.Texture2D, i, PixelInternalFormat.Luminance, texture.Width, texture.Height, 0, GLPixelFormat.Luminance, PixelType.UnsignedByte, dataPointer);
                    }

                    break;
                case PixelFormat.Alpha:
                    for (int i = 0; i < texture.Levels; i++)
                    {
                        GL.TexImage2D(TextureTarget.Texture2D, i, PixelInternalFormat.Alpha, texture.Width, texture.Height, 0, GLPixelFormat.Alpha, PixelType.UnsignedByte, dataPointer);
                    }

                    break;
                case PixelFormat.LuminanceAlpha:
                    for (int i = 0; i < texture.Levels; i++)
                    {
                        GL.TexImage2D(TextureTarget.Texture2D, i, PixelInternalFormat.LuminanceAlpha, texture.Width, texture.Height, 0, GLPixelFormat.LuminanceAlpha, PixelType.UnsignedByte, dataPointer);
                    }

                    break;
                case PixelFormat.Rgb:
                case PixelFormat.Rgb32:
                    for (int i = 0; i < texture.Levels; i++)
                    {
                        GL.TexImage2D(TextureTarget.Texture2D, i, PixelInternalFormat.Rgb, texture.Width, texture.Height, 0, GLPixelFormat.Rgb, PixelType.UnsignedByte, dataPointer);
                    }

                    break;
                case PixelFormat.Rgba:
                case PixelFormat.Rgba16:
                    for (int i = 0; i < texture.Levels; i++)
                    {
                        GL.TexImage2D(TextureTarget.Texture2D, i, PixelInternalFormat.Rgba, texture.Width, texture.Height, 0, GLPixelFormat.Rgba, PixelType.UnsignedByte, dataPointer);
                    }

                    break;
                default:
                    throw new InvalidOperationException("Texture format " + texture.Format + " not supported");
            }

            if (texture.Levels > 1)
            {
                // As in the byte array overload, levels above 0 are rebuilt from level 0.
                GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
            }
        }

        /// <summary>
        /// Gets the texture data
        /// </summary>
        /// <param name="texture">The texture</param>
        /// <returns>The texture data</returns>
        public Color[] GetData(Texture texture)
        {
            // A texture that was never uploaded, or has been destroyed, returns null without
            // touching GL.
            if (!texture.IsUploaded)
            {
                return null;
            }

            // One Color per pixel of level 0; ReadPixels fills it as RGBA unsigned bytes starting
            // at pixel (0,0).
            Color[] textureData = new Color[texture.Width * texture.Height];

            // The current framebuffer is saved so it can be rebound on both the failure and
            // success paths.
            GL.GetInteger(GetPName.FramebufferBinding, out int previousFramebufferHandle);

            int framebufferHandle;
            GL.GenFramebuffers(1, out framebufferHandle);

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, framebufferHandle);
            int renderbufferHandle;
            GL.GenRenderbuffers(1, out renderbufferHandle);

            const FramebufferAttachment framebufferAttachmentColor = FramebufferAttachment.ColorAttachment0;
            // Level 0 of the texture becomes the color attachment, so only that level is read
            // back.
            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, framebufferAttachmentColor, TextureTarget.Texture2D, (uint)this.TextureHandles[texture.TextureHandle], 0);

            GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, renderbufferHandle);
            const RenderbufferStorage depthStorage = RenderbufferStorage.DepthComponent16;
            // A 16-bit depth renderbuffer of the texture's size is attached alongside the color
            // texture.
            GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, depthStorage, texture.Width, texture.Height);
            const FramebufferAttachment framebufferAttachmentDepth = FramebufferAttachment.DepthAttachment;
            GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, framebufferAttachmentDepth, RenderbufferTarget.Renderbuffer, renderbufferHandle);

            var framebufferStatus = GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer);
            // On an incomplete framebuffer the temporary objects are released and this returns
            // early.
            if (FramebufferErrorCode.FramebufferComplete != (FramebufferErrorCode)framebufferStatus)
            {
                // The previous framebuffer is rebound before the temporary objects are deleted.
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, previousFramebufferHandle);
                GL.DeleteRenderbuffers(1, ref renderbufferHandle);
                GL.DeleteFramebuffers(1, ref framebufferHandle);
                return null;
            }

            // Reads Width x Height pixels from the bound framebuffer, whose color attachment is
            // this texture.
            GL.ReadPixels(0, 0, texture.Width, texture.Height, GLPixelFormat.Rgba, PixelType.UnsignedByte, textureData);

            const FramebufferAttachment clearFramebufferAttachmentDepth = FramebufferAttachment.DepthAttachment;
            // The depth renderbuffer is detached before the renderbuffer and framebuffer are
            // deleted.
            GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, clearFramebufferAttachmentDepth, RenderbufferTarget.Renderbuffer, 0);
            GL.DeleteRenderbuffers(1, ref renderbufferHandle);
            GL.DeleteFramebuffers(1, ref framebufferHandle);
            // Binding back the framebuffer bound before, so later rendering goes where it went.
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, previousFramebufferHandle);

            return textureData;
        }

        public void Dispose()
        {
            // Only finalization is suppressed; GL textures still listed in TextureHandles are not
            // deleted here and are released only through DestroyTexture.
            GC.SuppressFinalize(this);
        }
    }
}
