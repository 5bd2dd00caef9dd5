using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Math = WaveEngine.Common.Math;
using OTK = OpenTK.Graphics.OpenGL;

namespace WaveEngine.OpenGL
{
    using Common = WaveEngine.Common.Graphics;
    /// <summary>
    /// Provides shaders handling
    /// </summary>
    public class ShaderManager : Common.IShaderManager, IDisposable
    {
        #region Nested classes
        /// <summary>
        /// Locates one uniform-backed field inside a pinned parameter or matrix object by byte
        /// offset.
        /// </summary>
        private class OffsetMap
        {
            public int Offset;

            public string UniformName;

            public Type FieldType;
        }
        #endregion

        #region Instance fields

        private const int DefaultLookupIndex = 0;
        private const int CubeMapLookupIndex = 1;
        private const int RenderTargetLookupIndex = 2;
        private const int VideoTextureLookupIndex = 3;
        private const int DepthTextureLookupIndex = 4;
        /// <summary>
        /// Numeric value of the external OES texture target.
        /// </summary>
        private const int TextureExternalOes = 0x8D65;

        /// <summary>
        /// The active shader.
        /// </summary>
        internal GLSLTechnique ActiveShader;

        private Dictionary<int, SamplerStateDescriptionGL> samplerStatesCache;

        private SamplerStateGL nativeSamplerState;

        private Graphics graphics;

        /// <summary>
        /// The loaded effects.
        /// </summary>
        private Dictionary<Type, GLSLShader> effects;

        /// <summary>
        /// The offset mappings.
        /// </summary>
        private Dictionary<Type, List<OffsetMap>> offsetMappings;

        /// <summary>
        /// The cached vector2 hash.
        /// </summary>
        private static int vector2Hash;

        /// <summary>
        /// The cached vector3 hash.
        /// </summary>
        private static int vector3Hash;

        /// <summary>
        /// The cached vector4 hash.
        /// </summary>
        private static int vector4Hash;

        /// <summary>
        /// The cached matrix hash.
        /// </summary>
        private static int matrixHash;

        /// <summary>
        /// The cached float hash;
        /// </summary>
        private static int floatHash;

        /// <summary>
        /// The cached int hash;
        /// </summary>
        private static int intHash;

        /// <summary>
        /// The current technique instance
        /// </summary>
        private GLSLTechnique currentTechnique;

        /// <summary>
        /// Cache for current cached technique.
        /// </summary>
        private string cachedTechnique;

        /// <summary>
        /// Cache for current cached material.
        /// </summary>
        private Common.Effect cachedMaterial;

        #endregion

