/*
 * Translates an engine sampler description into OpenGL texture parameter values and sends them to
 * whatever texture is bound. SamplerStateDescriptionGL's constructor does the conversion once:
 * address modes become wrap modes, and the filter value is split into two flag bits and a base
 * filter that maps to a min/mag pair. The border color is copied into a four-float array.
 * SamplerStateGL.Apply then takes a target, a mipmap flag and a prepared description and issues
 * one GL.TexParameter call per field. Because texture parameters belong to the bound object, the
 * caller must bind the texture to that target before calling Apply.
 */
namespace WaveEngine.OpenGL
{
    using System;
    using WaveEngine.Common.Graphics;
    using OpenTK.Graphics.OpenGL;

    /// <summary>
    /// OpenGL sampler state structure for hash 
    /// </summary>
    public struct SamplerStateDescriptionGL
    {
        /// <summary>
        /// Flag bit in the filter value that turns on anisotropy; the constructor reads
        /// MaxAnisotropy only when it is set, and removes it before matching the base filter.
        /// </summary>
        private const TextureFilter AnisotropicMask = (TextureFilter)0x40;
        /// <summary>
        /// Flag bit that turns on depth-comparison sampling; it is the only thing that sets
        /// CompareMode to CompareRToTexture.
        /// </summary>
        private const TextureFilter ComparisonMask = (TextureFilter)0x80;

        /// <summary>
        /// The plain fields are sent one by one to GL by SamplerStateGL.
        /// </summary>
        public TextureWrapMode TextureWrapS;
        public TextureWrapMode TextureWrapT;
        public TextureWrapMode TextureWrapR;
        public TextureMinFilter MinFilter;
        public TextureMagFilter MagFilter;
        /// <summary>
        /// Holds X, Y, Z, W in the order TextureBorderColor expects; each constructed description
        /// gets its own array.
        /// </summary>
        public float[] BorderColor;
        public DepthFunction ComparisonFunc;
        public TextureCompareMode CompareMode;
        /// <summary>
        /// Stays 1 unless the anisotropic flag bit is set.
        /// </summary>
        public int MaxAnisotropy;
        public float MinLod;
        public float MaxLod;

        /// <summary>
        /// Initializes a new instance of the <see cref="SamplerStateDescriptionGL" /> struct.
        /// </summary>
        /// <param name="description">The description of sampler state</param>
        public SamplerStateDescriptionGL(ref SamplerStateDescription description)
        {
            this.TextureWrapS = ToOpenGLTextureAddressMode(description.AddressU);
            this.TextureWrapT = ToOpenGLTextureAddressMode(description.AddressV);
            this.TextureWrapR = ToOpenGLTextureAddressMode(description.AddressW);

            // Copies the vector's components so that Apply can pass the array straight to the
            // float-array TexParameter overload.
            this.BorderColor = new float[4] { description.BorderColorVector.X, description.BorderColorVector.Y, description.BorderColorVector.Z, description.BorderColorVector.W };

            // Comparison stays off unless the flag bit is set. The function is still converted
            // below either way, and OpenGL ignores it while the mode is None.
            this.CompareMode = TextureCompareMode.None;
            if ((description.Filter & ComparisonMask) != 0)
            {
                this.CompareMode = TextureCompareMode.CompareRToTexture;
            }

            this.ComparisonFunc = ToOpenGLDepthFunction(description.ComparisonFunc);
            // For example, a filter with the anisotropic bit and MaxAnisotropy 8 gives 8, while
            // the same filter without the bit gives 1 and the 8 is dropped.
            this.MaxAnisotropy = (description.Filter & AnisotropicMask) != 0 ? description.MaxAnisotropy : 1;

            // Clearing both flag bits leaves the base filter, so a comparison or anisotropic
            // variant gets the same min/mag pair as its plain form.
            switch (description.Filter & ~(ComparisonMask | AnisotropicMask))
            {
                // Plain Nearest has no mip term, so this min filter never samples mip levels even
                // when the texture has them.
                case TextureFilter.MinMagMipPoint: // min=point, mag=point
                    this.MinFilter = TextureMinFilter.Nearest;
                    this.MagFilter = TextureMagFilter.Nearest;
                    break;
                // The mip part of the name goes into the min filter's second half: point min with
                // linear mip gives NearestMipmapLinear.
                case TextureFilter.MinMagPointMipLinear:
                    this.MinFilter = TextureMinFilter.NearestMipmapLinear;
                    this.MagFilter = TextureMagFilter.Nearest;
                    break;
                case TextureFilter.MinPointMagLinearMipPoint:
                    this.MinFilter = TextureMinFilter.NearestMipmapNearest;
                    this.MagFilter = TextureMagFilter.Linear;
                    break;
                case TextureFilter.MinPointMagMipLinear:
                    this.MinFilter = TextureMinFilter.NearestMipmapLinear;
                    this.MagFilter = TextureMagFilter.Linear;
                    break;
                case TextureFilter.MinLinearMagMipPoint:
                    this.MinFilter = TextureMinFilter.LinearMipmapNearest;
                    this.MagFilter = TextureMagFilter.Nearest;
                    break;
                case TextureFilter.MinLinearMagPointMipLinear:
                    this.MinFilter = TextureMinFilter.LinearMipmapLinear;
                    this.MagFilter = TextureMagFilter.Nearest;
                    break;
                case TextureFilter.MinMagLinearMipPoint:
                    this.MinFilter = TextureMinFilter.LinearMipmapNearest;
                    this.MagFilter = TextureMagFilter.Linear;
                    break;
                // Any filter value not matched above also lands here and gets full trilinear
                // filtering.
                case TextureFilter.MinMagMipLinear:
                default:
                    this.MinFilter = TextureMinFilter.LinearMipmapLinear;
                    this.MagFilter = TextureMagFilter.Linear;
                    break;
            }

            // The LOD bounds are copied unchanged and are not checked against each other.
            this.MinLod = description.MinLOD;
            this.MaxLod = description.MaxLOD;
        }

