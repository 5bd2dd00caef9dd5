/*
 * Creates GPU objects (command queues, pipelines, textures, buffers, shaders, samplers, frame
 * buffers, resource layouts and sets) in two steps. Each public method first passes its arguments
 * to the context's validation layer, then hands the same arguments to an abstract Internal method
 * that a backend subclass implements. Convenience overloads all lead into one full overload:
 * textures get a default sampler description and no initial data, and buffers turn their data into
 * a raw pointer. The overload that takes a width and height builds a color texture and a depth
 * texture itself, then wraps them as attachments.
 */
using System;
using System.Runtime.CompilerServices;

namespace WaveEngine.Common.Graphics
{
    public abstract class ResourceFactory
    {
        /// <summary>
        /// Supplied by the backend and read on every create call, only to reach its
        /// ValidationLayer.
        /// </summary>
        protected abstract GraphicsContext GraphicsContext { get; }

        public CommandQueue CreateCommandQueue(CommandQueueType queueType = CommandQueueType.Graphics)
        {
            // The null-conditional call runs validation only when the context has a validation
            // layer. When it runs, it comes before the backend call, so arguments are checked
            // before anything native is created.
            this.GraphicsContext.ValidationLayer?.CreateCommandQueueValidation(queueType);
            return this.CreateCommandQueueInternal(queueType);
        }

        public GraphicsPipelineState CreateGraphicsPipeline(ref GraphicsPipelineDescription description)
        {
            this.GraphicsContext.ValidationLayer?.CreateGraphicsPipelineValidation(ref description);
            return this.CreateGraphicsPipelineInternal(ref description);
        }

        public ComputePipelineState CreateComputePipeline(ref ComputePipelineDescription description)
        {
            this.GraphicsContext.ValidationLayer?.CreateComputePipelineValidation(ref description);
            return this.CreateComputePipelineInternal(ref description);
        }

        public Texture CreateTexture(ref TextureDescription description)
        {
            // Copied into a local because the full overload takes the sampler description by ref.
            // Null data means the texture is created with no initial contents.
            SamplerStateDescription stateDescription = SamplerStates.LinearWrap;
            return this.CreateTexture(null, ref description, ref stateDescription);
        }

        public Texture CreateTexture(DataBox[] data, ref TextureDescription description)
        {
            SamplerStateDescription stateDescription = SamplerStates.LinearWrap;
            return this.CreateTexture(data, ref description, ref stateDescription);
        }

        /// <summary>
        /// Every texture overload ends here, so validation and creation happen exactly once per
        /// texture.
        /// </summary>
        public Texture CreateTexture(DataBox[] data, ref TextureDescription description, ref SamplerStateDescription samplerState)
        {
            this.GraphicsContext.ValidationLayer?.CreateTextureValidation(data, ref description, ref samplerState);
            return this.CreateTextureInternal(data, ref description, ref samplerState);
        }

        public Buffer CreateBuffer(ref BufferDescription description)
        {
            // Passes IntPtr.Zero as the data pointer and leaves its meaning to the backend.
            return this.CreateBuffer(IntPtr.Zero, ref description);
        }

        public Buffer CreateBuffer<T>(T[] data, ref BufferDescription description)
            where T : struct
        {
            // Pinning stops the garbage collector from moving the array while the backend reads
            // from its address. The handle is freed as soon as creation returns, so the pointer is
            // only valid for the duration of the inner call.
            var handle = System.Runtime.InteropServices.GCHandle.Alloc(data, System.Runtime.InteropServices.GCHandleType.Pinned);
            var buffer = this.CreateBuffer(handle.AddrOfPinnedObject(), ref description);
            handle.Free();
            return buffer;
        }

        public Buffer CreateBuffer<T>(ref T data, ref BufferDescription description)
            where T : struct
        {
            unsafe
            {
                // Takes the address of the struct passed by ref without pinning it. The pointer is
                // handed on only for the duration of the call.
                IntPtr dataPointer = (IntPtr)Unsafe.AsPointer(ref data);
                return this.CreateBuffer(dataPointer, ref description);
            }
        }

        public Buffer CreateBuffer(IntPtr data, ref BufferDescription description)
        {
            this.GraphicsContext.ValidationLayer?.CreateBufferValidation(data, ref description);
            return this.CreateBufferInternal(data, ref description);
        }

        public Shader CreateShader(ref ShaderDescription description)
        {
            this.GraphicsContext.ValidationLayer?.CreateShaderValidation(ref description);
            return this.CreateShaderInternal(ref description);
        }

