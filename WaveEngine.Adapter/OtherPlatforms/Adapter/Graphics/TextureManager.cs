/*
 * Creates Direct3D 11 textures through SharpDX from engine Texture objects and tracks them in a
 * dictionary keyed by a numeric handle. UploadTexture picks a DXGI format and bytes-per-pixel per
 * pixel format, packs the CPU mip data into a MipmapChain, creates the GPU texture, wraps it in a
 * DXTexture, and writes the handle back onto the Texture. Later calls (GetData, UpdateTexture,
 * DestroyTexture) find the GPU object again through TextureFromHandle with that handle. The handle
 * counter only grows, so each upload gets a fresh key even after earlier textures are destroyed.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using WaveEngine.Common.Graphics;
using WaveEngineWP.Adapter.Graphics;
using Color = WaveEngine.Common.Graphics.Color;
using Device = SharpDX.Direct3D11.Device;
using Resource = SharpDX.Direct3D11.Resource;

namespace WaveEngine.Adapter.Graphics
{
    /// <summary>
    /// Implements ITextureManager for the SharpDX adapter; it owns the handle-to-DXTexture map and
    /// the counter that produces the handles.
    /// </summary>
    public class TextureManager : ITextureManager, IDisposable
    {
        /// <summary>
        /// Next handle to hand out; it is stored on the Texture and then incremented once per
        /// UploadTexture call.
        /// </summary>
        private uint textureCount;
        /// <summary>
        /// Supplies the Direct3D device used to create textures and the immediate context used to
        /// copy and map them.
        /// </summary>
        private Adapter adapter;
        private bool disposed;

        /// <summary>
        /// Values are DXTexture instances stored as object, so callers cast them back through
        /// TextureFromHandle.
        /// </summary>
        public Dictionary<uint, object> TextureHandles { get; private set; }

        public TextureManager(Adapter adapter)
        {
            this.TextureHandles = new Dictionary<uint, object>();

            this.textureCount = 0;

            this.adapter = adapter;
        }

        /// <summary>
        /// Uploads the texture's CPU data to the GPU according to its type, then marks it uploaded
        /// and drops its Data.
        /// </summary>
        public void UploadTexture(Texture texture)
        {
            switch (texture.Type)
            {
                case TextureType.Texture2D:
                    
                    // pixelSize times the current mip width gives the row size passed to AddLevel.
                    int pixelSize = 0;

                    SharpDX.DXGI.Format format;
                    switch (texture.Format)
                    {
                        case PixelFormat.R8G8B8A8_8888:
                        case PixelFormat.R8G8B8_888:
                            format = SharpDX.DXGI.Format.R8G8B8A8_UNorm;
                            pixelSize = 4;
                            break;
                        case PixelFormat.A8:
                            format = SharpDX.DXGI.Format.A8_UNorm;
                            pixelSize = 1;
                            break;
                        case PixelFormat.DXT1:
                            format = SharpDX.DXGI.Format.BC1_UNorm;
                            pixelSize = 2;
                            break;
                        case PixelFormat.DXT5:
                            format = SharpDX.DXGI.Format.BC3_UNorm;
                            pixelSize = 4;
                            break;
                        case PixelFormat.R5G6B5:
                            format = SharpDX.DXGI.Format.B5G6R5_UNorm;
                            pixelSize = 2;
                            break;
                        default:
                            // Unlike the cube map branch, an unlisted format makes a 2D upload
                            // fail here before anything is created.
                            throw new NotSupportedException("Texture format " + texture.Format + " not supported");
                    }

                    // Only face 0 of Data is read for a plain 2D texture; each level's array goes
                    // in order, level 0 first.
                    MipmapChain mipmapChain = new MipmapChain(texture.Levels);
                    int w1 = texture.Width;
                    for (int i = 0; i < texture.Levels; ++i)
                    {
                        mipmapChain.AddLevel(texture.Data[0][i], w1 * pixelSize);
                        // Halves the width for the next level and clamps it at 1, so width 5 gives
                        // row widths 5, 2, 1, 1 times pixelSize.
                        w1 /= 2;

                        if (w1 < 1)
                        {
                            w1 = 1;
                        }
                    }

                    // now we create a texture with the mipmap data
                    Texture2D texture2D = new Texture2D(
                        this.adapter.GraphicsDevice.DeviceDirect3D,
                        new Texture2DDescription
                        {
                            Width = texture.Width,
                            Height = texture.Height,
                            ArraySize = 1,
                            BindFlags = BindFlags.ShaderResource,
                            Usage = ResourceUsage.Default,
                            CpuAccessFlags = CpuAccessFlags.None,
                            Format = format,
                            MipLevels = texture.Levels,
                            OptionFlags = ResourceOptionFlags.None,
                            SampleDescription = new SharpDX.DXGI.SampleDescription(1, 0),
                        },
                        mipmapChain.Rectangles);

                    // free the memory allocated to mipmapChain because we now have it saved on texture2D
                    mipmapChain.Dispose();

                    // The handle key is the current counter value; a fresh counter value means Add
                    // does not collide.
                    this.TextureHandles.Add(this.textureCount, new DXTexture(this.adapter.GraphicsDevice.DeviceDirect3D, texture2D));
                    break;

                case TextureType.TextureCube:
                    // pixelSize and format are declared in the Texture2D section, but a switch
                    // block is one scope in C#, so this section reuses them and must assign them
                    // again.
                    pixelSize = 0;

                    switch (texture.Format)
                    {
                        case PixelFormat.R8G8B8A8_8888:
                        case PixelFormat.R8G8B8_888:
                        // default shares the RGBA case, so an unlisted format is uploaded as
                        // R8G8B8A8_UNorm instead of throwing.
                        default:
                            format = SharpDX.DXGI.Format.R8G8B8A8_UNorm;
                            pixelSize = 4;
                            break;
                        case PixelFormat.A8:
                            format = SharpDX.DXGI.Format.A8_UNorm;
                            pixelSize = 1;
                            break;
                        case PixelFormat.DXT1:
                            format = SharpDX.DXGI.Format.BC1_UNorm;
                            pixelSize = 2;
                            break;
                        case PixelFormat.DXT5:
                            format = SharpDX.DXGI.Format.BC3_UNorm;
                            pixelSize = 4;
                            break;
                        case PixelFormat.R5G6B5:
                            format = SharpDX.DXGI.Format.B5G6R5_UNorm;
                            pixelSize = 2;
                            break;
                    }

                    // Fill mipmap data
                    MipmapChain mipmapChain2 = new MipmapChain(6 * texture.Levels);
                    // Rectangles are added face by face, all levels of face 0 then face 1,
                    // matching Direct3D's subresource order of slice times MipLevels plus level;
                    // with 3 levels, face 2 level 1 is entry 7.
                    for (int f = 0; f < 6; ++f)
                    {
                        // The width restarts at full size for each face because every face has its
                        // own complete mip chain.
                        int w2 = texture.Width;

                        for (int i = 0; i < texture.Levels; ++i)
                        {
                            mipmapChain2.AddLevel(texture.Data[f][i], w2 * pixelSize);
                            w2 /= 2;

                            if (w2 < 1)
                            {
                                w2 = 1;
                            }
                        }
                    }

                    // now we create a texture with the mipmap data
                    Texture2D textureCube = new Texture2D(
                        this.adapter.GraphicsDevice.DeviceDirect3D,
                        new Texture2DDescription
                        {
                            Width = texture.Width,
                            Height = texture.Height,
                            ArraySize = 6,
                            BindFlags = BindFlags.ShaderResource,
                            Usage = ResourceUsage.Default,
                            CpuAccessFlags = CpuAccessFlags.None,
                            Format = format,
                            MipLevels = texture.Levels,
                            OptionFlags = ResourceOptionFlags.TextureCube,
                            SampleDescription = new SharpDX.DXGI.SampleDescription(1, 0),
                        },
                        mipmapChain2.Rectangles);

                    // free the memory allocated to mipmapChain because we now have it saved on texture2D
                    mipmapChain2.Dispose();

                    // ArraySize 6 with the TextureCube option flag lets the six slices be sampled
                    // as one cube map.
                    this.TextureHandles.Add(this.textureCount, new DXTexture(this.adapter.GraphicsDevice.DeviceDirect3D, textureCube));
                    break;

                case TextureType.TextureRenderTarget:
                    // Render targets default to B8G8R8A8 and switch to R8G8B8A8 only for the
                    // R8G8B8A8_8888 pixel format.
                    SharpDX.DXGI.Format formatRenderTarget = SharpDX.DXGI.Format.B8G8R8A8_UNorm;
                    if (texture.Format == PixelFormat.R8G8B8A8_8888)
                    {
                        formatRenderTarget = SharpDX.DXGI.Format.R8G8B8A8_UNorm;
                    }

                    // No initial data is given; Dynamic usage with CPU write access is what lets
                    // UpdateTexture map this texture with WriteDiscard.
                    Texture2D renderTargetTexture = new Texture2D(
                        this.adapter.GraphicsDevice.DeviceDirect3D,
                        new Texture2DDescription
                        {
                            Width = texture.Width,
                            Height = texture.Height,
                            ArraySize = 1,
                            BindFlags = BindFlags.ShaderResource,
                            Usage = ResourceUsage.Dynamic,
                            CpuAccessFlags = CpuAccessFlags.Write,
                            Format = formatRenderTarget,
                            MipLevels = 1,
                            OptionFlags = ResourceOptionFlags.None,
                            SampleDescription = new SharpDX.DXGI.SampleDescription(1, 0),
                        });

                    this.TextureHandles.Add(this.textureCount, new DXTexture(this.adapter.GraphicsDevice.DeviceDirect3D, renderTargetTexture));
                    break;
            }

            // now the texture was loaded and we can set IsUploaded = true
            texture.IsUploaded = true;
            // The Texture keeps the pre-increment counter value, so the first uploaded texture
            // gets handle 0.
            texture.TextureHandle = this.textureCount;
            // The CPU copy is released once the GPU holds it, so a second upload of the same
            // Texture would find no Data to read.
            texture.Data = null;

            this.textureCount++;
        }

        /// <summary>
        /// Reads back the top mip level of an uploaded 2D texture as Colors; it returns null when
        /// the texture is not uploaded and throws for other types.
        /// </summary>
        public Color[] GetData(Texture texture)
        {
            if (!texture.IsUploaded)
            {
                return null;
            }

            // Creates a texture from current texture and stores the data into the new texture.
            switch (texture.Type)
            {
                case TextureType.Texture2D:
                    // One Color per pixel of level 0, for example 4 by 2 pixels gives 8 entries.
                    var data = new Color[texture.Width * texture.Height];
                    var subresource = 0;
                    var offset = 0;
                    var length = data.Length;

                    // Starts at R8G8B8A8_UNorm so the staging format is always assigned, then
                    // follows the same mapping as UploadTexture.
                    SharpDX.DXGI.Format format = SharpDX.DXGI.Format.R8G8B8A8_UNorm;
                    switch (texture.Format)
                    {
                        case PixelFormat.R8G8B8A8_8888:
                        case PixelFormat.R8G8B8_888:
                            format = SharpDX.DXGI.Format.R8G8B8A8_UNorm;
                            break;
                        case PixelFormat.A8:
                            format = SharpDX.DXGI.Format.A8_UNorm;
                            break;
                        case PixelFormat.DXT1:
                            format = SharpDX.DXGI.Format.BC1_UNorm;
                            break;
                        case PixelFormat.DXT5:
                            format = SharpDX.DXGI.Format.BC3_UNorm;
                            break;
                        case PixelFormat.R5G6B5:
                            format = SharpDX.DXGI.Format.B5G6R5_UNorm;
                            break;
                    }

                    // A staging texture with CPU read access is needed because the uploaded
                    // texture has no CPU access and cannot be mapped directly.
                    SharpDX.Direct3D11.Texture2DDescription textureDescription = new SharpDX.Direct3D11.Texture2DDescription()
                    {
                        Format = format,
                        MipLevels = 1,
                        ArraySize = 1,
                        Width = texture.Width,
                        Height = texture.Height,
                        BindFlags = BindFlags.None,
                        CpuAccessFlags = CpuAccessFlags.Read,
                        SampleDescription = new SharpDX.DXGI.SampleDescription(1, 0),
                        Usage = ResourceUsage.Staging,
                        OptionFlags = ResourceOptionFlags.None,
                    };

                    // The immediate context is shared, so the copy and map run under a lock on it.
                    var context = this.adapter.GraphicsDevice.ContextDirect3D;

                    using (var textureCopy = new Texture2D(this.adapter.GraphicsDevice.DeviceDirect3D, textureDescription))
                    {
                        lock (context)
                        {
                            // Returns null if the handle is no longer in TextureHandles, since
                            // default(T) is null for a class.
                            DXTexture dxTexture = this.TextureFromHandle<DXTexture>(texture.TextureHandle);

                            // Copy the subresource from the texture we use as render target to the texture we use to read the result
                            context.CopySubresourceRegion(dxTexture.Resource.Resource, subresource, null, textureCopy, 0);

                            // Map the data from the staging texture
                            DataStream stream;
                            // Maps the staging copy for reading; the resulting DataStream points
                            // at the copied pixels.
                            context.MapSubresource(textureCopy, 0, MapMode.Read, SharpDX.Direct3D11.MapFlags.None, out stream);

                            // Get the buffer data
                            stream.ReadRange<Color>(data, offset, length);

                            stream.Dispose();
                        }
                    }

                    // The staging texture is disposed by the using block before the data returns,
                    // so only the managed array survives.
                    return data;

                default:
                    throw new ArgumentException("Can't get data of texture type " + texture.Type);
            }
        }

        /// <summary>
        /// Overwrites level 0 of an existing texture with raw bytes; an unknown handle returns
        /// without doing anything.
        /// </summary>
        internal void UpdateTexture(Texture texture, byte[] textureData)
        {
            DXTexture dxTexture = this.TextureFromHandle<DXTexture>(texture.TextureHandle);
            if (dxTexture == null)
            {
                return;
            }

            DataStream stream;
            // WriteDiscard replaces the whole previous contents, which fits the Dynamic,
            // CPU-writable textures made by the render target branch.
            this.adapter.GraphicsDevice.ContextDirect3D.MapSubresource(dxTexture.Texture, 0, MapMode.WriteDiscard, SharpDX.Direct3D11.MapFlags.None, out stream);
            stream.WriteRange(textureData);
            // Unmapping hands the written data back to the GPU; it has to follow the write before
            // the texture is used again.
            this.adapter.GraphicsDevice.ContextDirect3D.UnmapSubresource(dxTexture.Texture, 0);
        }

        /// <summary>
        /// Releases the GPU texture behind a handle and removes it from the map; an unknown handle
        /// throws KeyNotFoundException from the indexer.
        /// </summary>
        public void DestroyTexture(Texture texture)
        {
            // The flag is cleared first, so it stays false even if the lookup below throws.
            texture.IsUploaded = false;

            ((DXTexture)this.TextureHandles[texture.TextureHandle]).Dispose();
            // The removed handle is not reused, because textureCount never goes back.
            this.TextureHandles.Remove(texture.TextureHandle);
        }

        /// <summary>
        /// Looks up a handle without throwing when it is missing; a stored object of another type
        /// still makes the cast throw.
        /// </summary>
        public T TextureFromHandle<T>(uint handle)
        {
            if (this.TextureHandles.ContainsKey(handle))
            {
                return (T)this.TextureHandles[handle];
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Runs the disposing path and tells the garbage collector that no finalizer call is needed
        /// for this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only records that the manager is disposed; each GPU texture is released through
        /// DestroyTexture.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.disposed = true;
                }
            }
        }
    }
}
