/*
 * Wraps one GL framebuffer object and tracks which color textures and which depth texture or
 * renderbuffer are attached to it. The depth setter, the count setter and SetColorAttachment issue
 * GL calls against whatever framebuffer is bound to the Framebuffer target, so the caller must
 * bind FramebufferId first. After attaching, UpdateFramebufferStatus selects the draw buffers for
 * multiple render targets when enabled and verifies completeness. Dispose deletes the framebuffer
 * name.
 */
using System;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace WaveEngine.OpenGL
{
    public class GLFramebuffer : IDisposable
    {
        private const int MaxColorAttachment = 4;

        private bool disposed;
        public uint FramebufferId;
        private uint depthAttachmentHandle;
        /// <summary>
        /// Holds up to MaxColorAttachment texture names indexed by color slot; 0 marks a detached
        /// slot.
        /// </summary>
        private uint[] textureAttachmentHandles;
        private int textureAttachmentCount;
        private bool depthAsTexture;
        private bool isMRTSupported;

        /// <summary>
        /// Cached draw-buffer list passed to the draw-buffers call; it only grows, and entry i is
        /// always ColorAttachment0 + i.
        /// </summary>
        private DrawBuffersEnum[] drawBufferAttachments;

        private delegate void drawBufferDelegate(int n, DrawBuffersEnum[] attachments);

        private drawBufferDelegate drawBufferImplementation;

        public uint DepthAttachmentHandle
        {
            get
            {
                return this.depthAttachmentHandle;
            }

            set
            {
                // Only a changed handle reaches GL, so assigning the same value twice attaches
                // once.
                if (this.depthAttachmentHandle != value)
                {
                    this.depthAttachmentHandle = value;

                    // depthAsTexture, fixed at construction, decides whether the handle is
                    // attached as a texture or as a renderbuffer name.
                    if (this.depthAsTexture)
                    {
                        GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthAttachment, TextureTarget.Texture2D, this.depthAttachmentHandle, 0);
                    }
                    else
                    {
                        GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthAttachment, RenderbufferTarget.Renderbuffer, this.depthAttachmentHandle);
                    }
                }
            }
        }

        public int TextureAttachmentCount
        {
            get
            {
                return this.textureAttachmentCount;
            }

            set
            {
                if (this.textureAttachmentCount != value)
                {
                    // Shrinking detaches the slots beyond the new count, e.g. going from 3 to 1
                    // clears slots 1 and 2; growing attaches nothing, so SetColorAttachment must
                    // fill the new slots.
                    if (value < this.textureAttachmentCount)
                    {
                        for (int i = value; i < this.textureAttachmentCount; i++)
                        {
                            this.SetColorAttachment(i, 0);
                        }
                    }

                    this.textureAttachmentCount = value;
                }
            }
        }

        public GLFramebuffer(bool depthAsTexture, bool isMRTSupported, int glVersion)
        {
            this.disposed = false;

            GL.GenFramebuffers(1, out this.FramebufferId);

            this.textureAttachmentHandles = new uint[MaxColorAttachment];
            this.textureAttachmentCount = 0;

            this.depthAsTexture = depthAsTexture;
            this.isMRTSupported = isMRTSupported;

            this.drawBufferImplementation = new drawBufferDelegate(GL.DrawBuffers);
        }

        /// <summary>
        /// Wraps an existing framebuffer name without generating one; isMRTSupported stays false
        /// here, so UpdateFramebufferStatus skips the draw-buffer delegate, which this constructor
        /// does not set.
        /// </summary>
        public GLFramebuffer(uint framebufferId)
        {
            this.disposed = false;
            this.FramebufferId = framebufferId;

            this.textureAttachmentHandles = new uint[MaxColorAttachment];
            this.textureAttachmentCount = 0;
        }

        /// <summary>
        /// slot must be 0 to 3 to fit the handle array; a handle of 0 detaches the slot.
        /// </summary>
        public void SetColorAttachment(int slot, uint textureHandle)
        {
            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0 + slot, TextureTarget.Texture2D, textureHandle, 0);
            this.textureAttachmentHandles[slot] = textureHandle;
        }

        public void UpdateFramebufferStatus()
        {
            // Set current draw buffers, if multiple render target support is enabled
            if (this.isMRTSupported)
            {
                // The array is resized only when too small and only the new tail is filled, e.g.
                // from null with count 2 it becomes {ColorAttachment0, ColorAttachment1}; a later
                // count of 1 keeps both entries but passes n = 1, so only the first is used.
                if (this.drawBufferAttachments == null || this.drawBufferAttachments.Length < this.textureAttachmentCount)
                {
                    int oldArraySize = this.drawBufferAttachments != null ? this.drawBufferAttachments.Length : 0;

                    Array.Resize(ref this.drawBufferAttachments, this.textureAttachmentCount);

                    for (int i = oldArraySize; i < this.textureAttachmentCount; i++)
                    {
                        this.drawBufferAttachments[i] = DrawBuffersEnum.ColorAttachment0 + i;
                    }
                }

                this.drawBufferImplementation(this.textureAttachmentCount, this.drawBufferAttachments);
            }

            // Check framebuffer state
            FramebufferErrorCode status = GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer);

            // Any status other than complete throws, with the GL status in the message.
            if (status != FramebufferErrorCode.FramebufferComplete)
            {
                throw new Exception("GL: Error SetRenderTarget: " + status);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // The GL delete runs only on an explicit Dispose, and it also deletes a
                // framebuffer wrapped by the second constructor.
                if (disposing)
                {
                    GL.DeleteFramebuffers(1, ref this.FramebufferId);
                }

                this.disposed = true;
            }
        }
    }
}
