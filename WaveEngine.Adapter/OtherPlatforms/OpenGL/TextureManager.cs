/*
 * Moves engine Texture objects into OpenGL and keeps a table from engine-side handles to GL
 * texture names, so later calls can find the GL object again. UploadTexture creates a GL name,
 * fills each mip level of a 2D or cube texture from texture.Data, files the name under the current
 * counter value, writes that value into texture.TextureHandle, then drops Data and sets
 * IsUploaded. SetData, GetData and DestroyTexture all find the GL name through
 * texture.TextureHandle in TextureHandles, so UploadTexture must have run first; an unknown handle
 * makes the dictionary throw KeyNotFoundException. GetData reads pixels back through a temporary
 * framebuffer and then binds back the framebuffer that was bound before. Every call works on
 * whichever GL context is current on the calling thread.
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
    /// OpenTK Texture manager.
    /// </summary>
    public class TextureManager : ITextureManager, IDisposable
    {
        /// <summary>
        /// Raw GL enum values kept as ints; the code below casts them to PixelInternalFormat or
        /// TextureParameterName where they are passed to GL.
        /// </summary>
        public static readonly int Etc1Rgb8Oes = 0x8D64;
        public static readonly int CompressedRgbaPvrtc2Bppv1Img = 0x8C03;
        public static readonly int CompressedRgbaPvrtc4Bppv1Img = 0x8C02;
        /// <summary>
        /// Used as a TextureParameterName so that UploadTexture can set the highest mip level a 2D
        /// texture may sample.
        /// </summary>
        public static readonly int TextureMaxLevel = 0x813D;

        /// <summary>
        /// The texture handles.
        /// </summary>
        public Dictionary<uint, object> TextureHandles { get; private set; }

        /// <summary>
        /// The texture count.
        /// </summary>
        private uint textureCount;

        /// <summary>
        /// The graphics.
        /// </summary>
        private Graphics graphics;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureManager"/> class.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        public TextureManager(Graphics graphics)
        {
            // Keys are engine handles taken from textureCount; values are GL texture names boxed
            // as uint. Readers unbox them with (uint) or (UInt32), so any other value type stored
            // here would throw InvalidCastException on lookup.
            this.TextureHandles = new Dictionary<uint, object>();
            // The counter only ever goes up, and DestroyTexture does not give handles back, so
            // each upload gets a new key. Being a uint, it wraps to 0 after 2^32 uploads, and Add
            // then throws ArgumentException if that key is still present.
            this.textureCount = 0;
            this.graphics = graphics;
        }

        /// <summary>
        /// Uploads the texture.
        /// </summary>
        /// <param name="texture">The Texture.</param>
        /// <exception cref="System.NotSupportedException">Texture type  + texture.Type +  not supported</exception>
        public void UploadTexture(Texture texture)
        {
            uint textureId;
            // The name is created before the type is checked; the same number later becomes
            // texture.NativePointer and the value stored in TextureHandles.
            GL.GenTextures(1, out textureId);

            // Each level's size starts from level 0 and is halved after every level, clamped at 1.
            // For 256x64 with 9 levels this gives 256x64, 128x32, 64x16, 32x8, 16x4, 8x2, 4x1,
            // 2x1, 1x1. The cube path keeps its own size.
            int mipWidth = texture.Width;
            int mipHeight = texture.Height;

            switch (texture.Type)
            {
                case TextureType.Texture2D:
                    {
                        // Binding first makes the TexParameter and TexImage2D calls below act on
                        // this new texture.
                        GL.BindTexture(TextureTarget.Texture2D, textureId);
                        // The top mip level is set to Levels - 1, so sampling uses only the levels
                        // uploaded below; for example, Levels 4 allows levels 0 through 3.
                        GL.TexParameter(TextureTarget.Texture2D, (TextureParameterName)OpenGL.TextureManager.TextureMaxLevel, texture.Levels - 1);
                        // Coordinates outside 0..1 are clamped to the edge texels on both axes,
                        // with no wrapping.
                        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
                        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
                        // Trilinear filtering is used only when extra mip levels exist; a
                        // single-level texture gets plain linear minification.
                        if (texture.Levels > 1)
                        {
                            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.LinearMipmapLinear);
                        }
                        else
                        {
                            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
                        }

                        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);

                        // With no Data, the texture gets its parameters and a handle but no
                        // storage; SetData can give it pixels later.
                        if (texture.Data != null)
                        {
                            // For a 2D texture only face 0 is read, so Data[0][i] holds the bytes
                            // for mip level i at the current mipWidth x mipHeight.
                            switch (texture.Format)
                            {
                                // Alpha holds one unsigned byte per texel, so level i needs
                                // mipWidth * mipHeight bytes.
                                case PixelFormat.Alpha:
                                    for (int i = 0; i < texture.Levels; i++)
                                    {
                                        GL.TexImage2D(
                                                      TextureTarget.Texture2D,
                                                      i,
                                                      (PixelInternalFormat)All.Alpha,
                                                      mipWidth,
                                                      mipHeight,
                                                      0,
                                                      (GLPixelFormat)All.Alpha,
                                                      PixelType.UnsignedByte,
                                                      texture.Data[0][i]);

                                        // The next level is half the size, and the clamp keeps a
                                        // side at 1 once it reaches it; for example, a 3-wide
                                        // level becomes 1, then stays 1.
                                        mipWidth /= 2;
                                        mipHeight /= 2;
                                        if (mipWidth < 1)
                                        {
                                            mipWidth = 1;
                                        }

                                        if (mipHeight < 1)
                                        {
                                            mipHeight = 1;
                                        }
                                    }

                                    break;
                                // Luminance is also one byte per texel and stored with a matching
                                // internal format.
                                case PixelFormat.Luminance:
                                    for (int i = 0; i < texture.Levels; i++)
                                    {
                                        GL.TexImage2D(
                                                      TextureTarget.Texture2D,
                                                      i,
                                                      (PixelInternalFormat)All.Luminance,
                                                      mipWidth,
                                                      mipHeight,
                                                      0,
                                                      (GLPixelFormat)All.Luminance,
                                                      PixelType.UnsignedByte,
                                                      texture.Data[0][i]);

                                        mipWidth /= 2;
                                        mipHeight /= 2;
                                        if (mipWidth < 1)
                                        {
                                            mipWidth = 1;
                                        }

                                        if (mipHeight < 1)
                                        {
                                            mipHeight = 1;
                                        }
                                    }

                                    break;
                                // LuminanceAlpha holds two bytes per texel, luminance then alpha.
                                case PixelFormat.LuminanceAlpha:
                                    for (int i = 0; i < texture.Levels; i++)
                                    {
                                        GL.TexImage2D(
                                                      TextureTarget.Texture2D,
                                                      i,
                                                      (PixelInternalFormat)All.LuminanceAlpha,
                                                      mipWidth,
                                                      mipHeight,
                                                      0,
                                                      (GLPixelFormat)All.LuminanceAlpha,
                                                      PixelType.UnsignedByte,
                                                      texture.Data[0][i]);

                                        mipWidth /= 2;
                                        mipHeight /= 2;
                                        if (mipWidth < 1)
                                        {
                                            mipWidth = 1;
                                        }

                                        if (mipHeight < 1)
                                        {
                                            mipHeight = 1;
                                        }
                                    }

                                    break;
                                // Rgba holds four unsigned bytes per texel.
                                case PixelFormat.Rgba:
                                    for (int i = 0; i < texture.Levels; i++)
                                    {
                                        GL.TexImage2D(
                                                      TextureTarget.Texture2D,
                                                      i,
                                                      (PixelInternalFormat)All.Rgba,
                                                      mipWidth,
                                                      mipHeight,
                                                      0,
                                                      (GLPixelFormat)All.Rgba,
                                                      PixelType.UnsignedByte,
                                                      texture.Data[0][i]);

                                        mipWidth /= 2;
                                        mipHeight /= 2;
                                        if (mipWidth < 1)
                                        {
                                            mipWidth = 1;
                                        }

                                        if (mipHeight < 1)
                                        {
                                            mipHeight = 1;
                                        }
                                    }

                                    break;
                                // Rgb holds three unsigned bytes per texel, so rows of odd width
                                // do not fall on 4-byte boundaries.
                                case PixelFormat.Rgb:
                                    for (int i = 0; i < texture.Levels; i++)
                                    {
                                        GL.TexImage2D(
                                                      TextureTarget.Texture2D,
                                                      i,
                                                      (PixelInternalFormat)All.Rgb,
                                                      mipWidth,
                                                      mipHeight,
                                                      0,
                                                      (GLPixelFormat)All.Rgb,
                                                      PixelType.UnsignedByte,
                                                      texture.Data[0][i]);

                                        mipWidth /= 2;
                                        mipHeight /= 2;
                                        if (mipWidth < 1)
                                        {
                                            mipWidth = 1;
                                        }

                                        if (mipHeight < 1)
                                        {
                                            mipHeight = 1;
                                        }
                                    }

                                    break;
                                // Rgb565 is sent as packed 16-bit values into an Rgb internal
                                // format, so each texel is 2 bytes here rather than 3.
                                case PixelFormat.Rgb565:
                                    for (int i = 0; i < texture.Levels; i++)
                                    {
                                        GL.TexImage2D(
                                                      TextureTarget.Texture2D,
                                                      i,
                                                      (PixelInternalFormat)All.Rgb,
                                                      mipWidth,
                                                      mipHeight,
                                                      0,
                                                      (GLPixelFormat)All.Rgb,
                                                      PixelType.UnsignedShort565,
                                                      texture.Data[0][i]);

                                        mipWidth /= 2;
                                        mipHeight /= 2;
                                        if (mipWidth < 1)
                                        {
                                            mipWidth = 1;
                                        }

                                        if (mipHeight < 1)
                                        {
                                            mipHeight = 1;
                                        }
                                    }

                                    break;
                                // Rgba4444 is sent as packed 16-bit values into an Rgba internal
                                // format, 2 bytes per texel.
                                case PixelFormat.Rgba4444:
                                    for (int i = 0; i < texture.Levels; i++)
                                    {
                                        GL.TexImage2D(
                                                      TextureTarget.Texture2D,
                                                      i,
                                                      (PixelInternalFormat)All.Rgba,
                                                      mipWidth,
                                                      mipHeight,
                                                      0,
                                                      (GLPixelFormat)All.Rgba,
                                                      PixelType.UnsignedShort4444,
                                                      texture.Data[0][i]);

                                        mipWidth /= 2;
                                        mipHeight /= 2;
                                        if (mipWidth < 1)
                                        {
                                            mipWidth = 1;
                                        }

                                        if (mipHeight < 1)
                                        {
                                            mipHeight = 1;
                                        }
                                    }

                                    break;
                                // Every Compressed texture is uploaded with the Etc1Rgb8Oes
                                // internal format, and the byte count passed is the length of that
                                // level's array.
                                case PixelFormat.Compressed:
                                    for (int i = 0; i < texture.Levels; i++)
                                    {
                                        // GL takes the byte size from the array itself, so each
                                        // Data[0][i] must hold exactly the compressed bytes for
                                        // that level.
                                        GL.CompressedTexImage2D(
                                                                TextureTarget.Texture2D,
                                                                i,
                                                                (PixelInternalFormat)OpenGL.TextureManager.Etc1Rgb8Oes,
                                                                mipWidth,
                                                                mipHeight,
                                                                0,
                                                                texture.Data[0][i].Length,
                                                                texture.Data[0][i]);

                                        mipWidth /= 2;
                                        mipHeight /= 2;
                                        if (mipWidth < 1)
                                        {
                                            mipWidth = 1;
                                        }

                                        if (mipHeight < 1)
                                        {
                                            mipHeight = 1;
                                        }
                                    }

                                    break;
                                // Both PVRTC variants share one loop; only the internal format
                                // passed to GL differs.
                                case PixelFormat.Pvrtc2:
                                case PixelFormat.Pvrtc4:
                                    {
                                        // Pvrtc2 picks the 2-bits-per-pixel constant; any other
                                        // format reaching here is Pvrtc4 and picks the 4-bit one.
                                        int internalFormat = texture.Format == PixelFormat.Pvrtc2 ?
                                            OpenGL.TextureManager.CompressedRgbaPvrtc2Bppv1Img :
                                            OpenGL.TextureManager.CompressedRgbaPvrtc4Bppv1Img;

                                        // Despite the name, this holds a level index: the last
                                        // level that had both sides greater than 4.
                                        int lastMipLevelSize = 0;
                                        for (int i = 0; i < texture.Levels; i++)
                                        {
                                            // Levels with either side at 4 or less reuse the bytes
                                            // of the last larger level. For 32x32 with 6 levels,
                                            // levels 0 to 2 (32, 16, 8) send their own data and
                                            // leave the index at 2; levels 3 to 5 (4x4, 2x2, 1x1)
                                            // all send Data[0][2]. If level 0 is already 4 or
                                            // smaller, Data[0][0] is sent for every level.
                                            if (mipWidth > 4 && mipHeight > 4)
                                            {
                                                GL.CompressedTexImage2D(
                                                                        TextureTarget.Texture2D,
                                                                        i,
                                                                        (PixelInternalFormat)internalFormat,
                                                                        mipWidth,
                                                                        mipHeight,
                                                                        0,
                                                                        texture.Data[0][i].Length,
                                                                        texture.Data[0][i]);
                                                lastMipLevelSize = i;
                                            }
                                            else
                                            {
                                                GL.CompressedTexImage2D(
                                                                        TextureTarget.Texture2D,
                                                                        i,
                                                                        (PixelInternalFormat)internalFormat,
                                                                        mipWidth,
                                                                        mipHeight,
                                                                        0,
                                                                        texture.Data[0][lastMipLevelSize].Length,
                                                                        texture.Data[0][lastMipLevelSize]);
                                            }

                                            mipWidth /= 2;
                                            mipHeight /= 2;
                                            if (mipWidth < 1)
                                            {
                                                mipWidth = 1;
                                            }

                                            if (mipHeight < 1)
                                            {
                                                mipHeight = 1;
                                            }
                                        }

                                        break;
                                    }

                                // An unknown format throws before the handle is registered, so the
                                // texture keeps its Data and IsUploaded stays false.
                                default:
                                    throw new InvalidOperationException("Texture format " + texture.Format + " not supported");
                            }
                        }

                        // Unbinding stops later GL calls from changing this texture by mistake.
                        GL.BindTexture(TextureTarget.Texture2D, 0);
                        break;
                    }

                case TextureType.Cube:
                    {
                        // Cube uploads go face by face through the cube map target bound here.
                        GL.BindTexture(TextureTarget.TextureCubeMap, textureId);

                        if (texture.Data != null)
                        {
                            // Data[i] is face i, in GL's face order starting at PositiveX, because
                            // the face targets are consecutive enum values added to i.
                            for (int i = 0; i < 6; i++)
                            {
                                // Each face is treated as square with side Width; Height is not
                                // read on this path, and the size restarts for every face.
                                int size = texture.Width;
                                TextureTarget face = TextureTarget.TextureCubeMapPositiveX + i;
                                for (int mip = 0; mip < texture.Levels; ++mip)
                                {
                                    // Cube faces are always uploaded as Rgba unsigned bytes,
                                    // whatever texture.Format says, so each Data[i][mip] needs
                                    // size * size * 4 bytes.
                                    GL.TexImage2D(face, mip, (PixelInternalFormat)All.Rgba, size, size, 0, (GLPixelFormat)All.Rgba, PixelType.UnsignedByte, texture.Data[i][mip]);

                                    size /= 2;
                                    if (size < 1)
                                    {
                                        size = 1;
                                    }
                                }
                            }
                        }

                        // Unlike the 2D path, the cube map sets its parameters after the upload
                        // and sets no max level. Its nearest, non-mip filters mean only level 0 is
                        // sampled.
                        GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
                        GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
                        GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
                        GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
                        GL.BindTexture(TextureTarget.TextureCubeMap, 0);

                    }

                    break;
                default:
                    // Any other texture type throws here, after the GL name was created and before
                    // anything is registered or flagged.
                    throw new NotSupportedException("Texture type " + texture.Type + " not supported");
            }

            // Texture Handle
            this.TextureHandles.Add(this.textureCount, textureId);

            // The engine handle is the counter value, not the GL name. The GL name is exposed
            // separately through NativePointer, and Data is dropped once the pixels are in GL.
            texture.TextureHandle = this.textureCount;

            // Native Pointer
            texture.NativePointer = new IntPtr(textureId);

            // Flag the image data
            texture.Data = null;

            // Flag the texture as uploaded
            texture.IsUploaded = true;

            // Increment texture count.
            textureCount += 1;
        }

        /// <summary>
        /// Texture from handle.
        /// </summary>
        /// <typeparam name="T">The type of texture.</typeparam>
        /// <param name="handle">The handle.</param>
        /// <returns>The texture.</returns>
        public T TextureFromHandle<T>(uint handle)
        {
            // Values are boxed uint GL names, so T must be uint or object; any other T throws
            // InvalidCastException, and an unknown handle throws KeyNotFoundException.
            return (T)this.TextureHandles[handle];
        }

        /// <summary>
        /// Destroys a texture.
        /// </summary>
        /// <param name="texture">The texture</param>
        public void DestroyTexture(Texture texture)
        {
            // This unboxes the GL name stored for the handle; a texture never uploaded, or already
            // destroyed, throws KeyNotFoundException here, before anything is deleted.
            var texId = (UInt32)this.TextureHandles[texture.TextureHandle];
            GL.DeleteTextures(1, ref texId);

            // The entry is removed, but the counter is not decremented and texture.TextureHandle
            // and NativePointer keep their old values, so a second DestroyTexture throws.
            this.TextureHandles.Remove(texture.TextureHandle);

            // Flag the texture as not uploaded
            texture.IsUploaded = false;
        }

        /// <summary>
        /// Set the data with the specified texture and data.
        /// </summary>
        /// <param name="texture">The texture.</param>
        /// <param name="data">The data.</param>
        /// <exception cref="System.NotSupportedException">Texture type  + texture.Type +  not supported</exception>
        public void SetData(Texture texture, byte[] data)
        {
            // Each level is first given the same full-size data; with more than one level, the
            // smaller levels are then regenerated from level 0 at halved sizes.
            if (texture.Type != TextureType.Texture2D)
            {
                // Only 2D textures can be refilled; cube textures are rejected before any GL state
                // changes.
                throw new NotSupportedException("Texture type " + texture.Type + " not supported");
            }

            // The texture stays bound to the 2D target after this method returns; nothing here
            // unbinds it.
            GL.BindTexture(TextureTarget.Texture2D, (uint)this.TextureHandles[texture.TextureHandle]);

            // Rgba4444 and Rgb565 are sent as plain unsigned bytes with Rgba or Rgb layout here,
            // unlike UploadTexture's packed types, so data must hold 4 or 3 bytes per texel for
            // them. Compressed and PVRTC formats fall to the default and throw.
            switch (texture.Format)
            {
                case PixelFormat.Alpha:
                    // Every level is given the full Width x Height, so data must cover level 0 in
                    // the format's bytes per texel; for example, Alpha at 64x64 needs 4096 bytes.
                    for (int i = 0; i < texture.Levels; i++)
                    {
                        GL.TexImage2D(
                                      TextureTarget.Texture2D,
                                      i,
                                      (PixelInternalFormat)All.Alpha,
                                      texture.Width,
                                      texture.Height,
                                      0,
                                      (GLPixelFormat)All.Alpha,
                                      PixelType.UnsignedByte,
                                      data);
                    }

                    break;
                case PixelFormat.Luminance:
                    for (int i = 0; i < texture.Levels; i++)
                    {
                        GL.TexImage2D(
                                      TextureTarget.Texture2D,
                                      i,
                                      (PixelInternalFormat)All.Luminance,
                                      texture.Width,
                                      texture.Height,
                                      0,
                                      (GLPixelFormat)All.Luminance,
                                      PixelType.UnsignedByte,
                                      data);
                    }

                    break;
                case PixelFormat.LuminanceAlpha:
                    for (int i = 0; i < texture.Levels; i++)
                    {
                        GL.TexImage2D(
                                      TextureTarget.Texture2D,
                                      i,
                                      (PixelInternalFormat)All.LuminanceAlpha,
                                      texture.Width,
                                      texture.Height,
                                      0,
                                      (GLPixelFormat)All.LuminanceAlpha,
                                      PixelType.UnsignedByte,
                                      data);
                    }

                    break;
                case PixelFormat.Rgba:
                case PixelFormat.Rgba4444:
                    for (int i = 0; i < texture.Levels; i++)
                    {
                        GL.TexImage2D(
                                      TextureTarget.Texture2D,
                                      i,
                                      (PixelInternalFormat)All.Rgba,
                                      texture.Width,
                                      texture.Height,
                                      0,
                                      (GLPixelFormat)All.Rgba,
                                      PixelType.UnsignedByte,
                                      data);
                    }

                    break;
                case PixelFormat.Rgb:
                case PixelFormat.Rgb565:
                    for (int i = 0; i < texture.Levels; i++)
                    {
                        GL.TexImage2D(
                                      TextureTarget.Texture2D,
                                      i,
                                      (PixelInternalFormat)All.Rgb,
                                      texture.Width,
                                      texture.Height,
                                      0,
                                      (GLPixelFormat)All.Rgb,
                                      PixelType.UnsignedByte,
                                      data);
                    }

                    break;
                // An unsupported format throws after the texture was bound, so that binding stays
                // in place.
                default:
                    throw new InvalidOperationException("Texture format " + texture.Format + " not supported");
            }

            // With a single level nothing is regenerated, and level 0 holds exactly the supplied
            // data.
            if (texture.Levels > 1)
            {
                GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
            }
        }

        /// <summary>
        /// This works like the byte-array overload, but GL reads each level from the unmanaged
        /// memory at dataPointer. That memory must hold Width x Height texels of the format's byte
        /// layout for the duration of the call.
        /// </summary>
        public void SetData(Texture texture, IntPtr dataPointer, int sizeInBytes)
        {
            // Cube and other non-2D textures throw before the lookup, so no binding changes.
            if (texture.Type != TextureType.Texture2D)
            {
                throw new NotSupportedException("Texture type " + texture.Type + " not supported");
            }

            // A texture that was never uploaded or was destroyed has no entry, and the lookup
            // throws KeyNotFoundException.
            GL.BindTexture(TextureTarget.Texture2D, (uint)this.TextureHandles[texture.TextureHandle]);

            // As in the byte-array overload, packed formats are read as 8-bit channels, and
            // compressed formats throw.
            switch (texture.Format)
            {
                case PixelFormat.Alpha:
                    for (int i = 0; i < texture.Levels; i++)
                    {
                        GL.TexImage2D(
                                      TextureTarget.Texture2D,
                                      i,
                                      (PixelInternalFormat)All.Alpha,
                                      texture.Width,
                                      texture.Height,
                                      0,
                                      (GLPixelFormat)All.Alpha,
                                      PixelType.UnsignedByte,
                                      dataPointer);
                    }

                    break;
                case PixelFormat.Luminance:
                    for (int i = 0; i < texture.Levels; i++)
                    {
                        GL.TexImage2D(
                                      TextureTarget.Texture2D,
                                      i,
                                      (PixelInternalFormat)All.Luminance,
                                      texture.Width,
                                      texture.Height,
                                      0,
                                      (GLPixelFormat)All.Luminance,
                                      PixelType.UnsignedByte,
                                      dataPointer);
                    }

                    break;
                case PixelFormat.LuminanceAlpha:
                    for (int i = 0; i < texture.Levels; i++)
                    {
                        GL.TexImage2D(
                                      TextureTarget.Texture2D,
                                      i,
                                      (PixelInternalFormat)All.LuminanceAlpha,
                                      texture.Width,
                                      texture.Height,
                                      0,
                                      (GLPixelFormat)All.LuminanceAlpha,
                                      PixelType.UnsignedByte,
                                      dataPointer);
                    }

                    break;
                case PixelFormat.Rgba:
                case PixelFormat.Rgba4444:
                    for (int i = 0; i < texture.Levels; i++)
                    {
                        GL.TexImage2D(
                                      TextureTarget.Texture2D,
                                      i,
                                      (PixelInternalFormat)All.Rgba,
                                      texture.Width,
                                      texture.Height,
                                      0,
                                      (GLPixelFormat)All.Rgba,
                                      PixelType.UnsignedByte,
                                      dataPointer);
                    }

                    break;
                case PixelFormat.Rgb:
                case PixelFormat.Rgb565:
                    for (int i = 0; i < texture.Levels; i++)
                    {
                        GL.TexImage2D(
                                      TextureTarget.Texture2D,
                                      i,
                                      (PixelInternalFormat)All.Rgb,
                                      texture.Width,
                                      texture.Height,
                                      0,
                                      (GLPixelFormat)All.Rgb,
                                      PixelType.UnsignedByte,
                                      dataPointer);
                    }

                    break;
                default:
                    throw new InvalidOperationException("Texture format " + texture.Format + " not supported");
            }

            // GenerateMipmap rebuilds every level above 0 from level 0, replacing the full-size
            // copies written by the loop.
            if (texture.Levels > 1)
            {
                GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
            }
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <param name="texture">The texture.</param>
        /// <returns>The data.</returns>
        public Color[] GetData(Texture texture)
        {
            // Textures not uploaded, or already destroyed, return null instead of touching GL.
            if (texture.IsUploaded == false)
            {
                return null;
            }

            // One element per texel of level 0; ReadPixels fills this array directly with Rgba
            // unsigned bytes.
            Color[] data = new Color[texture.Width * texture.Height];

            // The current framebuffer binding is saved so that both exit paths can bind it back.
            GL.GetInteger(GetPName.FramebufferBinding, out int previousFramebuffer);

            int framebuffer;
            GL.GenFramebuffers(1, out framebuffer);
            // A temporary framebuffer is bound, so that the texture can be read through it as a
            // color target.
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, framebuffer);

            int renderBuffer;
            GL.GenRenderbuffers(1, out renderBuffer);

            // Level 0 of the texture is attached as the color target through the 2D target, so
            // only the base level is read back.
            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0, TextureTarget.Texture2D, (uint)this.TextureHandles[texture.TextureHandle], 0);
            GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, renderBuffer);
            // The depth renderbuffer matches the texture size, because framebuffer attachments
            // must have matching dimensions.
            GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferStorage.DepthComponent16, texture.Width, texture.Height);
            GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthAttachment, RenderbufferTarget.Renderbuffer, renderBuffer);
            // Reading is attempted only once GL reports the framebuffer as complete.
            FramebufferErrorCode status = GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer);
            if (status != FramebufferErrorCode.FramebufferComplete)
            {
                // On an incomplete framebuffer this returns early after releasing the framebuffer
                // and renderbuffer and binding back the framebuffer bound before.
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, previousFramebuffer);
                GL.DeleteRenderbuffers(1, ref renderBuffer);
                GL.DeleteFramebuffers(1, ref framebuffer);
                return null;
            }

            // Pixels are read from the attached texture starting at (0,0), covering the full Width
            // x Height.
            GL.ReadPixels(0, 0, texture.Width, texture.Height, GLPixelFormat.Rgba, PixelType.UnsignedByte, data);

            // The depth attachment is detached before the renderbuffer is deleted, and the
            // framebuffer is then deleted.
            GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthAttachment, RenderbufferTarget.Renderbuffer, 0);
            GL.DeleteRenderbuffers(1, ref renderBuffer);

            GL.DeleteFramebuffers(1, ref framebuffer);
            // Binding back the framebuffer bound before keeps later drawing where it went.
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, previousFramebuffer);

            return data;
        }

        /// <summary>
        /// Disposes a texture manager instance.
        /// </summary>
        public void Dispose()
        {
            // Only finalization is suppressed; no GL objects are released here, so textures are
            // freed only through DestroyTexture.
            GC.SuppressFinalize(this);
        }
    }
}