        /// <summary>
        /// Convert a <see cref="WaveEngine.Common.Graphics.TextureAddressMode" /> to its corresponding OpenGL wrap mode
        /// </summary>
        /// <param name="addressMode">The description of texture address mode</param>
        /// <returns>the corresponding OpenGL sampler state</returns>
        private static TextureWrapMode ToOpenGLTextureAddressMode(TextureAddressMode addressMode)
        {
            // Any address mode other than Mirror, Wrap or Border is mapped to ClampToEdge.
            switch (addressMode)
            {
                case TextureAddressMode.Mirror:
                    return TextureWrapMode.MirroredRepeat;
                case TextureAddressMode.Wrap:
                    return TextureWrapMode.Repeat;
                case TextureAddressMode.Border:
                    return TextureWrapMode.ClampToBorder;
                default:
                    return TextureWrapMode.ClampToEdge;
            }
        }

        /// <summary>
        /// Duplicates the depth-function mapping; an unknown comparison becomes Less.
        /// </summary>
        private static DepthFunction ToOpenGLDepthFunction(ComparisonFunction function)
        {
            switch (function)
            {
                case ComparisonFunction.Always:
                    return DepthFunction.Always;

                case ComparisonFunction.Equal:
                    return DepthFunction.Equal;

                case ComparisonFunction.Greater:
                    return DepthFunction.Greater;

                case ComparisonFunction.GreaterEqual:
                    return DepthFunction.Gequal;

                case ComparisonFunction.Less:
                    return DepthFunction.Less;

                case ComparisonFunction.LessEqual:
                    return DepthFunction.Lequal;

                case ComparisonFunction.Never:
                    return DepthFunction.Never;

                case ComparisonFunction.NotEqual:
                    return DepthFunction.Notequal;

                default:
                    return DepthFunction.Less;
            }
        }
    }

    /// <summary>
    /// OpenTK Sampler state class
    /// </summary>
    public class SamplerStateGL
    {
        private const TextureFilter AnisotropicMask = (TextureFilter)0x40;
        private const TextureFilter ComparisonMask = (TextureFilter)0x80;

        /// <summary>
        /// Apply a sampel state desctiption. Texture parameters belong to the texture object bound
        /// to the target, not to the target, so every parameter is sent on each call, a reset to
        /// a default value included.
        /// </summary>
        /// <param name="texture">texture traget ID</param>
        /// <param name="hasMipmap">texture has mipmaps</param>
        /// <param name="descriptionGL">sampler state description to apply</param>
        public void Apply(TextureTarget texture, bool hasMipmap, ref SamplerStateDescriptionGL descriptionGL)
        {
            // Only S and T are set first; R and the remaining parameters follow, so every field is
            // written on each call.
            GL.TexParameter(texture, TextureParameterName.TextureWrapS, (int)descriptionGL.TextureWrapS);
            GL.TexParameter(texture, TextureParameterName.TextureWrapT, (int)descriptionGL.TextureWrapT);

            // Without mipmaps, the description's min filter is replaced with Linear. A mipmap min
            // filter on a texture that has only level 0 would leave the texture incomplete in
            // OpenGL.
            GL.TexParameter(texture, TextureParameterName.TextureMinFilter, hasMipmap ? (int)descriptionGL.MinFilter : (int)TextureMinFilter.Linear);
            GL.TexParameter(texture, TextureParameterName.TextureMagFilter, (int)descriptionGL.MagFilter);

            // Passed as an int through the extension parameter name; a value of 1 leaves
            // anisotropic filtering effectively off.
            GL.TexParameter(texture, TextureParameterName.TextureMaxAnisotropyExt, descriptionGL.MaxAnisotropy);
            GL.TexParameter(texture, TextureParameterName.TextureWrapR, (int)descriptionGL.TextureWrapR);
            GL.TexParameter(texture, TextureParameterName.TextureCompareMode, (int)descriptionGL.CompareMode);
            // Sent even when CompareMode is None, so a later switch to comparison finds the
            // function already in place.
            GL.TexParameter(texture, TextureParameterName.TextureCompareFunc, (int)descriptionGL.ComparisonFunc);
            GL.TexParameter(texture, TextureParameterName.TextureMinLod, descriptionGL.MinLod);
            GL.TexParameter(texture, TextureParameterName.TextureMaxLod, descriptionGL.MaxLod);
            // Uses the float-array overload, which reads all four components from BorderColor.
            GL.TexParameter(texture, TextureParameterName.TextureBorderColor, descriptionGL.BorderColor);
        }
    }
}