        #region Initialize
        /// <summary>
        /// Initializes static members of the <see cref="ShaderManager" /> class.
        /// </summary>
        static ShaderManager()
        {
            // Type hashes are computed once so SetParameters can pick a uniform setter by
            // comparing ints instead of Type objects.
            vector2Hash = typeof(Math.Vector2).GetHashCode();
            vector3Hash = typeof(Math.Vector3).GetHashCode();
            vector4Hash = typeof(Math.Vector4).GetHashCode();
            matrixHash = typeof(Math.Matrix).GetHashCode();

            floatHash = typeof(float).GetHashCode();
            intHash = typeof(int).GetHashCode();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShaderManager" /> class.
        /// </summary>
        public ShaderManager(Graphics graphics)
        {
            this.graphics = graphics;
            this.effects = new Dictionary<Type, GLSLShader>();
            this.offsetMappings = new Dictionary<Type, List<OffsetMap>>();
            this.samplerStatesCache = new Dictionary<int, SamplerStateDescriptionGL>();
            this.nativeSamplerState = new SamplerStateGL();
        }

        /// <summary>
        /// Create shader technique from shader source code
        /// </summary>
        /// <param name="parentEffect">Parent effect</param>
        /// <param name="techniqueName">Technique name</param>
        /// <param name="vsSource">Vertex shader source code</param>
        /// <param name="psSource">Pixel shader source code</param>
        /// <param name="vbLayout">Vertex buffer layout</param>
        /// <param name="vertexShaderSymbols">Vertex shader symbols</param>
        /// <param name="pixelShaderSymbols">Pixel shader symbols</param>
        public void CreateTechnique(Common.Effect parentEffect, string techniqueName, byte[] vsSource, byte[] psSource, Common.VertexBufferFormat vbLayout, string[] vertexShaderSymbols, string[] pixelShaderSymbols)
        {
            this.CreateTechnique(parentEffect, techniqueName, vsSource, psSource, null, vbLayout, vertexShaderSymbols, pixelShaderSymbols, null);
        }

        /// <summary>
        /// Create shader technique from shader source code
        /// </summary>
        /// <param name="parentEffect">Parent effect</param>
        /// <param name="techniqueName">Technique name</param>
        /// <param name="vsSource">Vertex shader source code</param>
        /// <param name="psSource">Pixel shader source code</param>
        /// <param name="gsSource">Geometry shader source code</param>
        /// <param name="vbLayout">Vertex buffer layout</param>
        /// <param name="vertexShaderSymbols">Vertex shader symbols</param>
        /// <param name="pixelShaderSymbols">Pixel shader symbols</param>
        /// <param name="geometryShaderSymbols">Geometry shader symbols</param>
        public void CreateTechnique(Common.Effect parentEffect, string techniqueName, byte[] vsSource, byte[] psSource, byte[] gsSource, Common.VertexBufferFormat vbLayout, string[] vertexShaderSymbols, string[] pixelShaderSymbols, string[] geometryShaderSymbols)
        {
            if (vsSource == null)
            {
                throw new ArgumentNullException("vsSource");
            }

            if (psSource == null)
            {
                throw new ArgumentNullException("psSource");
            }

            // Shader bytes are decoded as ASCII, so any non-ASCII byte turns into '?'.
            string vsSourceStr = Encoding.ASCII.GetString(vsSource);
            string psSourceStr = Encoding.ASCII.GetString(psSource);
            string gsSourceStr = null;
            if (gsSource != null)
            {
                gsSourceStr = Encoding.ASCII.GetString(gsSource);
            }

            this.CreateTechnique(parentEffect, techniqueName, vsSourceStr, psSourceStr, gsSourceStr, vbLayout, vertexShaderSymbols, pixelShaderSymbols, geometryShaderSymbols);
        }

        /// <summary>
        /// Create shader technique from shader source code
        /// </summary>
        /// <param name="parentEffect">Parent effect</param>
        /// <param name="techniqueName">Technique name</param>
        /// <param name="vsSource">Vertex shader source code</param>
        /// <param name="psSource">Pixel shader source code</param>
        /// <param name="vbLayout">Vertex buffer layout</param>
        /// <param name="vertexShaderSymbols">Vertex shader symbols</param>
        /// <param name="pixelShaderSymbols">Pixel shader symbols</param>
        public void CreateTechnique(Common.Effect parentEffect, string techniqueName, string vsSource, string psSource, Common.VertexBufferFormat vbLayout, string[] vertexShaderSymbols, string[] pixelShaderSymbols)
        {
            this.CreateTechnique(parentEffect, techniqueName, vsSource, psSource, null, vbLayout, vertexShaderSymbols, pixelShaderSymbols, null);
        }

        /// <summary>
        /// Create shader technique from shader source code
        /// </summary>
        /// <param name="parentEffect">Parent effect</param>
        /// <param name="techniqueName">Technique name</param>
        /// <param name="vsSource">Vertex shader source code</param>
        /// <param name="psSource">Pixel shader source code</param>
        /// <param name="gsSource">Geometry shader source code</param>
        /// <param name="vbLayout">Vertex buffer layout</param>
        /// <param name="vertexShaderSymbols">Vertex shader symbols</param>
        /// <param name="pixelShaderSymbols">Pixel shader symbols</param>
        /// <param name="geometryShaderSymbols">Geometry shader symbols</param>
        public void CreateTechnique(Common.Effect parentEffect, string techniqueName, string vsSource, string psSource, string gsSource, Common.VertexBufferFormat vbLayout, string[] vertexShaderSymbols, string[] pixelShaderSymbols, string[] geometryShaderSymbols)
        {
            if (vbLayout == null)
            {
                // The string passed becomes the parameter name of the exception, not its message.
                throw new ArgumentNullException("Vertex buffer layout cannot be null.");
            }

            // Techniques are cached per effect type, not per instance, so every instance of one
            // effect class shares the compiled programs.
            Type effectType = parentEffect.GetType();
            GLSLShader shaderEffect;

            if (!this.effects.TryGetValue(effectType, out shaderEffect))
            {
                shaderEffect = new GLSLShader(parentEffect);
                this.effects.Add(effectType, shaderEffect);
            }

            // A technique name already present is silently kept; new sources under that name are
            // not compiled.
            if (shaderEffect.Techniques.ContainsKey(techniqueName))
            {
                return;
            }

            GLSLTechnique shader = new GLSLTechnique(vsSource, psSource, gsSource, parentEffect, vbLayout, vertexShaderSymbols, pixelShaderSymbols, geometryShaderSymbols);
            this.effects[effectType].Techniques.Add(techniqueName, shader);
        }

        /// <summary>
        /// Check if technique exists
        /// </summary>
        /// <param name="effect">Effect</param>
        /// <param name="techniqueName">Technique name</param>
        /// <returns>True if exists</returns>
        public bool TechniqueExists(Common.Effect effect, string techniqueName)
        {
            Type effectType = effect.GetType();

            if (!this.effects.ContainsKey(effectType))
            {
                return false;
            }

            return this.effects[effectType].Techniques.ContainsKey(techniqueName);
        }

        /// <summary>
        /// Get vertex buffer shader format
        /// </summary>
        /// <param name="effect">Effect</param>
        /// <param name="techniqueName">Technique name</param>
        /// <returns>The vertex buffer shader format</returns>
        public Common.VertexBufferFormat GetShaderTechniqueFormat(Common.Effect effect, string techniqueName)
        {
            Type effectType = effect.GetType();

            if (!this.effects.ContainsKey(effectType))
            {
                return null;
            }

            GLSLTechnique technique;
            this.effects[effectType].Techniques.TryGetValue(techniqueName, out technique);

            if (technique == null)
            {
                return null;
            }

            return technique.VertexBufferFormat;
        }

        /// <summary>
        /// Apply effect to all next drawings.
        /// </summary>
        /// <param name="effect">Effect</param>
        public void ApplyEffect(Common.Effect effect)
        {
            // The program switch is skipped when the same effect instance and technique were
            // applied last; ResetCachedMaterial forces the next call to rebind.
            string currentTechnique = effect.CurrentTechnique;

            bool cachedTechniqueExists = this.cachedMaterial == effect && this.cachedTechnique == currentTechnique;
            if (!cachedTechniqueExists)
            {
                // Throws KeyNotFoundException if CreateTechnique never ran for this effect type or
                // technique name.
                var currentEffect = this.effects[effect.GetType()];
                this.currentTechnique = currentEffect.Techniques[currentTechnique];

                this.CacheUseProgram(this.currentTechnique);
                this.ActiveShader = this.currentTechnique;
            }

            // Tells the effect whether its program stayed bound, then parameters and matrices are
            // pushed on every call.
            effect.SetParameters(cachedTechniqueExists);

            if (effect.Parameters != null)
            {
                this.SetParameters(effect, currentTechnique);
            }

            this.SetShaderMatrices(effect, currentTechnique);

            // Stored after the uniforms are pushed, so a throw above leaves the previous cache in
            // place.
            this.cachedMaterial = effect;
            this.cachedTechnique = currentTechnique;
        }

        /// <summary>
        /// Binds a texture to a slot of the active shader: the texture goes to texture unit
        /// <paramref name="slot"/>, the sampler uniform of that slot points at the unit, and the
        /// sampler state is applied to the bound target.
        /// </summary>
        /// <param name="texture">The texture.</param>
        /// <param name="slot">The slot.</param>
        /// <param name="samplerState">The sampler state.</param>
        /// <param name="textureUsage">What the texture is used for.</param>
        public void SetTexture(Common.Texture texture, int slot, Common.SamplerStateDescription samplerState, Common.TextureSlotUsage textureUsage)
        {
            ShaderUniform uniform;
            if (!this.ActiveShader.TextureUniforms.TryGetValue(slot.ToString(), out uniform) || uniform.Location == -1)
            {
                // The active program samples nothing in this slot.
                return;
            }

            int lookupIndex = DefaultLookupIndex;
            if (texture is Common.RenderTarget)
            {
                lookupIndex = RenderTargetLookupIndex;
            }
            else if (texture is Common.DepthTexture)
            {
                lookupIndex = DepthTextureLookupIndex;
            }
            else if (texture.Type == Common.TextureType.TextureCube)
            {
                lookupIndex = CubeMapLookupIndex;
            }

            OTK.TextureTarget target = OTK.TextureTarget.Texture2D;
            uint nativeHandle;
            var renderTargets = (RenderTargetManager)this.graphics.RenderTargetManager;
            switch (lookupIndex)
            {
                case RenderTargetLookupIndex:
                    nativeHandle = renderTargets.TargetFromHandle<GLRenderTarget>(texture.TextureHandle).TextureHandle;
                    break;
                case DepthTextureLookupIndex:
                    nativeHandle = renderTargets.DepthFromHandle<GLDepth>(texture.TextureHandle).DepthHandle;
                    break;
                case CubeMapLookupIndex:
                    target = OTK.TextureTarget.TextureCubeMap;
                    nativeHandle = ((TextureManager)this.graphics.TextureManager).TextureFromHandle<uint>(texture.TextureHandle);
                    break;
                default:
                    nativeHandle = ((TextureManager)this.graphics.TextureManager).TextureFromHandle<uint>(texture.TextureHandle);
                    break;
            }

            OTK.GL.ActiveTexture(OTK.TextureUnit.Texture0 + slot);
            OTK.GL.BindTexture(target, nativeHandle);
            uniform.SetValue(slot);

            // Descriptions are converted once per distinct sampler state.
            int samplerKey = samplerState.GetHashCode();
            SamplerStateDescriptionGL samplerStateGL;
            if (!this.samplerStatesCache.TryGetValue(samplerKey, out samplerStateGL))
            {
                samplerStateGL = new SamplerStateDescriptionGL(ref samplerState);
                this.samplerStatesCache.Add(samplerKey, samplerStateGL);
            }

            this.nativeSamplerState.Apply(target, texture.Levels > 1, ref samplerStateGL);
        }

        internal void ResetCachedMaterial()
        {
            this.cachedMaterial = null;
        }

        #endregion

        #region IDispose

        /// <inheritdoc/>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Uses the program and stores it as the active shader.
        /// </summary>
        /// <param name="program">Program to use</param>
        private void CacheUseProgram(GLSLTechnique program)
        {
            OTK.GL.UseProgram(program.ProgramHandle);
            this.ActiveShader = program;
        }

        /// <summary>
        /// Sets the value of the current shader technique.
        /// </summary>
        /// <param name="effect">
        /// The shader effect with the the value to be setted to the current technique.
        /// </param>
        private unsafe void SetShaderMatrices(Common.Effect effect, string technique)
        {
            GLSLTechnique shaderTechnique = this.effects[effect.GetType()].Techniques[technique];

            this.CreateObjectOffsetMap(effect.Matrices);
            // Pinning keeps the object from moving while raw offsets are read; the handle must be
            // freed, and a throw in the loop would skip the Free.
            GCHandle handle = GCHandle.Alloc(effect.Matrices, GCHandleType.Pinned);
            byte* matricesPointer = (byte*)handle.AddrOfPinnedObject();

            List<OffsetMap> matrixOffsetMap = this.offsetMappings[effect.Matrices.GetType()];
            foreach (OffsetMap map in matrixOffsetMap)
            {
                if (shaderTechnique.MatrixUniforms.ContainsKey(map.UniformName))
                {
                    ShaderUniform uni = shaderTechnique.MatrixUniforms[map.UniformName];
                    if (uni.Location != -1)
                    {
                        uni.SetValue((Math.Matrix*)&matricesPointer[map.Offset]);
                    }
                }
            }

            handle.Free();
        }

        /// <summary>
        /// Sets the rest of technique parameters.
        /// </summary>
        /// <param name="effect">The effect.</param>
        private unsafe void SetParameters(Common.Effect effect, string technique)
        {
            GLSLTechnique shaderTechnique = this.effects[effect.GetType()].Techniques[technique];
            Type type = effect.Parameters.GetType();
            this.CreateObjectOffsetMap(effect.Parameters);
            GCHandle handle = GCHandle.Alloc(effect.Parameters, GCHandleType.Pinned);
            byte* parametersPointer = (byte*)handle.AddrOfPinnedObject();

            List<OffsetMap> offsetMap = this.offsetMappings[type];
            foreach (OffsetMap map in offsetMap)
            {
                if (shaderTechnique.ParameterUniforms.ContainsKey(map.UniformName))
                {
                    ShaderUniform uni = shaderTechnique.ParameterUniforms[map.UniformName];
                    if (uni.Location != -1)
                    {
                        int hashCode = map.FieldType.GetHashCode();

                        if (hashCode == vector2Hash)
                        {
                            uni.SetValue((Math.Vector2*)&parametersPointer[map.Offset]);
                        }
                        else if (hashCode == vector3Hash)
                        {
                            uni.SetValue((Math.Vector3*)&parametersPointer[map.Offset]);
                        }
                        else if (hashCode == vector4Hash)
                        {
                            uni.SetValue((Math.Vector4*)&parametersPointer[map.Offset]);
                        }
                        else if (hashCode == matrixHash)
                        {
                            uni.SetValue((Math.Matrix*)&parametersPointer[map.Offset]);
                        }
                        else if (hashCode == floatHash)
                        {
                            uni.SetValue((float*)& parametersPointer[map.Offset]);
                        }
                        else if (hashCode == intHash)
                        {
                            uni.SetValue((int*)&parametersPointer[map.Offset]);
                        }
                        else
                        {
                            throw new InvalidOperationException("Invalid field type " + map.FieldType.FullName);
                        }
                    }
                }
            }

            handle.Free();
        }

        /// <summary>
        /// The map is built once per runtime type, so all instances of a parameter type must share
        /// one field layout.
        /// </summary>
        private void CreateObjectOffsetMap(object targetObject)
        {
            Type type = targetObject.GetType();

            if (!this.offsetMappings.ContainsKey(type))
            {
                List<OffsetMap> objectMap = this.GetObjectMappedFields(targetObject);
                this.offsetMappings.Add(type, objectMap);
            }
        }

        /// <summary>
        /// Offsets come from Marshal.OffsetOf, so they are valid for the pinned data only when the
        /// managed and marshalled layouts agree.
        /// </summary>
        private List<OffsetMap> GetObjectMappedFields(object targetObject, string fieldPrefix = "", int fieldOffset = 0)
        {
            Type parameterType = targetObject.GetType();
            List<OffsetMap> offsets = new List<OffsetMap>();

            FieldInfo[] fields = parameterType.GetFields();
            for (int i = 0; i < fields.Length; i++)
            {
                FieldInfo fieldInfo = fields[i];
                object field = fields[i].GetValue(targetObject);

                Type fieldType = fieldInfo.FieldType;
                // The type test uses the boxed value, so a null reference field falls through to
                // the recursive branch.
                if (field is Math.Vector2 || field is Math.Vector3 || field is Math.Vector4 || field is Math.Matrix || field is int || field is float)
                {
                    offsets.Add(new OffsetMap
                    {
                        UniformName = fieldPrefix + fieldInfo.Name,
                        Offset = (int)Marshal.OffsetOf(parameterType, fieldInfo.Name) + fieldOffset,
                        FieldType = fieldType
                    });
                }
                else
                {
                    // Nested fields get the parent field name as prefix with no separator: a field
                    // Color inside Light maps to the uniform LightColor, offset Light plus Color.
                    var subOffsets = this.GetObjectMappedFields(field, fieldInfo.Name, (int)Marshal.OffsetOf(parameterType, fieldInfo.Name));
                    offsets.AddRange(subOffsets);
                }
            }

            return offsets;
        }

        #endregion
    }
}
