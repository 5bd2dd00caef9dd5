using System;
using System.Collections.Generic;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Platform graphics device: draws vertex buffers and gives the texture, shader and render
    /// target managers and the render state.
    /// </summary>
    public interface IGraphics : IDisposable
    {
        /// <summary>
        /// Gets or sets the width of the screen.
        /// </summary>
        int Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the screen.
        /// </summary>
        int Height { get; set; }

        /// <summary>
        /// Gets the texture manager.
        /// </summary>
        ITextureManager TextureManager { get; }

        /// <summary>
        /// Gets the shader manager.
        /// </summary>
        IShaderManager ShaderManager { get; }

        /// <summary>
        /// Gets the render target manager.
        /// </summary>
        IRenderTargetManager RenderTargetManager { get; }

        /// <summary>
        /// Gets the platform vertex buffers, by vertex buffer handle.
        /// </summary>
        Dictionary<uint, object> VertexBufferHandles { get; }

        /// <summary>
        /// Gets the platform index buffers, by index buffer handle.
        /// </summary>
        Dictionary<uint, object> IndexBufferHandles { get; }

        /// <summary>
        /// Gets the render state.
        /// </summary>
        IRenderState RenderState { get; }

        /// <summary>
        /// Clears the bound render target.
        /// </summary>
        /// <param name="color">The clear color.</param>
        /// <param name="flags">What to clear.</param>
        /// <param name="depth">The clear depth.</param>
        /// <param name="stencil">The clear stencil value.</param>
        void Clear(ref Color color, ClearFlags flags, float depth, byte stencil);

        /// <summary>
        /// Draws the primitives of a vertex buffer.
        /// </summary>
        /// <param name="numVertices">The number of vertices.</param>
        /// <param name="primitiveCount">The number of primitives.</param>
        /// <param name="primitiveType">The primitive type.</param>
        /// <param name="vertexBuffer">The vertex buffer.</param>
        /// <param name="indexBuffer">The index buffer.</param>
        void DrawVertexBuffer(int numVertices, int primitiveCount, PrimitiveType primitiveType, VertexBuffer vertexBuffer, IndexBuffer indexBuffer);

        /// <summary>
        /// Draws the primitives of a vertex buffer, from offsets.
        /// </summary>
        /// <param name="numVertices">The number of vertices.</param>
        /// <param name="primitiveCount">The number of primitives.</param>
        /// <param name="primitiveType">The primitive type.</param>
        /// <param name="vertexBuffer">The vertex buffer.</param>
        /// <param name="vertexOffset">The first vertex.</param>
        /// <param name="indexBuffer">The index buffer.</param>
        /// <param name="indexOffset">The first index.</param>
        void DrawVertexBuffer(int numVertices, int primitiveCount, PrimitiveType primitiveType, VertexBuffer vertexBuffer, int vertexOffset, IndexBuffer indexBuffer, int indexOffset);

        /// <summary>
        /// Uploads a vertex buffer and binds it.
        /// </summary>
        /// <param name="vertexBuffer">The vertex buffer.</param>
        void BindVertexBuffer(VertexBuffer vertexBuffer);

        /// <summary>
        /// Uploads an index buffer and binds it.
        /// </summary>
        /// <param name="indexBuffer">The index buffer.</param>
        void BindIndexBuffer(IndexBuffer indexBuffer);

        /// <summary>
        /// Applies a render state.
        /// </summary>
        /// <param name="description">The render state.</param>
        /// <param name="viewport">The viewport.</param>
        /// <param name="depthRange">The depth range.</param>
        void ApplyRenderState(RenderStateDescription description, ref Viewport viewport, ref DepthRange depthRange);

        /// <summary>
        /// Makes the next <see cref="ApplyRenderState"/> apply every state.
        /// </summary>
        void InvalidateState();

        /// <summary>
        /// Unbinds the vertex and index buffers.
        /// </summary>
        void UnsetBuffers();

        /// <summary>
        /// Destroys a vertex buffer on the graphics device.
        /// </summary>
        /// <param name="vertexBuffer">The vertex buffer.</param>
        void DestroyVertexBuffer(VertexBuffer vertexBuffer);

        /// <summary>
        /// Destroys an index buffer on the graphics device.
        /// </summary>
        /// <param name="indexBuffer">The index buffer.</param>
        void DestroyIndexBuffer(IndexBuffer indexBuffer);

        /// <summary>
        /// Converts a view matrix to the convention of the platform.
        /// </summary>
        /// <param name="source">The view matrix.</param>
        /// <param name="target">The converted matrix.</param>
        void ToPlatformViewMatrix(ref Matrix source, out Matrix target);

        /// <summary>
        /// Converts a matrix to the layout the platform's shaders read.
        /// </summary>
        /// <param name="source">The matrix.</param>
        /// <param name="target">The converted matrix.</param>
        void ToShaderMatrix(ref Matrix source, out Matrix target);
    }
}
