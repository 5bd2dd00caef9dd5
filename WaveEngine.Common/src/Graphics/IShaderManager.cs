namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Platform shader manager: compiles the techniques of effects and applies them.
    /// </summary>
    public interface IShaderManager
    {
        /// <summary>
        /// Creates a technique of an effect from shader code.
        /// </summary>
        /// <param name="parentEffect">The effect.</param>
        /// <param name="techniqueName">The technique name.</param>
        /// <param name="vsSource">The vertex shader code.</param>
        /// <param name="psSource">The pixel shader code.</param>
        /// <param name="vbLayout">The vertex buffer layout.</param>
        /// <param name="vertexShaderSymbols">The vertex shader symbols.</param>
        /// <param name="pixelShaderSymbols">The pixel shader symbols.</param>
        void CreateTechnique(Effect parentEffect, string techniqueName, byte[] vsSource, byte[] psSource, VertexBufferFormat vbLayout, string[] vertexShaderSymbols, string[] pixelShaderSymbols);

        /// <summary>
        /// Creates a technique of an effect from shader code, with a geometry shader.
        /// </summary>
        /// <param name="parentEffect">The effect.</param>
        /// <param name="techniqueName">The technique name.</param>
        /// <param name="vsSource">The vertex shader code.</param>
        /// <param name="psSource">The pixel shader code.</param>
        /// <param name="gsSource">The geometry shader code.</param>
        /// <param name="vbLayout">The vertex buffer layout.</param>
        /// <param name="vertexShaderSymbols">The vertex shader symbols.</param>
        /// <param name="pixelShaderSymbols">The pixel shader symbols.</param>
        /// <param name="geometryShaderSymbols">The geometry shader symbols.</param>
        void CreateTechnique(Effect parentEffect, string techniqueName, byte[] vsSource, byte[] psSource, byte[] gsSource, VertexBufferFormat vbLayout, string[] vertexShaderSymbols, string[] pixelShaderSymbols, string[] geometryShaderSymbols);

        /// <summary>
        /// Creates a technique of an effect from shader source text.
        /// </summary>
        /// <param name="parentEffect">The effect.</param>
        /// <param name="techniqueName">The technique name.</param>
        /// <param name="vsSource">The vertex shader source.</param>
        /// <param name="psSource">The pixel shader source.</param>
        /// <param name="vbLayout">The vertex buffer layout.</param>
        /// <param name="vertexShaderSymbols">The vertex shader symbols.</param>
        /// <param name="pixelShaderSymbols">The pixel shader symbols.</param>
        void CreateTechnique(Effect parentEffect, string techniqueName, string vsSource, string psSource, VertexBufferFormat vbLayout, string[] vertexShaderSymbols, string[] pixelShaderSymbols);

        /// <summary>
        /// Creates a technique of an effect from shader source text, with a geometry shader.
        /// </summary>
        /// <param name="parentEffect">The effect.</param>
        /// <param name="techniqueName">The technique name.</param>
        /// <param name="vsSource">The vertex shader source.</param>
        /// <param name="psSource">The pixel shader source.</param>
        /// <param name="gsSource">The geometry shader source.</param>
        /// <param name="vbLayout">The vertex buffer layout.</param>
        /// <param name="vertexShaderSymbols">The vertex shader symbols.</param>
        /// <param name="pixelShaderSymbols">The pixel shader symbols.</param>
        /// <param name="geometryShaderSymbols">The geometry shader symbols.</param>
        void CreateTechnique(Effect parentEffect, string techniqueName, string vsSource, string psSource, string gsSource, VertexBufferFormat vbLayout, string[] vertexShaderSymbols, string[] pixelShaderSymbols, string[] geometryShaderSymbols);

        /// <summary>
        /// Determines whether an effect has a technique.
        /// </summary>
        /// <param name="effect">The effect.</param>
        /// <param name="techniqueName">The technique name.</param>
        /// <returns><c>true</c> if the technique exists; otherwise, <c>false</c>.</returns>
        bool TechniqueExists(Effect effect, string techniqueName);

        /// <summary>
        /// Gets the vertex buffer layout of a technique.
        /// </summary>
        /// <param name="effect">The effect.</param>
        /// <param name="techniqueName">The technique name.</param>
        /// <returns>The layout, or null if the technique does not exist.</returns>
        VertexBufferFormat GetShaderTechniqueFormat(Effect effect, string techniqueName);

        /// <summary>
        /// Applies an effect, with its current technique and parameters, to the next drawings.
        /// </summary>
        /// <param name="effect">The effect.</param>
        void ApplyEffect(Effect effect);

        /// <summary>
        /// Binds a texture to a slot of the active shader.
        /// </summary>
        /// <param name="texture">The texture.</param>
        /// <param name="slot">The slot.</param>
        /// <param name="samplerState">The sampler state.</param>
        /// <param name="textureUsage">What the texture is used for.</param>
        void SetTexture(Texture texture, int slot, SamplerStateDescription samplerState, TextureSlotUsage textureUsage);
    }
}
