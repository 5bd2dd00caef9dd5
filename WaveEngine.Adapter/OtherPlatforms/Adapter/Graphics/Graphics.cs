/*
 * Implements the engine graphics interface on Direct3D 11 through SharpDX. It builds the texture,
 * shader and render-target managers and the render state over one adapter, uploads engine vertex
 * and index buffers into native buffers, and issues clears and indexed draws on the adapter's
 * device context. Engine buffers are tracked by integer handles from two counters, kept in two
 * dictionaries: vertex handles map to a boxed VertexBufferBinding and index handles to a native
 * Buffer. A buffer must pass through its Bind method before a draw can use it, and a draw whose
 * handles are not found does nothing. Dispose releases every native buffer still in the
 * dictionaries, then the render state and the three managers.
 */
using System;
using System.Collections.Generic;
using SharpDX.Direct3D11;
using WaveEngine.Common.Graphics;

namespace WaveEngine.Adapter.Graphics
{
    public class Graphics : IGraphics, IDisposable
    {
        private Adapter adapter;
        /// <summary>
        /// Next handle for a new vertex buffer; it only increments, so a handle removed by
        /// DestroyVertexBuffer is never handed out again.
        /// </summary>
        private uint vertexBufferCount;
        /// <summary>
        /// Next handle for a new index buffer, with the same only-increments rule as the vertex
        /// counter.
        /// </summary>
        private uint indexBufferCount;
        private Color cachedClearColor;

        // disposed flag.
        bool disposed = false;

        /// <summary>
        /// Gets texture manager
        /// </summary>
        /// <value>
        /// Texture manager
        /// </value>
        public ITextureManager TextureManager { get; private set; }

        /// <summary>
        /// Gets shader manager
        /// </summary>
        /// <value>
        /// Shader manager
        /// </value>
        public IShaderManager ShaderManager { get; private set; }

        /// <summary>
        /// Gets render targer manager
        /// </summary>
        /// <value>
        /// Render target manager
        /// </value>
        public IRenderTargetManager RenderTargetManager { get; private set; }

        /// <summary>
        /// Gets vertex buffer handle map
        /// </summary>
        /// <value>
        /// Vertex buffers
        /// </value>
        public Dictionary<uint, Object> VertexBufferHandles { get; private set; }

        /// <summary>
        /// Gets index buffer handle map
        /// </summary>
        /// <value>
        /// Dictionary with index buffers
        /// </value>
        public Dictionary<uint, Object> IndexBufferHandles { get; private set; }

