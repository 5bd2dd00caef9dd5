using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;
using WaveEngine.Common.Graphics;

namespace WaveEngine.OpenGL
{
    /// <summary>
    /// Sends texture parameters only when they differ from the values last applied for each texture
    /// target.
    /// </summary>
    public class SamplerStateGL
    {
        private const TextureFilter AnisotropicMask = TextureFilter.Anisotropic;
        private const TextureFilter ComparisonMask = TextureFilter.Comparison;
        /// <summary>
        /// Keyed by target, not by texture object, so binding a different texture to the same
        /// target keeps the old cache entry.
        /// </summary>
        public Dictionary<TextureTarget, SamplerStateDescriptionGL> StateCache;

        public SamplerStateGL()
        {
            this.StateCache = new Dictionary<TextureTarget, SamplerStateDescriptionGL>();
        }

        public void Apply(TextureTarget texture, bool hasMipmap, ref SamplerStateDescriptionGL descriptionGL)
        {
            SamplerStateDescriptionGL cachedGL;
            if (!this.StateCache.TryGetValue(texture, out cachedGL))
            {
                // A fresh entry starts at default values, so a parameter that happens to equal the
                // default is never sent.
                cachedGL = default(SamplerStateDescriptionGL);
                // The struct is copied into the dictionary here; later updates change only the
                // local copy and are never stored back.
                this.StateCache.Add(texture, cachedGL);
            }

            if (cachedGL.TextureWrapS != descriptionGL.TextureWrapS)
            {
                cachedGL.TextureWrapS = descriptionGL.TextureWrapS;
                GL.TexParameter(texture, TextureParameterName.TextureWrapS, (int)descriptionGL.TextureWrapS);
            }

            if (cachedGL.TextureWrapT != descriptionGL.TextureWrapT)
            {
                cachedGL.TextureWrapT = descriptionGL.TextureWrapT;
                GL.TexParameter(texture, TextureParameterName.TextureWrapT, (int)descriptionGL.TextureWrapT);
            }

            if (cachedGL.MinFilter != descriptionGL.MinFilter)
            {
                cachedGL.MinFilter = descriptionGL.MinFilter;
                // Textures without mipmaps get Linear, since a mipmapped min filter on a texture
                // with no mip levels leaves it incomplete; the cache still records the requested
                // filter.
                GL.TexParameter(texture, TextureParameterName.TextureMinFilter, hasMipmap ? (int)descriptionGL.MinFilter : (int)TextureMinFilter.Linear);
            }

            if (cachedGL.MagFilter != descriptionGL.MagFilter)
            {
                cachedGL.MagFilter = descriptionGL.MagFilter;
                GL.TexParameter(texture, TextureParameterName.TextureMagFilter, (int)descriptionGL.MagFilter);
            }

            if (cachedGL.MaxAnisotropy != descriptionGL.MaxAnisotropy)
            {
                cachedGL.MaxAnisotropy = descriptionGL.MaxAnisotropy;
                GL.TexParameter(texture, (TextureParameterName)ExtTextureFilterAnisotropic.TextureMaxAnisotropyExt, descriptionGL.MaxAnisotropy);
            }

            if (cachedGL.TextureWrapR != descriptionGL.TextureWrapR)
            {
                cachedGL.TextureWrapR = descriptionGL.TextureWrapR;
                GL.TexParameter(texture, TextureParameterName.TextureWrapR, (int)descriptionGL.TextureWrapR);
            }

            if (cachedGL.CompareMode != descriptionGL.CompareMode)
            {
                cachedGL.CompareMode = descriptionGL.CompareMode;
                GL.TexParameter(texture, TextureParameterName.TextureCompareMode, (int)descriptionGL.CompareMode);
            }

            if (cachedGL.ComparisonFunc != descriptionGL.ComparisonFunc)
            {
                cachedGL.ComparisonFunc = descriptionGL.ComparisonFunc;
                GL.TexParameter(texture, TextureParameterName.TextureCompareFunc, (int)descriptionGL.ComparisonFunc);
            }

            if (cachedGL.MinLod != descriptionGL.MinLod)
            {
                cachedGL.MinLod = descriptionGL.MinLod;
                GL.TexParameter(texture, TextureParameterName.TextureMinLod, descriptionGL.MinLod);
            }

            if (cachedGL.MaxLod != descriptionGL.MaxLod)
            {
                cachedGL.MaxLod = descriptionGL.MaxLod;
                GL.TexParameter(texture, TextureParameterName.TextureMaxLod, descriptionGL.MaxLod);
            }

            // This compares array references, so each new description counts as a change even when
            // the colours are equal.
            if (cachedGL.BorderColor != descriptionGL.BorderColor)
            {
                cachedGL.BorderColor = descriptionGL.BorderColor;
                GL.TexParameter(texture, TextureParameterName.TextureBorderColor, descriptionGL.BorderColor);
            }
        }
    }
}
