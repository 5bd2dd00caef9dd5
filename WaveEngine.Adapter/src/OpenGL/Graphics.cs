using System;
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;
using WaveEngine.Common.Graphics;
using PrimitiveType = WaveEngine.Common.Graphics.PrimitiveType;
using WaveEngine.Common.Math;

namespace WaveEngine.OpenGL
{
    /// <summary>
    /// OpenGL back end of IGraphics. Engine-side buffers carry a small integer key; the
    /// VertexBufferHandles and IndexBufferHandles dictionaries map that key to the GL buffer name,
    /// so a buffer must be bound through this class before it can be drawn or destroyed.
    /// </summary>
    public class Graphics : IGraphics, IDisposable
    {
        /// <summary>
        /// The number of vertex buffer.
        /// </summary>
        private uint vertexBufferCount;

        /// <summary>
        /// The number of index buffer.
        /// </summary>
        private uint indexBufferCount;

        /// <summary>
        /// The shader manager.
        /// </summary>
        private ShaderManager shaderManager;

        /// <summary>
        /// To speed up vertex buffer creation.
        /// </summary>
        private Dictionary<int, VertexElementProperties> cachedElementProperties;

        /// <summary>
        /// The vertex array objects dictionary with format as key and vao id as value.
        /// </summary>
        private Dictionary<VertexBufferFormat, uint> vertexArrayObjects;

        /// <summary>
        /// Gets the GL version.
        /// </summary>
        internal int GLVersion { get; private set; }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>The width.</value>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>The height.</value>
        public int Height { get; set; }

        /// <summary>
        /// Gets the texture manager.
        /// </summary>
        /// <value>The texture manager.</value>
        public ITextureManager TextureManager { get; private set; }

        /// <summary>
        /// Gets the shader manager.
        /// </summary>
        /// <value>The shader manager.</value>
        public IShaderManager ShaderManager
        {
            get { return this.shaderManager; }
        }

        /// <summary>
        /// Gets the render target manager.
        /// </summary>
        /// <value>The render target manager.</value>
        public IRenderTargetManager RenderTargetManager { get; private set; }

        /// <summary>
        /// Gets the vertex buffer handles.
        /// </summary>
        /// <value>The vertex buffer handles.</value>
        public Dictionary<uint, object> VertexBufferHandles { get; private set; }

        /// <summary>
        /// Gets the index buffer handles.
        /// </summary>
        /// <value>The index buffer handles.</value>
        public Dictionary<uint, object> IndexBufferHandles { get; private set; }

