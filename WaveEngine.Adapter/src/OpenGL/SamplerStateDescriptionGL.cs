/*
 * Converts the engine's sampler description into the OpenTK texture parameter values that
 * SamplerStateGL.Apply sends to a bound texture. The constructor splits the engine filter into its
 * two flag bits, comparison and anisotropy, and the remaining min/mag/mip combination. It then
 * maps each part and each address mode through the switches and static converters. Wrap modes,
 * border colour, comparison function and LOD range are stored alongside, so the whole sampler
 * state can be applied as one struct.
 */
using OpenTK.Graphics.OpenGL;
using WaveEngine.Common.Graphics;

namespace WaveEngine.OpenGL
{
    public struct SamplerStateDescriptionGL
    {
        /// <summary>
        /// These are flag bits inside TextureFilter. They are tested on their own and masked out
        /// before the filter switch.
        /// </summary>
        private const TextureFilter AnisotropicMask = TextureFilter.Anisotropic;
        private const TextureFilter ComparisonMask = TextureFilter.Comparison;
        public TextureWrapMode TextureWrapS;
        public TextureWrapMode TextureWrapT;
        public TextureWrapMode TextureWrapR;
        public TextureMinFilter MinFilter;
        public TextureMagFilter MagFilter;
        public float[] BorderColor;
        public OpenTK.Graphics.OpenGL.DepthFunction ComparisonFunc;
        public TextureCompareMode CompareMode;
        public int MaxAnisotropy;
        public float MinLod;
        public float MaxLod;

        public SamplerStateDescriptionGL(ref SamplerStateDescription description)
        {
            TextureWrapS = ToOpenGLTextureAddressMode(description.AddressU);
            TextureWrapT = ToOpenGLTextureAddressMode(description.AddressV);
            TextureWrapR = ToOpenGLTextureAddressMode(description.AddressW);
            // A new four-element array is built per description, in X, Y, Z, W order, because GL's
            // border colour parameter takes four floats.
            BorderColor = new float[] { description.BorderColorVector.X, description.BorderColorVector.Y, description.BorderColorVector.Z, description.BorderColorVector.W };
            CompareMode = TextureCompareMode.None;
            // Any filter with the comparison bit set makes depth textures compare the sampled
            // value against the reference coordinate instead of returning it.
            if ((description.Filter & ComparisonMask) != 0)
            {
                CompareMode = TextureCompareMode.CompareRToTexture;
            }

            // The function is converted even when comparison is off; GL ignores it while
            // CompareMode is None.
            ComparisonFunc = ToOpenGLDepthFunction(description.ComparisonFunc);
            // Without the anisotropic bit the level is forced to 1, meaning no anisotropic
            // filtering. With the bit set, MaxAnisotropy passes through as given.
            MaxAnisotropy = ((description.Filter & AnisotropicMask) != 0) ? description.MaxAnisotropy : 1;

            // Masking off both flag bits lets, for example, Comparison |
            // MinLinearMagLinearMipLinear match the plain MinLinearMagLinearMipLinear case.
            switch (description.Filter & ~(AnisotropicMask | ComparisonMask))
            {
                // The min filter usually combines the Min and Mip parts in GL's <Min>Mipmap<Mip>
                // form. This all-point case is the one listed combination that yields plain
                // Nearest, with no mipmap term.
                case TextureFilter.MinPointMagPointMipPoint:
                    MinFilter = TextureMinFilter.Nearest;
                    MagFilter = TextureMagFilter.Nearest;
                    break;
                case TextureFilter.MinPointMagPointMipLinear:
                    MinFilter = TextureMinFilter.NearestMipmapLinear;
                    MagFilter = TextureMagFilter.Nearest;
                    break;
                case TextureFilter.MinPointMagLinearMipPoint:
                    MinFilter = TextureMinFilter.NearestMipmapNearest;
                    MagFilter = TextureMagFilter.Linear;
                    break;
                case TextureFilter.MinPointMagLinearMipLinear:
                    MinFilter = TextureMinFilter.NearestMipmapLinear;
                    MagFilter = TextureMagFilter.Linear;
                    break;
                case TextureFilter.MinLinearMagPointMipPoint:
                    MinFilter = TextureMinFilter.LinearMipmapNearest;
                    MagFilter = TextureMagFilter.Nearest;
                    break;
                case TextureFilter.MinLinearMagPointMipLinear:
                    MinFilter = TextureMinFilter.LinearMipmapLinear;
                    MagFilter = TextureMagFilter.Nearest;
                    break;
                case TextureFilter.MinLinearMagLinearMipPoint:
                    MinFilter = TextureMinFilter.LinearMipmapNearest;
                    MagFilter = TextureMagFilter.Linear;
                    break;
                case TextureFilter.MinLinearMagLinearMipLinear:
                    // This maps to LinearMipmapLinear.
                    MinFilter = TextureMinFilter.LinearMipmapLinear;
                    MagFilter = TextureMagFilter.Linear;
                    break;
                // Unrecognised filters get a nearest-mipmap-linear min filter and a linear mag filter.
                default:
                    MinFilter = TextureMinFilter.NearestMipmapLinear;
                    MagFilter = TextureMagFilter.Linear;
                    break;
            }

            MinLod = description.MinLOD;
            MaxLod = description.MaxLOD;
        }

        /// <summary>
        /// Wrap becomes Repeat, Mirror becomes MirroredRepeat, and Border becomes ClampToBorder,
        /// which samples BorderColor. Clamp, and any other value, falls to ClampToEdge.
        /// </summary>
        private static TextureWrapMode ToOpenGLTextureAddressMode(TextureAddressMode addressMode)
        {
            switch (addressMode)
            {
                case TextureAddressMode.Wrap:
                    return TextureWrapMode.Repeat;
                case TextureAddressMode.Mirror:
                    return TextureWrapMode.MirroredRepeat;
                case TextureAddressMode.Border:
                    return TextureWrapMode.ClampToBorder;
                default:
                    return TextureWrapMode.ClampToEdge;
            }
        }

        /// <summary>
        /// Each listed function maps by name. Less, and any value without a case, falls to Less.
        /// </summary>
        private static OpenTK.Graphics.OpenGL.DepthFunction ToOpenGLDepthFunction(ComparisonFunction function)
        {
            switch (function)
            {
                case ComparisonFunction.LessEqual:
                    return OpenTK.Graphics.OpenGL.DepthFunction.Lequal;
                case ComparisonFunction.Greater:
                    return OpenTK.Graphics.OpenGL.DepthFunction.Greater;
                case ComparisonFunction.NotEqual:
                    return OpenTK.Graphics.OpenGL.DepthFunction.Notequal;
                case ComparisonFunction.GreaterEqual:
                    return OpenTK.Graphics.OpenGL.DepthFunction.Gequal;
                case ComparisonFunction.Equal:
                    return OpenTK.Graphics.OpenGL.DepthFunction.Equal;
                case ComparisonFunction.Always:
                    return OpenTK.Graphics.OpenGL.DepthFunction.Always;
                case ComparisonFunction.Never:
                    return OpenTK.Graphics.OpenGL.DepthFunction.Never;
                default:
                    return OpenTK.Graphics.OpenGL.DepthFunction.Less;
            }
        }
    }
}
