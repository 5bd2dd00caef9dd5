namespace WaveEngine.OpenGL
{
    using System;
    using System.Collections.Generic;
    using WaveEngine.Common;
    using WaveEngine.Common.Graphics;
    using Math = WaveEngine.Common.Math;

    /// <summary>
    /// Graphics device class.
    /// </summary>
    public class Graphics : IGraphics
    {
        private uint vertexBufferCount;
        private uint indexBufferCount;

        private ShaderManager shaderManager;

        /// <summary>
        /// The cached vertex element properties.
        /// </summary>
        private Dictionary<int, VertexElementProperties> cachedElementProperties;

        /// <summary>
        /// The OpenGL vertex array objects.
        /// </summary>
        private Dictionary<VertexBufferFormat, uint> vertexArrayObjects;

        /// <summary>
        /// Gets OpenGL version number.
        /// </summary>
        /// <value>OpenGL version number.</value>
        internal int GLVersion { get; private set; }

        /// <summary>
        /// Gets or sets the width of the device screen.
        /// </summary>
        /// <value>The width of the device screen.</value>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the device screen.
        /// </summary>
        /// <value>The height of the device screen.</value>
        public int Height { get; set; }

        /// <summary>
        /// Gets the Texture Manager.
        /// </summary>
        /// <value>Platform-specific Texture Manager.</value>
        public ITextureManager TextureManager { get; private set; }

        /// <summary>
        /// Gets the Shader Manager.
        /// </summary>
        /// <value>Platform-specific Shader Manager.</value>
        public IShaderManager ShaderManager
        {
            get
            {
                return this.shaderManager;
            }
        }

        /// <summary>
        /// Gets the RenderTarget Manager.
        /// </summary>
        /// <value>Platform-specific RenderTarget Manager.</value>
        public IRenderTargetManager RenderTargetManager { get; private set; }

        /// <summary>
        /// Gets the OpenGL vertex buffer handles.
        /// </summary>
        public Dictionary<uint, object> VertexBufferHandles { get; private set; }

        /// <summary>
        /// Gets the OpenGL index buffer handles.
        /// </summary>
        public Dictionary<uint, object> IndexBufferHandles { get; private set; }

        /// <summary>
        /// Gets the current render state of the graphics device.
        /// </summary>
        public IRenderState RenderState { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEngine.OpenGL.Graphics"/> class.
        /// </summary>
        /// <param name="glVersion">Gl version.</param>
        /// <param name="screenWidth">Screen width.</param>
        /// <param name="screenHeight">Screen height.</param>
        /// <param name="framebufferId">Default framebuffer id.</param>
        public Graphics(int glVersion, int screenWidth, int screenHeight, uint framebufferId)
        {
            // GL version and screen size are stored before the managers are built, since each
            // manager receives this instance and RenderState reads Width and Height in its
            // constructor.
            this.GLVersion = glVersion;
            this.Width = screenWidth;
            this.Height = screenHeight;
            this.shaderManager = new ShaderManager(this);
            this.TextureManager = new TextureManager(this);
            this.RenderTargetManager = new RenderTargetManager(this, framebufferId);
            // Engine-side handles are small counters that map to the real OpenGL buffer names; the
            // maps are keyed by those counters, never by the GL names.
            this.VertexBufferHandles = new Dictionary<uint, object>();
            this.IndexBufferHandles = new Dictionary<uint, object>();
            this.vertexBufferCount = 0;
            this.indexBufferCount = 0;
            this.vertexArrayObjects = new Dictionary<VertexBufferFormat, uint>();
            this.cachedElementProperties = new Dictionary<int, VertexElementProperties>();

            // Created last because its constructor builds the default viewport and scissor from
            // Width and Height already set above.
            this.RenderState = new RenderState(this);
        }

        /// <summary>
        /// Clears the backbuffer.
        /// </summary>
        /// <param name="color">Color buffer value.</param>
        /// <param name="flags">Flags parameter.</param>
        /// <param name="depth">Depth buffer value.</param>
        /// <param name="stencil">Stencil buffer value.</param>
        public void Clear(ref Color color, ClearFlags flags, float depth, byte stencil)
        {
            // Each flag is tested on its own, so any mix of target and depth clears works,
            // including neither, which leaves an empty mask.
            bool depthBuffer = (flags & ClearFlags.DepthBuffer) != ClearFlags.None;
            bool targetBuffer = (flags & ClearFlags.TargetBuffer) != ClearFlags.None;

            // Color channels are bytes and are scaled to the 0..1 range GL expects, e.g. 255
            // becomes 1.0 and 128 about 0.502.
            OpenTK.Graphics.OpenGL.GL.ClearColor(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
            OpenTK.Graphics.OpenGL.GL.ClearDepth(depth);
            OpenTK.Graphics.OpenGL.GL.ClearStencil(stencil);
            var clear_flags = (OpenTK.Graphics.OpenGL.ClearBufferMask)0;
            if (targetBuffer)
            {
                clear_flags |= OpenTK.Graphics.OpenGL.ClearBufferMask.ColorBufferBit;
            }

            if (depthBuffer)
            {
                clear_flags |= OpenTK.Graphics.OpenGL.ClearBufferMask.DepthBufferBit;
                // Stencil is cleared together with depth; there is no separate stencil flag here,
                // so clearing depth always resets stencil to the given value.
                clear_flags |= OpenTK.Graphics.OpenGL.ClearBufferMask.StencilBufferBit;
            }

            // STEP 1: Depth mask must be enabled before clear
            bool mask = depthBuffer && !((RenderState)this.RenderState).DepthStencilDescription.DepthWriteMask;
            // glClear honours the depth write mask, so with writes turned off by the current
            // depth-stencil state the depth buffer would not be cleared at all.
            if (mask)
            {
                OpenTK.Graphics.OpenGL.GL.DepthMask(true);
            }

            // STEP 2: Clear buffers
            OpenTK.Graphics.OpenGL.GL.Clear(clear_flags);

            // STEP 3: Restore depth mask configuration
            if (mask)
            {
                // Puts the mask back to false so the GL state matches the cached depth-stencil
                // description again; skipping this would leave depth writes on behind the cache's
                // back.
                OpenTK.Graphics.OpenGL.GL.DepthMask(false);
            }

            // Invalidate the cached material
            this.shaderManager.ResetCachedMaterial();
        }

        /// <summary>
        /// Draw method for a vertex buffer already binded.
        /// </summary>
        /// <param name="numVertices">Number of vertices.</param>
        /// <param name="primitiveCount">Number of primitives.</param>
        /// <param name="primitiveType">Type of primitive.</param>
        /// <param name="vertexBuffer">Vertex buffer structure.</param>
        /// <param name="indexBuffer">Index buffer structure.</param>
        public void DrawVertexBuffer(int numVertices, int primitiveCount, PrimitiveType primitiveType, VertexBuffer vertexBuffer, IndexBuffer indexBuffer)
        {
            // The engine handle is looked up in VertexBufferHandles; a buffer never bound, or
            // already destroyed, throws KeyNotFoundException here.
            this.shaderManager.ActiveShader.SetVertexArrayObject(
                (uint)this.VertexBufferHandles[vertexBuffer.VertexBufferHandle],
                vertexBuffer.VertexBufferFormat);

            this.CacheBindIndexBuffer((uint)this.IndexBufferHandles[indexBuffer.IndexBufferHandle]);

            // Indices are always read as 16-bit values, so index buffers are limited to vertex
            // indices up to 65535.
            OpenTK.Graphics.OpenGL.GL.DrawElements(
                GLHelpers.PrimitiveDrawMode(primitiveType),
                GLHelpers.IndexCount(primitiveType, primitiveCount),
                OpenTK.Graphics.OpenGL.DrawElementsType.UnsignedShort,
                IntPtr.Zero);
        }

        /// <summary>
        /// Draw method for a vertex buffer already binded.
        /// </summary>
        /// <param name="numVertices">Number of vertices.</param>
        /// <param name="primitiveCount">Number of primitives.</param>
        /// <param name="primitiveType">Type of primitive.</param>
        /// <param name="vertexBuffer">Vertex buffer structure.</param>
        /// <param name="vertexOffset">Offset to the first vertex to draw.</param>
        /// <param name="indexBuffer">Index buffer structure.</param>
        /// <param name="indexOffset">Offset to the first index to draw.</param>
        public void DrawVertexBuffer(int numVertices, int primitiveCount, PrimitiveType primitiveType, VertexBuffer vertexBuffer, int vertexOffset, IndexBuffer indexBuffer, int indexOffset)
        {
            this.shaderManager.ActiveShader.SetVertexArrayObject(
                (uint)this.VertexBufferHandles[vertexBuffer.VertexBufferHandle],
                vertexBuffer.VertexBufferFormat);

            this.CacheBindIndexBuffer((uint)this.IndexBufferHandles[indexBuffer.IndexBufferHandle]);

            // The offset into the bound element buffer is in bytes: each ushort index is 2 bytes,
            // so indexOffset 30 starts 60 bytes in. vertexOffset is added to every index read.
            OpenTK.Graphics.OpenGL.GL.DrawElementsBaseVertex(
                GLHelpers.PrimitiveDrawMode(primitiveType),
                GLHelpers.IndexCount(primitiveType, primitiveCount),
                OpenTK.Graphics.OpenGL.DrawElementsType.UnsignedShort,
                new IntPtr(indexOffset * 2),
                vertexOffset);
        }

        /// <summary>
        /// Bind a VertexBuffer for usage in the graphics device.
        /// </summary>
        /// <param name="vertexBuffer">Vertex buffer structure.</param>
        public void BindVertexBuffer(VertexBuffer vertexBuffer)
        {
            // if not already created, create a new vertex buffer handle and store it in the vertex buffer object
            if (!vertexBuffer.Bound)
            {
                // The first bind allocates a GL buffer and an engine handle; later binds reuse
                // both and only upload data again.
                vertexBuffer.VertexBufferHandle = this.CreateVertexBufferHandle();
                vertexBuffer.Bound = true;
            }

            // Bind the specific vertex buffer handle with the real OpenGL handle.
            this.CacheBindVertexBuffer((uint)VertexBufferHandles[vertexBuffer.VertexBufferHandle]);

            // Writing the vertexdata to the vertex buffer.
            int sizeInBytes = vertexBuffer.VertexCount * vertexBuffer.VertexBufferFormat.Stride;

            // Skinned and dynamic buffers are re-uploaded often and get DynamicDraw; every other
            // buffer is treated as static.
            OpenTK.Graphics.OpenGL.BufferUsageHint bufferUsageHint = OpenTK.Graphics.OpenGL.BufferUsageHint.StaticDraw;
            if (vertexBuffer is SkinnedVertexBuffer || vertexBuffer is DynamicVertexBuffer)
            {
                bufferUsageHint = OpenTK.Graphics.OpenGL.BufferUsageHint.DynamicDraw;
            }

            // The whole buffer is re-specified on every call, so its size may change between
            // uploads; sizeInBytes is VertexCount times Stride, e.g. 100 vertices of 32 bytes is
            // 3200.
            OpenTK.Graphics.OpenGL.GL.BufferData(OpenTK.Graphics.OpenGL.BufferTarget.ArrayBuffer, new IntPtr(sizeInBytes), vertexBuffer.Data, bufferUsageHint);
        }

        /// <summary>
        /// Bind an IndexBuffer for usage in the graphics device.
        /// </summary>
        /// <param name="indexBuffer">Index buffer structure.</param>
        public void BindIndexBuffer(IndexBuffer indexBuffer)
        {
            OpenTK.Graphics.OpenGL.BufferUsageHint bufferUsageHint = OpenTK.Graphics.OpenGL.BufferUsageHint.StaticDraw;
            if (indexBuffer is DynamicIndexBuffer)
            {
                bufferUsageHint = OpenTK.Graphics.OpenGL.BufferUsageHint.DynamicDraw;
            }

            if (!indexBuffer.Bound)
            {
                uint handle = 0;
                OpenTK.Graphics.OpenGL.GL.GenBuffers(1, out handle);
                // The new buffer must be bound to the element target before BufferData, which
                // writes to whatever is bound there.
                this.CacheBindIndexBuffer(handle);

                // Size in bytes is twice the index count because indices are ushort, e.g. 36
                // indices take 72 bytes.
                OpenTK.Graphics.OpenGL.GL.BufferData<ushort>(OpenTK.Graphics.OpenGL.BufferTarget.ElementArrayBuffer, new IntPtr(indexBuffer.Data.Length * 2), indexBuffer.Data, bufferUsageHint);

                // The engine handle is recorded only after the upload, and the counter only ever
                // grows, so handles of destroyed buffers are never reused.
                this.IndexBufferHandles.Add(this.indexBufferCount, handle);
                indexBuffer.IndexBufferHandle = this.indexBufferCount;
                indexBuffer.Bound = true;
                this.indexBufferCount++;
            }
            else
            {
                this.CacheBindIndexBuffer((uint)IndexBufferHandles[indexBuffer.IndexBufferHandle]);
                OpenTK.Graphics.OpenGL.GL.BufferData<ushort>(OpenTK.Graphics.OpenGL.BufferTarget.ElementArrayBuffer, new IntPtr(indexBuffer.Data.Length * 2), indexBuffer.Data, bufferUsageHint);
            }
        }

        /// <summary>
        /// Apply a render state description to the current graphics device.
        /// </summary>
        /// <param name="description">Render state description.</param>
        /// <param name="viewport">Viewport to apply.</param>
        /// <param name="depthRange">Depth range to apply.</param>
        public void ApplyRenderState(RenderStateDescription description, ref Viewport viewport, ref DepthRange depthRange)
        {
            this.RenderState.Apply(description, ref viewport, ref depthRange);
        }

        /// <summary>
        /// Invalidates the render state.
        /// </summary>
        public void InvalidateState()
        {
            // Marks every cached state as stale so the next Apply sends all of it to GL, for use
            // after something else has changed GL state directly. Depth range has no flag and is
            // not reset here.
            this.RenderState.InvalidatedViewport = true;
            this.RenderState.InvalidatedBlendDescription = true;
            this.RenderState.InvalidatedDepthStencilDescription = true;
            this.RenderState.InvalidatedRasterizerDescription = true;
            this.RenderState.InvalidatedScissorRectangle = true;
        }

        /// <summary>
        /// Unsets the active buffers.
        /// </summary>
        public void UnsetBuffers()
        {
        }

        /// <summary>
        /// Destroy's the given vertex buffer resources.
        /// </summary>
        /// <param name="vertexBuffer">Target vertex buffer.</param>
        public void DestroyVertexBuffer(VertexBuffer vertexBuffer)
        {
            object handle;
            // A handle unknown to the map is ignored, so destroying twice or destroying a
            // never-bound buffer does nothing.
            if (this.VertexBufferHandles.TryGetValue(vertexBuffer.VertexBufferHandle, out handle))
            {
                uint vertexBufferId = (uint)handle;
                OpenTK.Graphics.OpenGL.GL.DeleteBuffers(1, ref vertexBufferId);
                // The buffer object still has Bound set and keeps its old handle; binding it again
                // looks up a key that no longer exists.
                this.VertexBufferHandles.Remove(vertexBuffer.VertexBufferHandle);
            }
        }

        /// <summary>
        /// Destroy's the given index buffer resources.
        /// </summary>
        /// <param name="indexBuffer">Target index buffer.</param>
        public void DestroyIndexBuffer(IndexBuffer indexBuffer)
        {
            object handle;
            if (this.IndexBufferHandles.TryGetValue(indexBuffer.IndexBufferHandle, out handle))
            {
                uint indexBufferId = (uint)handle;
                OpenTK.Graphics.OpenGL.GL.DeleteBuffers(1, ref indexBufferId);
                this.IndexBufferHandles.Remove(indexBuffer.IndexBufferHandle);
            }
        }

        /// <summary>
        /// Converts the matrix from Wave to platform specific.
        /// </summary>
        /// <param name="source">Input matrix.</param>
        /// <param name="target">Output matrix.</param>
        public void ToPlatformViewMatrix(ref Math.Matrix source, out Math.Matrix target)
        {
            // OpenGL uses the engine's matrix convention as-is, so both conversions copy the input
            // unchanged.
            target = source;
        }

        /// <summary>
        /// Converts the matrix from Wave to Shader matrix (pass by ref).
        /// </summary>
        /// <param name="source">Input matrix.</param>
        /// <param name="target">Output matrix.</param>
        public void ToShaderMatrix(ref Math.Matrix source, out Math.Matrix target)
        {
            target = source;
        }

        /// <summary>
        /// Perform application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        private uint CreateVertexBufferHandle()
        {
            // Allocates the GL buffer name and hands back the next counter value as the engine
            // handle, which becomes the key in VertexBufferHandles.
            uint vertexBuffer = 0;
            OpenTK.Graphics.OpenGL.GL.GenBuffers(1, out vertexBuffer);
            uint vertexBufferHandle = this.vertexBufferCount;
            this.VertexBufferHandles.Add(vertexBufferHandle, vertexBuffer);
            this.vertexBufferCount++;

            return vertexBufferHandle;
        }

        /// <summary>
        /// Despite the name, these helpers always call BindBuffer; no binding is cached or skipped.
        /// </summary>
        private void CacheBindVertexBuffer(uint vertexBufferHandle)
        {
            OpenTK.Graphics.OpenGL.GL.BindBuffer(OpenTK.Graphics.OpenGL.BufferTarget.ArrayBuffer, vertexBufferHandle);
        }

        private void CacheBindIndexBuffer(uint indexBufferHandle)
        {
            OpenTK.Graphics.OpenGL.GL.BindBuffer(OpenTK.Graphics.OpenGL.BufferTarget.ElementArrayBuffer, indexBufferHandle);
        }
    }
}