        /// <summary>
        /// Gets the state of the render.
        /// </summary>
        /// <value>The state of the render.</value>
        public IRenderState RenderState { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Graphics" /> class.
        /// </summary>
        /// <param name="glVersion">The gl version.</param>
        /// <param name="screenWidth">Width of the screen.</param>
        /// <param name="screenHeight">Height of the screen.</param>
        /// <param name="framebufferId">The framebuffer identifier.</param>
        public Graphics(int glVersion, int screenWidth, int screenHeight, uint framebufferId)
        {
            // Store the size before building the managers and RenderState, because the RenderState
            // constructor reads Width and Height for its default viewport and scissor.
            this.GLVersion = glVersion;
            this.Width = screenWidth;
            this.Height = screenHeight;

            this.shaderManager = new ShaderManager(this);
            this.TextureManager = new TextureManager(this);
            this.RenderTargetManager = new RenderTargetManager(this, framebufferId);

            this.VertexBufferHandles = new Dictionary<uint, object>();
            this.IndexBufferHandles = new Dictionary<uint, object>();

            this.vertexBufferCount = 0;
            this.indexBufferCount = 0;
            this.vertexArrayObjects = new Dictionary<VertexBufferFormat, uint>();
            this.cachedElementProperties = new Dictionary<int, VertexElementProperties>();

            // Must come last: RenderState reads Width and Height and later reaches
            // RenderTargetManager through this instance.
            this.RenderState = new RenderState(this);
        }

        /// <summary>
        /// Prepares the frame.
        /// </summary>
        /// <param name="clearColor">The clear color.</param>
        /// <param name="clearFlags">The clear flags.</param>
        /// <param name="depth">The depth.</param>
        /// <param name="stencil">The stencil.</param>
        public void Clear(ref Color color, ClearFlags flags, float depth, byte stencil)
        {
            // Depth and stencil share one flag: a depth clear also clears stencil.
            bool clearDepth = (flags & ClearFlags.Depth) == ClearFlags.Depth;
            bool clearTarget = (flags & ClearFlags.Target) == ClearFlags.Target;

            // Color channels are bytes and GL wants 0..1, so 255 becomes 1.0 and 128 becomes about
            // 0.502.
            GL.ClearColor(color.R / 255F, color.G / 255F, color.B / 255F, color.A / 255F);
            GL.ClearDepth(depth);
            GL.ClearStencil((int)stencil);

            ClearBufferMask clearFlag = (ClearBufferMask)0;
            if (clearTarget)
            {
                clearFlag |= ClearBufferMask.ColorBufferBit;
            }

            if (clearDepth)
            {
                clearFlag |= ClearBufferMask.DepthBufferBit;
                clearFlag |= ClearBufferMask.StencilBufferBit;
            }

            // glClear obeys the depth write mask, so a depth clear while depth writes are off
            // would do nothing; the mask is opened only for the clear and closed again afterwards.
            bool depthWriteEnabled = clearDepth && !(this.RenderState as RenderState).DepthStencilDescription.DepthWriteMask;
            if (depthWriteEnabled)
            {
                GL.DepthMask(true);
            }

            GL.Clear(clearFlag);

            if (depthWriteEnabled)
            {
                GL.DepthMask(false);
            }

            // A clear can disturb GL state that the shader manager caches, so the next draw
            // re-applies the material in full.
            this.shaderManager.ResetCachedMaterial();
        }

        /// <summary>
        /// Draws the vertexBuffer specified.
        /// </summary>
        /// <param name="numVertices">The num vertices.</param>
        /// <param name="primitiveCount">The primitive count.</param>
        /// <param name="primitiveType">Type of the primitive.</param>
        public void DrawVertexBuffer(int numVertices, int primitiveCount, PrimitiveType primitiveType, VertexBuffer vertexBuffer, IndexBuffer indexBuffer)
        {
            // The handle stored on the buffer is a dictionary key, not a GL name; this throws
            // KeyNotFoundException if the buffer was never bound or has been destroyed.
            uint vertexBufferHandle = (uint)this.VertexBufferHandles[vertexBuffer.VertexBufferHandle];
            this.shaderManager.ActiveShader.SetVertexArrayObject(vertexBufferHandle, vertexBuffer.VertexBufferFormat);
            
            uint indexBufferHandle = (uint)this.IndexBufferHandles[indexBuffer.IndexBufferHandle];
            this.CacheBindIndexBuffer(indexBufferHandle);

            // Indices are always read as 16-bit, so a mesh can address at most 65536 vertices. The
            // count comes from the primitive type; a triangle list of 10 primitives draws 30
            // indices.
            GL.DrawElements(GLHelpers.PrimitiveDrawMode(primitiveType), GLHelpers.IndexCount(primitiveType, primitiveCount), DrawElementsType.UnsignedShort, (IntPtr)0);
        }

        /// <summary>
        /// Draws the index buffer specified with an index and vertex offset.
        /// </summary>
        /// <param name="numVertices">The num vertices.</param>
        /// <param name="primitiveCount">The primitive count.</param>
        /// <param name="primitiveType">Type of the primitive.</param>
        /// <param name="vertexBuffer">The vertex buffer.</param>
        /// <param name="vertexOffset">The vertex offset.</param>
        /// <param name="indexBuffer">The index buffer.</param>
        /// <param name="indexOffset">The index offset.</param>
        public void DrawVertexBuffer(int numVertices, int primitiveCount, PrimitiveType primitiveType, VertexBuffer vertexBuffer, int vertexOffset, IndexBuffer indexBuffer, int indexOffset)
        {
            uint vertexBufferHandle = (uint)this.VertexBufferHandles[vertexBuffer.VertexBufferHandle];
            this.shaderManager.ActiveShader.SetVertexArrayObject(vertexBufferHandle, vertexBuffer.VertexBufferFormat);

            uint indexBufferHandle = (uint)this.IndexBufferHandles[indexBuffer.IndexBufferHandle];
            this.CacheBindIndexBuffer(indexBufferHandle);

            // The offset is a byte offset into the bound index buffer: indexOffset 6 starts
            // reading at byte 12. vertexOffset is added to every index read; numVertices does not
            // affect the call.
            GL.DrawElementsBaseVertex(GLHelpers.PrimitiveDrawMode(primitiveType), GLHelpers.IndexCount(primitiveType, primitiveCount), DrawElementsType.UnsignedShort, (IntPtr)(indexOffset * sizeof(ushort)), vertexOffset);
        }

        /// <summary>
        /// Binds the vertex buffer.
        /// </summary>
        /// <param name="vertexBuffer">The vertex buffer.</param>
        public void BindVertexBuffer(VertexBuffer vertexBuffer)
        {
            // The first bind allocates a GL buffer and key; later binds reuse the key and
            // re-upload the whole data.
            if (!vertexBuffer.Bound)
            {
                vertexBuffer.VertexBufferHandle = this.CreateVertexBufferHandle();
                vertexBuffer.Bound = true;
            }

            this.CacheBindVertexBuffer((uint)this.VertexBufferHandles[vertexBuffer.VertexBufferHandle]);

            // Upload size in bytes, e.g. 100 vertices with a 32-byte stride give 3200.
            var size = vertexBuffer.VertexCount * vertexBuffer.VertexBufferFormat.Stride;
            BufferUsageHint hint = BufferUsageHint.StaticDraw;

            // Skinned and dynamic buffers are rewritten often, so they get the DynamicDraw hint;
            // all others are StaticDraw.
            if ((vertexBuffer is SkinnedVertexBuffer) || (vertexBuffer is DynamicVertexBuffer))
            {
                hint = BufferUsageHint.DynamicDraw;
            }

            GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)size, vertexBuffer.Data, hint);
        }