        public SamplerState CreateSamplerState(ref SamplerStateDescription description)
        {
            this.GraphicsContext.ValidationLayer?.CreateSamplerStateValidation(ref description);
            return this.CreateSamplerStateInternal(ref description);
        }

        public FrameBuffer CreateFrameBuffer(
            uint width,
            uint height,
            PixelFormat colorTargetPixelFormat = PixelFormat.R8G8B8A8_UNorm,
            PixelFormat depthTargetPixelFormat = PixelFormat.D24_UNorm_S8_UInt)
        {
            // The color target is flagged both ShaderResource and RenderTarget, so it can be drawn
            // into and later sampled. It has one mip level, one layer and no multisampling.
            TextureDescription colorTextureDescription = new TextureDescription
            {
                Format = colorTargetPixelFormat,
                Width = width,
                Height = height,
                Depth = 1,
                ArraySize = 1,
                Faces = 1,
                Flags = TextureFlags.ShaderResource | TextureFlags.RenderTarget,
                CpuAccess = ResourceCpuAccess.None,
                MipLevels = 1,
                Type = TextureType.Texture2D,
                Usage = ResourceUsage.Default,
                SampleCount = TextureSampleCount.None,
            };
            Texture colorTex = this.CreateTexture(ref colorTextureDescription);

            // The depth target has the same size and single-level layout as the color target but
            // carries only the DepthStencil flag.
            TextureDescription depthTextureDescription = new TextureDescription
            {
                Format = depthTargetPixelFormat,
                Width = width,
                Height = height,
                Depth = 1,
                ArraySize = 1,
                Faces = 1,
                Flags = TextureFlags.DepthStencil,
                CpuAccess = ResourceCpuAccess.None,
                MipLevels = 1,
                Type = TextureType.Texture2D,
                Usage = ResourceUsage.Default,
                SampleCount = TextureSampleCount.None,
            };
            Texture depthTex = this.CreateTexture(ref depthTextureDescription);

            FrameBufferAttachment depthAttachment = new FrameBufferAttachment(depthTex, 0, 1);
            FrameBufferAttachment[] colorAttachments = new FrameBufferAttachment[]
            {
                new FrameBufferAttachment(colorTex, 0, 1),
            };
            // disposeAttachments is left at its default of true for the two textures created
            // above.
            return this.CreateFrameBuffer(depthAttachment, colorAttachments);
        }

        public FrameBuffer CreateFrameBuffer(FrameBufferAttachment? depthTarget, FrameBufferAttachment[] colorTargets, bool disposeAttachments = true)
        {
            this.GraphicsContext.ValidationLayer?.CreateFrameBufferValidation(depthTarget, colorTargets, disposeAttachments);
            return this.CreateFrameBufferInternal(depthTarget, colorTargets, disposeAttachments);
        }

        public ResourceLayout CreateResourceLayout(ref ResourceLayoutDescription description)
        {
            this.GraphicsContext.ValidationLayer?.CreateResourceLayoutValidation(ref description);
            return this.CreateResourceLayoutInternal(ref description);
        }

        public ResourceSet CreateResourceSet(ref ResourceSetDescription description)
        {
            this.GraphicsContext.ValidationLayer?.CreateResourceSetValidation(ref description);
            return this.CreateResourceSetInternal(ref description);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected abstract CommandQueue CreateCommandQueueInternal(CommandQueueType queueType = CommandQueueType.Graphics);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected abstract GraphicsPipelineState CreateGraphicsPipelineInternal(ref GraphicsPipelineDescription description);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected abstract ComputePipelineState CreateComputePipelineInternal(ref ComputePipelineDescription description);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected abstract Texture CreateTextureInternal(DataBox[] data, ref TextureDescription description, ref SamplerStateDescription samplerState);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected abstract Buffer CreateBufferInternal(IntPtr data, ref BufferDescription description);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected abstract Shader CreateShaderInternal(ref ShaderDescription description);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected abstract SamplerState CreateSamplerStateInternal(ref SamplerStateDescription description);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected abstract FrameBuffer CreateFrameBufferInternal(FrameBufferAttachment? depthTarget, FrameBufferAttachment[] colorTargets, bool disposeAttachments);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected abstract ResourceLayout CreateResourceLayoutInternal(ref ResourceLayoutDescription description);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected abstract ResourceSet CreateResourceSetInternal(ref ResourceSetDescription description);
    }
}
