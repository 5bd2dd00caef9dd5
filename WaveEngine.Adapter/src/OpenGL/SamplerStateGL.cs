using OpenTK.Graphics.OpenGL;
using WaveEngine.Common.Graphics;

namespace WaveEngine.OpenGL
{
    /// <summary>
    /// Sends the texture parameters of a sampler state to the texture bound to a target.
    /// </summary>
    public class SamplerStateGL
    {
        private const TextureFilter AnisotropicMask = TextureFilter.Anisotropic;
        private const TextureFilter ComparisonMask = TextureFilter.Comparison;

        /// <summary>
        /// Texture parameters belong to the texture object bound to the target, not to the
        /// target, so every parameter is sent on each call; a value equal to a default, such as
        /// a maximum LOD of zero or comparison mode None, is sent too.
        /// </summary>
        public void Apply(TextureTarget texture, bool hasMipmap, ref SamplerStateDescriptionGL descriptionGL)
        {
            GL.TexParameter(texture, TextureParameterName.TextureWrapS, (int)descriptionGL.TextureWrapS);
            GL.TexParameter(texture, TextureParameterName.TextureWrapT, (int)descriptionGL.TextureWrapT);

            // Textures without mipmaps get Linear, since a mipmapped min filter on a texture with
            // no mip levels leaves it incomplete.
            GL.TexParameter(texture, TextureParameterName.TextureMinFilter, hasMipmap ? (int)descriptionGL.MinFilter : (int)TextureMinFilter.Linear);
            GL.TexParameter(texture, TextureParameterName.TextureMagFilter, (int)descriptionGL.MagFilter);
            GL.TexParameter(texture, (TextureParameterName)ExtTextureFilterAnisotropic.TextureMaxAnisotropyExt, descriptionGL.MaxAnisotropy);
            GL.TexParameter(texture, TextureParameterName.TextureWrapR, (int)descriptionGL.TextureWrapR);
            GL.TexParameter(texture, TextureParameterName.TextureCompareMode, (int)descriptionGL.CompareMode);
            GL.TexParameter(texture, TextureParameterName.TextureCompareFunc, (int)descriptionGL.ComparisonFunc);
            GL.TexParameter(texture, TextureParameterName.TextureMinLod, descriptionGL.MinLod);
            GL.TexParameter(texture, TextureParameterName.TextureMaxLod, descriptionGL.MaxLod);
            GL.TexParameter(texture, TextureParameterName.TextureBorderColor, descriptionGL.BorderColor);
        }
    }
}