        /// <summary>
        /// Binds the index buffer.
        /// </summary>
        /// <param name="indexBuffer">The index buffer.</param>
        public void BindIndexBuffer(IndexBuffer indexBuffer)
        {
            BufferUsageHint hint = BufferUsageHint.StaticDraw;
            if (indexBuffer is DynamicIndexBuffer)
            {
                hint = BufferUsageHint.DynamicDraw;
            }

            // A new buffer takes the next counter value as its key. Keys are never reused, even
            // after DestroyIndexBuffer.
            if (!indexBuffer.Bound)
            {
                uint indexBufferHandle = 0;
                GL.GenBuffers(1, out indexBufferHandle);
                this.CacheBindIndexBuffer(indexBufferHandle);
                // BufferData acts on whatever buffer is bound to ElementArrayBuffer, so the bind
                // just above must come first.
                GL.BufferData<ushort>(BufferTarget.ElementArrayBuffer, (IntPtr)(indexBuffer.Data.Length * sizeof(ushort)), indexBuffer.Data, hint);
                
                this.IndexBufferHandles.Add(this.indexBufferCount, indexBufferHandle);
                indexBuffer.IndexBufferHandle = this.indexBufferCount;
                indexBuffer.Bound = true;

                this.indexBufferCount++;
            }
            else
            {
                uint indexBufferHandle = (uint)this.IndexBufferHandles[indexBuffer.IndexBufferHandle];
                this.CacheBindIndexBuffer(indexBufferHandle);
                GL.BufferData<ushort>(BufferTarget.ElementArrayBuffer, (IntPtr)(indexBuffer.Data.Length * sizeof(ushort)), indexBuffer.Data, hint);
            }
        }