        /// <summary>
        /// Gets the RenderStateManager
        /// </summary>
        /// <value>
        /// Render State Manager.
        /// </value>
        public IRenderState RenderState { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Graphics" /> class.
        /// </summary>
        /// <param name="adapter">The adapter.</param>
        public Graphics(Adapter adapter)
        {
            this.adapter = adapter;

            // Values are stored as object, so every reader casts them back: VertexBufferBinding
            // for vertex entries, Buffer for index entries.
            this.VertexBufferHandles = new Dictionary<uint, Object>();
            this.IndexBufferHandles = new Dictionary<uint, Object>();

            // The render state and the three managers built below all receive the same adapter as
            // this object, and so they share its graphics device.
            this.RenderState = new RenderState(adapter);

            this.vertexBufferCount = 0;
            this.indexBufferCount = 0;

            this.TextureManager = new TextureManager(adapter);
            this.ShaderManager = new ShaderManager(adapter);
            this.RenderTargetManager = new RenderTargetManager(adapter);

            this.cachedClearColor = Color.Transparent;
        }

        /// <summary>
        /// Clears the render target using the color specified.
        /// </summary>
        /// <param name="color">The color to clear to.</param>
        /// <param name="clearFlags">Flags to clear</param>
        /// <param name="depth">The depth clear value.</param>
        public void Clear(ref Color color, ClearFlags clearFlags, float depth)
        {
            // Each flag is tested on its own, so ZBuffer and Target can be combined; with neither
            // flag nothing is cleared, but the cached material is still reset.
            var deviceContext = this.adapter.GraphicsDevice.ContextDirect3D;

            if ((clearFlags & ClearFlags.ZBuffer) == ClearFlags.ZBuffer)
            {
                // Clears both depth, to the given value, and stencil, to 0, on the depth-stencil
                // view held by the adapter's graphics device.
                deviceContext.ClearDepthStencilView(this.adapter.GraphicsDevice.DepthStencilView, DepthStencilClearFlags.Depth | DepthStencilClearFlags.Stencil, depth, 0);
            }

            if ((clearFlags & ClearFlags.Target) == ClearFlags.Target)
            {
                // Converts the byte channels to the 0–1 floats Direct3D expects, e.g. R = 255
                // gives 1.0 and R = 128 gives about 0.502.
                deviceContext.ClearRenderTargetView(this.adapter.GraphicsDevice.RenderTargetView, new SharpDX.Color4(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f));
            }

            (this.ShaderManager as ShaderManager).ResetCachedMaterial();
        }

        /// <summary>
        /// Draws the vertex buffer.
        /// </summary>
        /// <param name="numVertices">Number of vertices.</param>
        /// <param name="primitiveCount">Number of primitives.</param>
        /// <param name="primitiveType">Primitive type.</param>        
        /// <param name="vertexBuffer">VertexBuffer to render.</param>
        /// <param name="indexBuffer">IndexBuffer to render.</param>
        public void DrawVertexBuffer(int numVertices, int primitiveCount, PrimitiveType primitiveType, VertexBuffer vertexBuffer, IndexBuffer indexBuffer)
        {
            // If either buffer was never bound or has been destroyed, its handle is missing and
            // the call returns without drawing.
            if (VertexBufferHandles.ContainsKey(vertexBuffer.VertexBufferHandle) && IndexBufferHandles.ContainsKey(indexBuffer.IndexBufferHandle))
            {
                var deviceContext = this.adapter.GraphicsDevice.ContextDirect3D;

                // Unboxes the binding stored by BindVertexBuffer; index entries hold the native
                // Buffer directly.
                var vertexBufferBinding = (SharpDX.Direct3D11.VertexBufferBinding)VertexBufferHandles[vertexBuffer.VertexBufferHandle];
                var nativeIndexBuffer = (SharpDX.Direct3D11.Buffer)IndexBufferHandles[indexBuffer.IndexBufferHandle];

                (this.ShaderManager as ShaderManager).SetTechniqueLayout(vertexBuffer.VertexBufferFormat);

                // Indices are read as 16-bit unsigned values, matching the ushort data uploaded by
                // BindIndexBuffer, so one draw can reach at most 65536 distinct vertices.
                deviceContext.InputAssembler.SetIndexBuffer(nativeIndexBuffer, SharpDX.DXGI.Format.R16_UInt, 0);
                deviceContext.InputAssembler.SetVertexBuffers(0, vertexBufferBinding);
                // Topology and index count both come from primitiveType, e.g. 20 triangles give 60
                // indices as a TriangleList but 22 as a TriangleStrip.
                deviceContext.InputAssembler.PrimitiveTopology = TopologyFromType(primitiveType);

                int indexCount = CalcIndexCount(primitiveCount, primitiveType);
                // Starts at the first index and adds no offset to the index values.
                deviceContext.DrawIndexed(indexCount, 0, 0);
            }
        }

        /// <summary>
        /// Draws a vertex buffer.
        /// </summary>
        /// <param name="numVertices">Number of vertices.</param>
        /// <param name="primitiveCount">Number of primitives.</param>
        /// <param name="primitiveType">Primitive type.</param>
        /// <param name="vertexBuffer">VertexBuffer to render.</param>
        /// <param name="vertexOffset">VertexOffset to read.</param>
        /// <param name="indexBuffer">IndexBuffer to render.</param>
        /// <param name="indexOffset">IndexOffset to read.</param>
        public void DrawVertexBuffer(int numVertices, int primitiveCount, PrimitiveType primitiveType, VertexBuffer vertexBuffer, int vertexOffset, IndexBuffer indexBuffer, int indexOffset)
        {
            // Same handle lookup as the other overload; a missing vertex or index handle skips the
            // draw.
            if (VertexBufferHandles.ContainsKey(vertexBuffer.VertexBufferHandle) && IndexBufferHandles.ContainsKey(indexBuffer.IndexBufferHandle))
            {
                var deviceContext = this.adapter.GraphicsDevice.ContextDirect3D;

                var vertexBufferBinding = (SharpDX.Direct3D11.VertexBufferBinding)VertexBufferHandles[vertexBuffer.VertexBufferHandle];
                var nativeIndexBuffer = (SharpDX.Direct3D11.Buffer)IndexBufferHandles[indexBuffer.IndexBufferHandle];

                (this.ShaderManager as ShaderManager).SetTechniqueLayout(vertexBuffer.VertexBufferFormat);

                // Same 16-bit index format as the other overload.
                deviceContext.InputAssembler.SetIndexBuffer(nativeIndexBuffer, SharpDX.DXGI.Format.R16_UInt, 0);
                deviceContext.InputAssembler.SetVertexBuffers(0, vertexBufferBinding);
                deviceContext.InputAssembler.PrimitiveTopology = TopologyFromType(primitiveType);

                int indexCount = CalcIndexCount(primitiveCount, primitiveType);
                // indexOffset is the first index to read, counted in indices; vertexOffset is
                // added to each index value before fetching, e.g. index 3 with vertexOffset 100
                // reads vertex 103.
                deviceContext.DrawIndexed(indexCount, indexOffset, vertexOffset);
            }
        }

        /// <summary>
        /// Creates the vertex buffer.
        /// </summary>
        /// <param name="vertexBuffer">The vertex buffer.</param>        
        public void BindVertexBuffer(VertexBuffer vertexBuffer)
        {
            // Computed before the branch because the map path below also needs it, e.g. 100
            // vertices with a 32-byte stride give 3200 bytes.
            var bufferSize = vertexBuffer.VertexCount * vertexBuffer.VertexBufferFormat.Stride;

            // The first call creates the native buffer and assigns a handle; later calls re-upload
            // the current Data into the existing native buffer.
            if (!vertexBuffer.Bound)
            {
                var bufferDescription = new BufferDescription(bufferSize, SharpDX.Direct3D11.ResourceUsage.Default, SharpDX.Direct3D11.BindFlags.VertexBuffer, SharpDX.Direct3D11.CpuAccessFlags.None, SharpDX.Direct3D11.ResourceOptionFlags.None, 0);
                // Skinned and dynamic buffers get Dynamic usage with CPU write access, which the
                // update path needs to map them with WriteDiscard; all others stay Default and are
                // updated with UpdateSubresource.
                if (vertexBuffer is SkinnedVertexBuffer || vertexBuffer is DynamicVertexBuffer)
                {
                    bufferDescription.Usage = ResourceUsage.Dynamic;
                    bufferDescription.CpuAccessFlags = CpuAccessFlags.Write;
                }                

                var nativeVertexBuffer = new SharpDX.Direct3D11.Buffer(this.adapter.GraphicsDevice.DeviceDirect3D, vertexBuffer.Data, bufferDescription);
                // The binding records the stride with a zero offset, so reads start at the
                // beginning of the native buffer.
                var vertexBufferBinding = new SharpDX.Direct3D11.VertexBufferBinding(nativeVertexBuffer, vertexBuffer.VertexBufferFormat.Stride, 0);

                // The handle is written back to the engine buffer and the counter advanced after
                // the entry is stored, so the next buffer gets a fresh key.
                this.VertexBufferHandles.Add(vertexBufferCount, vertexBufferBinding);
                vertexBuffer.VertexBufferHandle = vertexBufferCount;                

                vertexBuffer.Bound = true;
                vertexBufferCount++;
            }
            else
            {
                // A bound buffer whose handle was removed by DestroyVertexBuffer is skipped here.
                if (this.VertexBufferHandles.ContainsKey(vertexBuffer.VertexBufferHandle))
                {
                    if (vertexBuffer is SkinnedVertexBuffer || vertexBuffer is DynamicVertexBuffer)
                    {
                        var vertexBufferBinding = (SharpDX.Direct3D11.VertexBufferBinding)VertexBufferHandles[vertexBuffer.VertexBufferHandle];
                        var nativeVertexBuffer = vertexBufferBinding.Buffer;

                        SharpDX.DataStream stream = null;
                        // WriteDiscard gives fresh memory with no old contents, so all bufferSize
                        // bytes are rewritten each time; the native size is fixed at creation, so
                        // this expects VertexCount and stride unchanged since the first bind.
                        this.adapter.GraphicsDevice.ContextDirect3D.MapSubresource(nativeVertexBuffer, 0, MapMode.WriteDiscard, MapFlags.None, out stream);
                        stream.WriteRange(vertexBuffer.Data, bufferSize);
                        // Unmap must come before the next use of the buffer on the context; the
                        // stream is disposed only afterwards.
                        this.adapter.GraphicsDevice.ContextDirect3D.UnmapSubresource(nativeVertexBuffer, 0);
                        stream.Dispose();
                    }
                    else
                    {
                        IntPtr dataPtr = vertexBuffer.Data;
                        // Row and slice pitches of 0 are enough for a buffer; the whole buffer is
                        // replaced from dataPtr.
                        this.adapter.GraphicsDevice.ContextDirect3D.UpdateSubresource(new SharpDX.DataBox(dataPtr, 0, 0), ((SharpDX.Direct3D11.VertexBufferBinding)VertexBufferHandles[vertexBuffer.VertexBufferHandle]).Buffer, 0);
                    }

                }
            }
        }

        /// <summary>
        /// Creates an index buffer.
        /// </summary>
        /// <param name="indexBuffer">The index buffer.</param>
        public void BindIndexBuffer(IndexBuffer indexBuffer)
        {
            if (!indexBuffer.Bound)
            {
                ResourceUsage usage;
                CpuAccessFlags cpuFlags;

                // Only DynamicIndexBuffer gets Dynamic usage with CPU write, matching the map path
                // in the update branch.
                if (indexBuffer is DynamicIndexBuffer)
                {
                    usage = ResourceUsage.Dynamic;
                    cpuFlags = CpuAccessFlags.Write;
                }
                else
                {
                    usage = ResourceUsage.Default;
                    cpuFlags = CpuAccessFlags.None;
                }

                // A size of 0 lets SharpDX size the native buffer from the ushort array.
                var iBuffer = SharpDX.Direct3D11.Buffer.Create(this.adapter.GraphicsDevice.DeviceDirect3D, SharpDX.Direct3D11.BindFlags.IndexBuffer, indexBuffer.Data, 0, usage, cpuFlags, ResourceOptionFlags.None, 0);

                this.IndexBufferHandles.Add(indexBufferCount, iBuffer);
                indexBuffer.IndexBufferHandle = indexBufferCount;

                indexBuffer.Bound = true;
                indexBufferCount++;
            }
            else
            {
                if (this.IndexBufferHandles.ContainsKey(indexBuffer.IndexBufferHandle))
                {
                    // A bound index buffer whose handle is no longer in the map is skipped.
                    var nativeBuffer = (SharpDX.Direct3D11.Buffer)IndexBufferHandles[indexBuffer.IndexBufferHandle];

                    if (indexBuffer is DynamicIndexBuffer)
                    {
                        SharpDX.DataStream stream = null;
                        this.adapter.GraphicsDevice.ContextDirect3D.MapSubresource(nativeBuffer, 0, MapMode.WriteDiscard, MapFlags.None, out stream);
                        // Writes every element of Data, so it expects Data to be no longer than
                        // when the buffer was first bound.
                        stream.WriteRange<ushort>(indexBuffer.Data, 0, indexBuffer.Data.Length);
                        this.adapter.GraphicsDevice.ContextDirect3D.UnmapSubresource(nativeBuffer, 0);
                        stream.Dispose();
                    }
                    else
                    {
                        // Default-usage buffers are replaced in full through the context instead
                        // of by mapping.
                        this.adapter.GraphicsDevice.ContextDirect3D.UpdateSubresource(indexBuffer.Data, nativeBuffer);
                    }
                }
            }
        }

        /// <summary>
        /// Clear buffers and textures
        /// </summary>
        public void UnsetBuffers()
        {            
        }

        /// <summary>
        /// Destroys the vertex buffer.
        /// </summary>
        /// <param name="vertexBuffer">The vertex buffer.</param>
        public void DestroyVertexBuffer(VertexBuffer vertexBuffer)
        {
            // Disposes the native buffer behind the binding and drops the handle; a handle not in
            // the map is ignored.
            if (VertexBufferHandles.ContainsKey(vertexBuffer.VertexBufferHandle))
            {
                var d3dVertexBuffer = (SharpDX.Direct3D11.VertexBufferBinding)VertexBufferHandles[vertexBuffer.VertexBufferHandle];
                d3dVertexBuffer.Buffer.Dispose();
                VertexBufferHandles.Remove(vertexBuffer.VertexBufferHandle);
            }
        }

        /// <summary>
        /// Destroys an index buffer.
        /// </summary>
        /// <param name="indexBuffer">The index buffer.</param>
        public void DestroyIndexBuffer(IndexBuffer indexBuffer)
        {
            // Disposes the native index buffer and drops the handle; a handle not in the map is
            // ignored.
            if (IndexBufferHandles.ContainsKey(indexBuffer.IndexBufferHandle))
            {
                var iBuffer = (SharpDX.Direct3D11.Buffer)IndexBufferHandles[indexBuffer.IndexBufferHandle];
                iBuffer.Dispose();
                IndexBufferHandles.Remove(indexBuffer.IndexBufferHandle);
            }
        }

        /// <summary>
        /// Releases the native resources held by this instance.
        /// </summary>
        public void Dispose()
        {
            // Releases every buffer still registered, then the managers.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Converts a Wave PrimitiveType to a SharpDX PrimitiveType
        /// </summary>
        /// <param name="type">Wave PrimitiveType</param>
        /// <returns>DirectX PrimitiveType</returns>
        private SharpDX.Direct3D.PrimitiveTopology TopologyFromType(PrimitiveType type)
        {
            // Only these four engine primitive types have a mapping; any other value falls back to
            // TriangleList.
            switch (type)
            {
                case PrimitiveType.LineList:
                    return SharpDX.Direct3D.PrimitiveTopology.LineList;
                case PrimitiveType.LineStrip:
                    return SharpDX.Direct3D.PrimitiveTopology.LineStrip;
                case PrimitiveType.TriangleList:
                    return SharpDX.Direct3D.PrimitiveTopology.TriangleList;
                case PrimitiveType.TriangleStrip:
                    return SharpDX.Direct3D.PrimitiveTopology.TriangleStrip;
            }

            return SharpDX.Direct3D.PrimitiveTopology.TriangleList;
        }

        /// <summary>
        /// Abstract Dispose Method Implementation
        /// </summary>
        /// <param name="disposing"><c>True</c> if managed resources should be
        /// disposed; otherwise, <c>false</c>.</param>
        private void Dispose(bool disposing)
        {
            // Buffers destroyed earlier are already gone from the dictionaries, so each native
            // buffer is disposed once; the managers are cast to their concrete types to reach
            // Dispose.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Dispose VertexBuffers
                    foreach (object o in VertexBufferHandles.Values)
                    {
                        // Vertex entries are boxed bindings, so the native buffer is reached
                        // through the binding's Buffer field.
                        var vertexBuffer = (SharpDX.Direct3D11.VertexBufferBinding)o;
                        vertexBuffer.Buffer.Dispose();
                    }

                    // Dispose IndexBuffers
                    foreach (object o in IndexBufferHandles.Values)
                    {
                        var indexBuffer = (SharpDX.Direct3D11.Buffer)o;
                        indexBuffer.Dispose();
                    }

                    (this.RenderState as RenderState).Dispose();
                    (this.RenderTargetManager as RenderTargetManager).Dispose();
                    (this.ShaderManager as ShaderManager).Dispose();
                    (this.TextureManager as TextureManager).Dispose();

                    // disposed
                    disposed = true;
                }
            }
        }

        /// <summary>
        /// Calculates the index count for the primitive count. 
        /// </summary>
        /// <param name="numPrimitives">The number primitives.</param>
        /// <param name="primitiveType">Type of the primitive.</param>
        /// <returns>the index count</returns>
        private int CalcIndexCount(int numPrimitives, PrimitiveType primitiveType)
        {
            // Lists need a full set of indices per primitive, while strips share all but the
            // first: 10 primitives give 20 indices (LineList), 11 (LineStrip), 30 (TriangleList)
            // or 12 (TriangleStrip).
            switch (primitiveType)
            {
                case PrimitiveType.LineList:
                    return numPrimitives * 2;
                case PrimitiveType.LineStrip:
                    return numPrimitives + 1;
                case PrimitiveType.TriangleList:
                    return numPrimitives * 3;
                case PrimitiveType.TriangleStrip:
                    return numPrimitives + 2;
                default:
                    // Any other type throws here, so a draw with such a type never reaches
                    // DrawIndexed.
                    throw new InvalidOperationException("Primitive type " + primitiveType.ToString() + " not supported.");
            }
        }
    }
}
