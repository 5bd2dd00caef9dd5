using System;
using WaveEngine.Common;
using WaveEngine.Framework.Graphics;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Services
{
    /// <summary>
    /// Facade over the platform IGraphics that counts draw calls and skips redundant buffer binds
    /// by remembering the last bound vertex and index buffer.
    /// </summary>
    public sealed class GraphicsDevice : UpdatableService
    {
        private IGraphics graphics;

        private VertexBuffer cachedVertexBuffer;

        private IndexBuffer cachedIndexBuffer;

        /// <summary>
        /// Public fields, not properties, so they can be passed by ref to the platform
        /// ApplyRenderState call.
        /// </summary>
        public Viewport Viewport;

        public DepthRange DepthRange;


        public TextureManager Textures { get; private set; }

        public ShaderManager Shaders { get; private set; }

        public RenderTargetManager RenderTargets { get; private set; }

        public RenderStateDescription RenderState { get; private set; }

        public VertexBuffer CurrentVertexBuffer
        {
            get
            {
                return this.cachedVertexBuffer;
            }
        }

        public IndexBuffer CurrentIndexBuffer
        {
            get
            {
                return this.cachedIndexBuffer;
            }
        }

        public IGraphics Graphics
        {
            get
            {
                return this.graphics;
            }
        }

        /// <summary>
        /// Throws ArgumentNullException on a null graphics. The managers wrap the platform's own
        /// managers, so they share its lifetime.
        /// </summary>
        internal GraphicsDevice(IGraphics graphics)
        {
            if (graphics == null)
            {
                throw new ArgumentNullException("graphics");
            }

            this.graphics = graphics;

            this.Textures = new TextureManager(graphics.TextureManager);
            this.Shaders = new ShaderManager(graphics.ShaderManager);

            this.RenderState = new RenderStateDescription();

            this.RenderTargets = new RenderTargetManager(graphics.RenderTargetManager);
        }

        protected override void Initialize()
        {
        }

        protected override void Terminate()
        {
        }

        /// <summary>
        /// Clear the current render target with color and depth.
        /// </summary>
        public void Clear(ref Color color, ClearFlags clearFlags, float depth = 1, byte stencil = 0)
        {
            this.graphics.Clear(ref color, clearFlags, depth, stencil);
        }

        /// <summary>
        /// Draw a vertex buffer.
        /// </summary>
        public void DrawVertexBuffer(int numVertices, int primitiveCount, PrimitiveType primitiveType, VertexBuffer vertexBuffer, int vertexOffset, IndexBuffer indexBuffer, int indexOffset = 0)
        {
            // One increment per call, whatever the primitive count, so Diagnostics counts draw
            // calls rather than triangles.
            Diagnostics.CallDraw++;
            this.graphics.DrawVertexBuffer(numVertices, primitiveCount, primitiveType, vertexBuffer, vertexOffset, indexBuffer, indexOffset);
        }

        /// <summary>
        /// Bind a vertex buffer
        /// </summary>
        public void BindVertexBuffer(VertexBuffer vertexBuffer)
        {
            // Cache dynamic or skinned buffers is not possible
            if (!(vertexBuffer is DynamicVertexBuffer) && !(vertexBuffer is SkinnedVertexBuffer) && vertexBuffer == this.cachedVertexBuffer)
            {
                return;
            }

            // BindGeneration is bumped before the platform bind, so every real bind is counted.
            // Skipped binds do not bump it.
            vertexBuffer.BindGeneration++;
            this.graphics.BindVertexBuffer(vertexBuffer);
            // The cache is updated only after the platform bind returns. If that bind throws, the
            // old buffer stays cached and the next call retries.
            this.cachedVertexBuffer = vertexBuffer;
        }

        /// <summary>
        /// Bind a index buffer.
        /// </summary>
        public void BindIndexBuffer(IndexBuffer indexBuffer)
        {
            // Same caching rule as vertex buffers. Only dynamic index buffers bypass the cache.
            if (!(indexBuffer is DynamicIndexBuffer) && indexBuffer == this.cachedIndexBuffer)
            {
                return;
            }

            this.graphics.BindIndexBuffer(indexBuffer);
            this.cachedIndexBuffer = indexBuffer;           
        }

        /// <summary>
        /// This also clears the cached buffers, so a later bind of the same static buffer reaches
        /// the platform.
        /// </summary>
        public void UnsetBuffers()
        {
            this.graphics.UnsetBuffers();
            this.cachedVertexBuffer = null;
            this.cachedIndexBuffer = null;
        }

        /// <summary>
        /// Destroy a vertex buffer.
        /// </summary>
        public void DestroyVertexBuffer(VertexBuffer vertexBuffer)
        {
            // Buffers that were never bound are skipped, so destroying an unused buffer is a
            // no-op.
            if (vertexBuffer.Bound)
            {
                this.graphics.DestroyVertexBuffer(vertexBuffer);
            }
        }

        /// <summary>
        /// Destroy a index buffer.
        /// </summary>
        public void DestroyIndexBuffer(IndexBuffer indexBuffer)
        {
            if (indexBuffer.Bound)
            {
                this.graphics.DestroyIndexBuffer(indexBuffer);
            }
        }

        /// <summary>
        /// Updates all the techniques contained in an effect..
        /// </summary>
        /// <param name="effect">Effect with techniques to update.</param>
        public void ApplyEffect(Effect effect)
        {
            this.graphics.ShaderManager.ApplyEffect(effect);
        }

        /// <summary>
        /// Creates a technique for an effect with the specified params.
        /// </summary>
        /// <param name="effect">Effect where the technique will be added</param>
        /// <param name="techniqueName">Technique identifier name</param>        
        /// <param name="vsSource">Vertex shader source</param>
        /// <param name="psSource">Pixel shader source</param>
        /// <param name="vbLayout">Vertex layout</param>
        /// <param name="vertexShaderSymbols">Vertex shader array symbols</param>
        /// <param name="pixelShaderSymbols">Pixel shader array symbols</param>
        public void CreateTechnique(Effect effect, string techniqueName, byte[] vsSource, byte[] psSource, VertexBufferFormat vbLayout, string[] vertexShaderSymbols = null, string[] pixelShaderSymbols = null)
        {
            this.graphics.ShaderManager.CreateTechnique(
                effect,
                techniqueName,
                vsSource,
                psSource,
                vbLayout,
                vertexShaderSymbols,
                pixelShaderSymbols);
        }

        public void CreateTechnique(Effect effect, string techniqueName, byte[] vsSource, byte[] psSource, byte[] gsSource, VertexBufferFormat vbLayout, string[] vertexShaderSymbols = null, string[] pixelShaderSymbols = null, string[] geometryShaderSymbols = null)
        {
            this.graphics.ShaderManager.CreateTechnique(
                effect,
                techniqueName,
                vsSource,
                psSource,
                gsSource,
                vbLayout,
                vertexShaderSymbols,
                pixelShaderSymbols,
                geometryShaderSymbols);
        }

        public void CreateTechnique(Effect effect, string techniqueName, string vsSource, string psSource, VertexBufferFormat vbLayout, string[] vertexShaderSymbols, string[] pixelShaderSymbols)
        {
            this.graphics.ShaderManager.CreateTechnique(
                effect,
                techniqueName,
                vsSource,
                psSource,
                vbLayout,
                vertexShaderSymbols,
                pixelShaderSymbols);
        }

        /// <summary>
        /// Creates a technique from shader sources with a geometry shader.
        /// </summary>
        public void CreateTechnique(Effect effect, string techniqueName, string vsSource, string psSource, string gsSource, VertexBufferFormat vbLayout, string[] vertexShaderSymbols, string[] pixelShaderSymbols, string[] geometryShaderSymbols)
        {
            this.graphics.ShaderManager.CreateTechnique(
                effect,
                techniqueName,
                vsSource,
                psSource,
                gsSource,
                vbLayout,
                vertexShaderSymbols,
                pixelShaderSymbols,
                geometryShaderSymbols);
        }

        /// <summary>
        /// Apply State render.
        /// </summary>
        public void ApplyRenderState(RenderStateDescription renderState)
        {
            // Only these five members are copied, into the device's own RenderState instance. The
            // caller's description is never kept by reference.
            this.RenderState.BlendState = renderState.BlendState;
            this.RenderState.DepthStencilState = renderState.DepthStencilState;
            this.RenderState.RasterizerState = renderState.RasterizerState;
            this.RenderState.ScissorRectangle = renderState.ScissorRectangle;
            this.RenderState.DepthRange = renderState.DepthRange;

            // Viewport and DepthRange go by ref, so the platform call can read or write this
            // device's fields.
            this.graphics.ApplyRenderState(this.RenderState, ref this.Viewport, ref this.DepthRange);
        }

        /// <summary>
        /// Reapplies the stored state as is, for example after InvalidateState or after the
        /// Viewport field changes.
        /// </summary>
        public void ApplyRenderState()
        {
            this.graphics.ApplyRenderState(this.RenderState, ref this.Viewport, ref this.DepthRange);
        }

        /// <summary>
        /// Invalidate state render in gpu. Usually after doing native code invocation.
        /// </summary>
        public void InvalidateState()
        {
            this.graphics.InvalidateState();
        }

        /// <summary>
        /// Associate a texture to the current shader.
        /// </summary>
        /// <param name="texture">Texture to associate</param>
        /// <param name="slot">Slot number into the shader</param>
        /// <param name="textureUsage">Usage of the given texture</param>
        public void SetTexture(Common.Graphics.Texture texture, int slot, TextureSlotUsage textureUsage = TextureSlotUsage.DIFFUSE)
        {
            // Uses the sampler state stored on the texture itself. Use the other overload to
            // override it.
            this.graphics.ShaderManager.SetTexture(texture, slot, texture.SamplerState, textureUsage);
        }

        /// <summary>
        /// Associate a texture to the current shader
        /// </summary>
        /// <param name="texture">Texture to associate</param>
        /// <param name="slot">Slot number into the shader</param>
        /// <param name="samplerState">Sampler state description of the texture</param>
        /// <param name="textureUsage">Usage of the given texture</param>
        public void SetTexture(Common.Graphics.Texture texture, int slot, SamplerStateDescription samplerState, TextureSlotUsage textureUsage = TextureSlotUsage.DIFFUSE)
        {
            this.graphics.ShaderManager.SetTexture(texture, slot, samplerState, textureUsage);
        }

        /// <summary>
        /// Known whether an effect contains the specified technique.
        /// </summary>
        public bool TechniqueExists(Effect effect, string techniqueName)
        {
            return this.graphics.ShaderManager.TechniqueExists(effect, techniqueName);
        }

        /// <summary>
        /// Obtains the associated VertexBufferFormat of the given effect and technique name.
        /// </summary>
        /// <param name="effect">The effect where the technique is.</param>
        /// <param name="techniqueName">The technique name to seek.</param>
        /// <returns>The associated VertexBufferFormat.</returns>
        public VertexBufferFormat GetShaderTechniqueFormat(Effect effect, string techniqueName)
        {
            return this.graphics.ShaderManager.GetShaderTechniqueFormat(effect, techniqueName);
        }

        /// <summary>
        /// Updates the graphic device state.
        /// </summary>
        /// <param name="gameTime">Gametime structure.</param>
        public override void Update(TimeSpan gameTime)
        {
            // Called once per update, so render target pool maintenance runs every frame.
            this.RenderTargets.CheckPools();
        }

        /// <summary>
        /// Convert a t3d view matrix into a platform view matrix
        /// </summary>
        /// <param name="source">Source</param>
        /// <param name="target">Target</param>
        public void ToPlatformViewMatrix(ref Matrix source, out Matrix target)
        {
            this.graphics.ToPlatformViewMatrix(ref source, out target);
        }

        /// <summary>
        /// Convert a t3d matrix, into a shader matrix
        /// </summary>
        /// <param name="source">Source</param>
        /// <param name="target">Target</param>
        public void ToShaderMatrix(ref Matrix source, out Matrix target)
        {
            this.graphics.ToShaderMatrix(ref source, out target);
        }        
    }
}
