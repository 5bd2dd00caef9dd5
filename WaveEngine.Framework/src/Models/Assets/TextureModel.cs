using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;

namespace WaveEngine.Framework.Models.Assets
{
    /// <summary>
    /// Model for Texture Assets.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Assets", Name = "Texture")]
    public class TextureModel : AssetElement
    {
        /// <summary>
        /// Texture width
        /// </summary>
        [DataMember]
        [DontRenderProperty]
        public int Width;

        /// <summary>
        /// Texture height
        /// </summary>
        [DataMember]
        [DontRenderProperty]
        public int Height;

        /// <summary>
        /// Serialized as a private field so that deserialization sets the mode directly, without
        /// running the SamplerMode setter that would overwrite SamplerState.
        /// </summary>
        [DataMember]
        private SamplerStateEnum samplerMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureModel" /> class.
        /// </summary>
        public TextureModel()
        {
        }

        /// <summary>
        /// Texture 9 Patch types
        /// </summary>
        public enum NinePatchTypes
        {
            /// <summary>
            /// No 9 Patch
            /// </summary>
            None,

            /// <summary>
            /// Using AlphaChannel layer
            /// </summary>
            FromTexture
        }

        /// <summary>
        /// Texture anti alias
        /// </summary>
        public enum TextureAntialiasType
        {
            /// <summary>
            /// No antialias
            /// </summary>
            None,

            /// <summary>
            /// Smooth antialias
            /// </summary>
            Smooth
        }

        /// <summary>
        /// Gets or sets a value indicating whether to generate texture mipmaps. (Default: True).
        /// </summary>
        [DataMember]
        public bool GenerateMipMaps { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether indicates if the texture has the alpha channel premultiplied.
        /// </summary>
        [DataMember]
        public bool PremultipliedAlpha { get; set; }

        /// <summary>
        /// Asset Antialias
        /// </summary>
        [DataMember]
        public TextureAntialiasType AntialiasType { get; set; }

        /// <summary>
        /// Gets or sets the type of the 9 patch.
        /// </summary>
        /// <value>The type of the patch.</value>
        [DataMember]
        public NinePatchTypes NinePatchType { get; set; }

        /// <summary>
        /// Tag 1 links this property to SamplerState, which is only rendered for editing while this
        /// is Custom.
        /// </summary>
        [RenderProperty(Tag = 1)]
        public SamplerStateEnum SamplerMode
        {
            get
            {
                return this.samplerMode;
            }

            set
            {
                // The mode is stored before the switch, so it always matches the value that was
                // set, even for values with no case.
                this.samplerMode = value;
                switch (value)
                {
                    case SamplerStateEnum.PointClamp:
                        // Each preset mode replaces SamplerState with the matching predefined
                        // description, discarding any custom settings.
                        this.SamplerState = Common.Graphics.SamplerStates.PointClamp;
                        break;
                    case SamplerStateEnum.PointWrap:
                        this.SamplerState = Common.Graphics.SamplerStates.PointWrap;
                        break;
                    case SamplerStateEnum.PointMirror:
                        this.SamplerState = Common.Graphics.SamplerStates.PointMirror;
                        break;
                    case SamplerStateEnum.LinearClamp:
                        this.SamplerState = Common.Graphics.SamplerStates.LinearClamp;
                        break;
                    case SamplerStateEnum.LinearWrap:
                        this.SamplerState = Common.Graphics.SamplerStates.LinearWrap;
                        break;
                    case SamplerStateEnum.LinearMirror:
                        this.SamplerState = Common.Graphics.SamplerStates.LinearMirror;
                        break;
                    case SamplerStateEnum.AnisotropicClamp:
                        this.SamplerState = Common.Graphics.SamplerStates.AnisotropicClamp;
                        break;
                    case SamplerStateEnum.AnisotropicWrap:
                        this.SamplerState = Common.Graphics.SamplerStates.AnisotropicWrap;
                        break;
                    // Custom keeps the current SamplerState so that user-edited settings survive
                    // switching to Custom.
                    case SamplerStateEnum.Custom:
                        break;
                    case SamplerStateEnum.AnisotropicMirror:
                        this.SamplerState = Common.Graphics.SamplerStates.AnisotropicMirror;
                        break;
                    // Unlisted values store the mode but leave SamplerState unchanged.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Shown as an editable object only while SamplerMode equals Custom, the tag 1 property.
        /// </summary>
        [RenderPropertyAsObject(AttachToValue = SamplerStateEnum.Custom, AttatchToTag = 1)]
        [DataMember]
        public SamplerStateDescription SamplerState { get; set; }

        /// <summary>
        /// Iniatalize default values
        /// </summary>
        protected override void DefaultValues()
        {
            // Base defaults run first so these texture defaults override anything it sets.
            base.DefaultValues();

            this.GenerateMipMaps = true;

            // Set through the property rather than the field so SamplerState is initialised to
            // LinearWrap as well.
            this.SamplerMode = SamplerStateEnum.LinearWrap;
        }
    }
}