        /// <summary>
        /// Applies the render state.
        /// </summary>
        public void ApplyRenderState(RenderStateDescription description, ref Viewport viewport, ref DepthRange depthRange)
        {
            this.RenderState.Apply(description, ref viewport, ref depthRange);
        }

        /// <summary>
        /// Invalidates the state.
        /// </summary>
        public void InvalidateState()
        {
            // Flags every cached state as stale so the next Apply re-sends it, for cases where GL
            // state was changed outside this class. The depth range is not covered.
            this.RenderState.InvalidatedViewport = true;
            this.RenderState.InvalidatedBlendDescription = true;
            this.RenderState.InvalidatedDepthStencilDescription = true;
            this.RenderState.InvalidatedRasterizerDescription = true;
            this.RenderState.InvalidatedScissorRectangle = true;
        }

        /// <summary>
        /// Unsets the vertex and index buffers to avoid bad access error
        /// </summary>
        public void UnsetBuffers()
        {
            // OpenGL does not require unset buffers
        }

        /// <summary>
        /// Destroys the vertex buffer.
        /// </summary>
        /// <param name="vertexBuffer">The vertex buffer.</param>
        public void DestroyVertexBuffer(VertexBuffer vertexBuffer)
        {
            object glBufferHandleObject;
            // Destroying a buffer that is unknown or already destroyed does nothing. The
            // engine-side key and Bound flag are left as they were.
            if (this.VertexBufferHandles.TryGetValue(vertexBuffer.VertexBufferHandle, out glBufferHandleObject))
            {
                uint glBufferHandle = (uint)glBufferHandleObject;
                GL.DeleteBuffers(1, ref glBufferHandle);
                this.VertexBufferHandles.Remove(vertexBuffer.VertexBufferHandle);
            }
        }

        /// <summary>
        /// Destroys the index buffer.
        /// </summary>
        /// <param name="indexBuffer">The index buffer.</param>
        public void DestroyIndexBuffer(IndexBuffer indexBuffer)
        {
            object glBufferHandleObject;
            if (this.IndexBufferHandles.TryGetValue(indexBuffer.IndexBufferHandle, out glBufferHandleObject))
            {
                uint glBufferHandle = (uint)glBufferHandleObject;
                GL.DeleteBuffers(1, ref glBufferHandle);
                this.IndexBufferHandles.Remove(indexBuffer.IndexBufferHandle);
            }
        }

        /// <inheritdoc />
        public void ToPlatformViewMatrix(ref Matrix source, out Matrix target)
        {
            // OpenGL uses the engine's matrix layout unchanged, so both conversions are plain
            // copies.
            target = source;
        }

        /// <inheritdoc />
        public void ToShaderMatrix(ref Matrix source, out Matrix target)
        {
            target = source;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        /// <summary>Creates the vertex buffer handle.</summary>
        /// <returns>A vertex buffer handle.</returns>
        private uint CreateVertexBufferHandle()
        {
            // Keys come from a running counter, so they are unique for the life of this instance;
            // uint wraps around only after 2^32 creations.
            uint bufferHandle = 0;
            GL.GenBuffers(1, out bufferHandle);
            uint key = this.vertexBufferCount;
            this.VertexBufferHandles.Add(key, bufferHandle);

            this.vertexBufferCount++;

            return key;
        }

        /// <summary>
        /// Binds the vertex buffer handle.
        /// </summary>
        /// <param name="vertexBufferHandle">The vertex buffer handle.</param>
        private void CacheBindVertexBuffer(uint vertexBufferHandle)
        {
            // Despite the name, this binds on every call without checking the current binding.
            GL.BindBuffer(BufferTarget.ArrayBuffer, vertexBufferHandle);
        }

        /// <summary>
        /// binds the index buffer handle.
        /// </summary>
        /// <param name="indexBufferHandle">The index buffer handle.</param>
        private void CacheBindIndexBuffer(uint indexBufferHandle)
        {
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, indexBufferHandle);
        }
    }
}
