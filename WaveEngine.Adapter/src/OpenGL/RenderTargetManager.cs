/*
 * Creates, tracks and binds OpenGL render targets and depth textures for the engine. Each created
 * object gets a handle from a counter for its kind, and its GL wrapper is stored under that handle
 * in RenderTargetHandles or DepthTextureHandles. TargetFromHandle and DepthFromHandle look those
 * wrappers up again for SetRenderTarget, GetData and other callers. SetRenderTarget switches
 * between the screen framebuffer given to the constructor and one shared off-screen framebuffer,
 * which the first CreateRenderTarget call creates and whose attachments are rewritten on every
 * off-screen binding. GetData reads pixels back through a temporary framebuffer and then restores
 * the binding that was there before.
 */
using System;
using System.Collections.Generic;

using GL = OpenTK.Graphics.OpenGL.GL;
using OTK = OpenTK.Graphics.OpenGL;

namespace WaveEngine.OpenGL
{
    using Common = WaveEngine.Common.Graphics;
    public class RenderTargetManager : Common.IRenderTargetManager, IDisposable
    {
        #region Const Fields
        private const string GL_OES_texture_half_float = "GL_OES_texture_half_float";
        private const string GL_OES_texture_float = "GL_OES_texture_float";
        private const string GL_NV_draw_buffers = "GL_NV_draw_buffers";
        private const string GL_OES_depth_texture = "GL_OES_depth_texture";
        private const int GL_MAX_COLOR_ATTACHMENTS = 36063;
        #endregion

        #region Instance Fields
        /// <summary>
        /// Created on the first read of DefaultDepthTexture; it stays null until then unless the
        /// internal setter assigns it.
        /// </summary>
        private Common.DepthTexture defaultDepthTexture;
        private bool disposed;
        /// <summary>
        /// Wraps the framebuffer id passed to the constructor; SetRenderTarget binds it when it
        /// gets no render targets.
        /// </summary>
        private GLFramebuffer screenFramebuffer;
        /// <summary>
        /// Shared by every off-screen binding and null until the first CreateRenderTarget, so
        /// SetRenderTarget with render targets needs at least one earlier CreateRenderTarget.
        /// </summary>
        private GLFramebuffer offScreenFramebuffer;
        /// <summary>
        /// Id of the framebuffer last bound by SetRenderTarget; GetData does not update it.
        /// </summary>
        private uint currentFramebufferId;
        /// <summary>
        /// Next render target handle. Handles are never reused: after creating 0 and 1 and
        /// destroying 0, the next target still gets 2.
        /// </summary>
        private uint renderTargetCount;
        /// <summary>
        /// Next depth texture handle, counted apart from render targets, so a depth texture and a
        /// render target can carry the same number.
        /// </summary>
        private uint depthTextureCount;
        private Graphics graphics;
        /// <summary>
        /// Both support flags start true in the constructor and are read only by
        /// PixelFormatSupported.
        /// </summary>
        private bool hasFloatTextureSupport;
        private bool hasHalfFloatTextureSupport;
        #endregion

        #region Properties
        public Common.DepthTexture DefaultDepthTexture
        {
            get
            {
                // Size comes from the graphics width and height at the first read; a later change
                // to those does not resize the cached texture.
                if (this.defaultDepthTexture == null)
                {
                    this.defaultDepthTexture = this.CreateDepthTexture(this.graphics.Width, this.graphics.Height);
                }

                return this.defaultDepthTexture;
            }

            internal set
            {
                this.defaultDepthTexture = value;
            }
        }

        /// <summary>
        /// Maps a render target handle to its GLRenderTarget, stored as object so TargetFromHandle
        /// can cast it to the caller's type.
        /// </summary>
        public Dictionary<uint, object> RenderTargetHandles { get; private set; }

        public Dictionary<uint, object> DepthTextureHandles { get; private set; }

        public bool RenderTargetActive { get; private set; }

        /// <summary>
        /// Set true in the constructor and handed to the off-screen framebuffer when that
        /// framebuffer is created.
        /// </summary>
        public bool IsMRTsupported { get; private set; }

        public bool IsDepthAsTextureSupported { get; private set; }
        #endregion

        #region Constructor
        public RenderTargetManager(Graphics graphics, uint screenFramebufferId)
        {
            this.disposed = false;

            this.screenFramebuffer = new GLFramebuffer(screenFramebufferId);

            this.RenderTargetHandles = new Dictionary<uint, object>();
            this.DepthTextureHandles = new Dictionary<uint, object>();

            this.renderTargetCount = 0;
            this.graphics = graphics;
            this.RenderTargetActive = false;
            this.IsMRTsupported = true;
            this.hasFloatTextureSupport = true;
            this.hasHalfFloatTextureSupport = true;
            this.IsDepthAsTextureSupported = true;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// RGBA, BGRA, RGB and RG16F always pass; RGBA16F and RGBA64F depend on the support flags;
        /// every other format returns false.
        /// </summary>
        public bool PixelFormatSupported(Common.PixelFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                case Common.PixelFormat.RGBA:
                case Common.PixelFormat.BGRA:
                case Common.PixelFormat.RGB:
                case Common.PixelFormat.RG16F:
                    return true;

                case Common.PixelFormat.RGBA16F:
                    return this.hasFloatTextureSupport;

                case Common.PixelFormat.RGBA64F:
                    return this.hasHalfFloatTextureSupport;
            }

            return false;
        }

        public Common.RenderTarget CreateRenderTarget(int width, int height, Common.PixelFormat pixelFormat)
        {
            // The format is checked first, so an unsupported format throws before the off-screen
            // framebuffer is created or a handle is used up.
            if (!this.PixelFormatSupported(pixelFormat))
            {
                throw new NotSupportedException("RenderTarget format " + pixelFormat.ToString() + " not supported");
            }

            if (this.offScreenFramebuffer == null)
            {
                this.offScreenFramebuffer = new GLFramebuffer(this.IsDepthAsTextureSupported, this.IsMRTsupported, this.graphics.GLVersion);
            }

            // One renderbuffer size limit bounds both dimensions: with a limit of 4096, 4096 x
            // 4096 passes and 4097 x 16 throws.
            GL.GetInteger(OTK.GetPName.MaxRenderbufferSize, out int maximumDimensionsParams);

            if (maximumDimensionsParams < width || maximumDimensionsParams < height)
            {
                throw new InvalidOperationException($"CreateRenderTarget failed, width and/or height is greather than [GL_MAX_RENDERBUFFER_SIZE = {maximumDimensionsParams}]");
            }

            Common.RenderTarget renderTarget = new Common.RenderTarget(width, height);
            GLRenderTarget glRenderTarget = new GLRenderTarget(this.graphics, renderTarget, pixelFormat);
            // The handle is the counter value before the increment, and it is written into the
            // returned RenderTarget so later calls can find the GL wrapper.
            this.RenderTargetHandles.Add(this.renderTargetCount, glRenderTarget);
            renderTarget.TextureHandle = this.renderTargetCount;
            this.renderTargetCount++;

            return renderTarget;
        }

        public Common.DepthTexture CreateDepthTexture(int width, int height)
        {
            // Depth textures are bounded by the same renderbuffer size limit as render targets.
            GL.GetInteger(OTK.GetPName.MaxRenderbufferSize, out int maxTextureSize);

            if (maxTextureSize < width || maxTextureSize < height)
            {
                throw new InvalidOperationException($"CreateDepthTexture failed, width and/or height is greather than [GL_MAX_RENDERBUFFER_SIZE = {maxTextureSize}]");
            }

            Common.DepthTexture depthTexture = new Common.DepthTexture()
            {
                Width = width,
                Height = height,
                Levels = 1,
                Type = Common.TextureType.Texture2D,
                Format = Common.PixelFormat.DefaultDepth
            };

            GLDepth glDepth = new GLDepth(this.graphics, depthTexture, this.IsDepthAsTextureSupported);

            // Handles are assigned as in CreateRenderTarget, but from the separate depth counter.
            this.DepthTextureHandles.Add(this.depthTextureCount, glDepth);
            depthTexture.TextureHandle = this.depthTextureCount;
            this.depthTextureCount++;

            return depthTexture;
        }

        public void DestroyRenderTarget(Common.RenderTarget renderTarget)
        {
            // An unknown or already destroyed handle is ignored, so destroying twice has no
            // effect.
            if (this.RenderTargetHandles.TryGetValue(renderTarget.TextureHandle, out object obj))
            {
                (obj as GLRenderTarget).Dispose();
                this.RenderTargetHandles.Remove(renderTarget.TextureHandle);
            }
        }

        /// <summary>
        /// Unlike DestroyRenderTarget, the dictionary indexer throws KeyNotFoundException for an
        /// unknown or already destroyed handle.
        /// </summary>
        public void DestroyDepthTexture(Common.DepthTexture depthTexture)
        {
            ((GLDepth)this.DepthTextureHandles[depthTexture.TextureHandle]).Dispose();
            this.DepthTextureHandles.Remove(depthTexture.TextureHandle);
        }

        public void SetRenderTarget(Common.DepthTexture depthTexture, params Common.RenderTarget[] renderTargets)
        {
            GLFramebuffer cachedFb;
            uint depthStencilHandle;
            var requestedRenderTargetCount = 1;

            // Screen output is chosen when the array is null or holds a single null element;
            // SetRenderTarget(depth, rtA, rtB) instead selects the off-screen framebuffer with two
            // color attachments.
            if (renderTargets == null || (renderTargets.Length == 1 && renderTargets[0] == null))
            {
                this.RenderTargetActive = false;
                cachedFb = this.screenFramebuffer;
            }
            else
            {
                this.RenderTargetActive = true;
                cachedFb = this.offScreenFramebuffer;
                requestedRenderTargetCount = renderTargets.Length;
            }

            // The chosen framebuffer is bound in both cases; for the screen framebuffer nothing
            // else changes, so the depth argument is not attached there.
            GL.BindFramebuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer, cachedFb.FramebufferId);
            this.currentFramebufferId = cachedFb.FramebufferId;

            if (depthTexture != null)
            {
                depthStencilHandle = (this.DepthFromHandle<GLDepth>(depthTexture.TextureHandle)).DepthHandle;
            }
            else
            {
                // 0 stands for no depth attachment when depthTexture is null.
                depthStencilHandle = 0;
            }

            if (this.RenderTargetActive)
            {
                // Count, depth and colors are rewritten on every call because a single off-screen
                // framebuffer serves every render target combination.
                cachedFb.TextureAttachmentCount = requestedRenderTargetCount;
                cachedFb.DepthAttachmentHandle = depthStencilHandle;

                for (var i = 0; i < requestedRenderTargetCount; i++)
                {
                    // Attachment i receives the GL texture of renderTargets[i], so the array order
                    // decides which output goes to which attachment.
                    GLRenderTarget colorHandle = this.TargetFromHandle<GLRenderTarget>(renderTargets[i].TextureHandle);
                    cachedFb.SetColorAttachment(i, colorHandle.TextureHandle);
                }

                // Runs after all attachments are set, so the status reflects the complete
                // combination.
                cachedFb.UpdateFramebufferStatus();
            }
        }

        /// <summary>
        /// Returns default(T), which is null for reference types, when the handle is not
        /// registered; the cast throws if T does not match the stored wrapper.
        /// </summary>
        public T TargetFromHandle<T>(uint handle)
        {
            if (this.RenderTargetHandles.ContainsKey(handle))
            {
                return (T)this.RenderTargetHandles[handle];
            }
            else
            {
                return default(T);
            }
        }

        public T DepthFromHandle<T>(uint handle)
        {
            if (this.DepthTextureHandles.ContainsKey(handle))
            {
                return (T)this.DepthTextureHandles[handle];
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Reads through a temporary framebuffer, then binds back the framebuffer bound before;
        /// on an incomplete status it returns null after releasing the temporary framebuffer and
        /// renderbuffer and binding back the framebuffer bound before.
        /// </summary>
        public Common.Color[] GetData(Common.RenderTarget renderTarget)
        {
            // Holds one Color per pixel, Width * Height entries, filled by ReadPixels row by row
            // from the lower-left corner.
            Common.Color[] pixelData = new Common.Color[renderTarget.Width * renderTarget.Height];

            // Saved so the caller's binding is restored on both exit paths.
            GL.GetInteger(OTK.GetPName.FramebufferBinding, out int previousFramebufferId);

            // Binding random framebuffer, for not destroying default one
            GL.GenFramebuffers(1, out uint tmpFramebufferId);
            GL.BindFramebuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer, (int)tmpFramebufferId);
            GL.GenRenderbuffers(1, out uint rb);
            // The indexer throws KeyNotFoundException for an unregistered render target.
            GLRenderTarget rt = (GLRenderTarget)this.RenderTargetHandles[renderTarget.TextureHandle];
            OTK.FramebufferAttachment attachment = OTK.FramebufferAttachment.ColorAttachment0;
            GL.FramebufferTexture2D(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer, attachment, OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, rt.TextureHandle, 0);
            GL.BindRenderbuffer(OpenTK.Graphics.OpenGL.RenderbufferTarget.Renderbuffer, rb);
            OTK.RenderbufferStorage renderBuffer = OTK.RenderbufferStorage.DepthComponent16;
            // A 16-bit depth renderbuffer of the same size is attached beside the color texture
            // before completeness is checked.
            GL.RenderbufferStorage(OpenTK.Graphics.OpenGL.RenderbufferTarget.Renderbuffer, renderBuffer, renderTarget.Width, renderTarget.Height);
            OTK.FramebufferAttachment depthAttachment = OTK.FramebufferAttachment.DepthAttachment;
            GL.FramebufferRenderbuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer, depthAttachment, OpenTK.Graphics.OpenGL.RenderbufferTarget.Renderbuffer, rb);
            var status = GL.CheckFramebufferStatus(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer);

            if (status != OTK.FramebufferErrorCode.FramebufferComplete)
            {
                GL.DeleteRenderbuffers(1, ref rb);
                GL.DeleteFramebuffers(1, ref tmpFramebufferId);
                GL.BindFramebuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer, previousFramebufferId);
                return null;
            }

            // Reads color attachment 0 of the temporary framebuffer as RGBA unsigned bytes, four
            // bytes per pixel.
            GL.ReadPixels(0, 0, renderTarget.Width, renderTarget.Height, OTK.PixelFormat.Rgba, OTK.PixelType.UnsignedByte, pixelData);

            // The renderbuffer is detached before both temporary GL objects are deleted.
            GL.FramebufferRenderbuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer, depthAttachment, OpenTK.Graphics.OpenGL.RenderbufferTarget.Renderbuffer, 0);

            GL.DeleteRenderbuffers(1, ref rb);
            GL.DeleteFramebuffers(1, ref tmpFramebufferId);
            GL.BindFramebuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer, previousFramebufferId);

            return pixelData;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // The off-screen framebuffer is released only when disposing is true.
                if (disposing)
                {
                    this.offScreenFramebuffer.Dispose();
                }

                // Setting the flag makes repeated calls do nothing.
                this.disposed = true;
            }
        }
        #endregion
    }
}
