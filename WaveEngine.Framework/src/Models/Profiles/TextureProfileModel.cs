namespace WaveEngine.Framework.Models.Profiles
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Texture profile model: how a texture is scaled and in which format it is exported.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Profiles", Name = "TextureProfile")]
    public class TextureProfileModel : ExportProfileModel
    {
        /// <summary>
        /// How the exported size is chosen.
        /// </summary>
        public enum TextureScalingType
        {
            /// <summary>
            /// The size of the source image.
            /// </summary>
            Original,

            /// <summary>
            /// A percentage of the size of the source image.
            /// </summary>
            Percentage,

            /// <summary>
            /// A given width and height.
            /// </summary>
            Point,
        }

        /// <summary>
        /// The pixel format of the exported texture.
        /// </summary>
        public enum TextureOutputFormat
        {
            /// <summary>
            /// The default format of the platform.
            /// </summary>
            Default,

            /// <summary>
            /// Uncompressed color.
            /// </summary>
            Color,

            /// <summary>
            /// The compressed format of the profile for textures without alpha.
            /// </summary>
            DXT,

            /// <summary>
            /// The compressed format of the profile for textures with alpha.
            /// </summary>
            DXTA,

            /// <summary>
            /// Uncompressed 8-bit RGBA.
            /// </summary>
            R8G8B8A8,
        }

        /// <summary>
        /// Gets or sets how the exported size is chosen.
        /// </summary>
        [DataMember]
        public TextureScalingType ScalingType { get; set; }

        /// <summary>
        /// Gets or sets the percentage of the source size, for <see cref="TextureScalingType.Percentage"/>.
        /// </summary>
        [DataMember]
        public float ScaledPercentage { get; set; }

        /// <summary>
        /// Gets or sets the exported width, for <see cref="TextureScalingType.Point"/>.
        /// </summary>
        [DataMember]
        public float ScaledWidth { get; set; }

        /// <summary>
        /// Gets or sets the exported height, for <see cref="TextureScalingType.Point"/>.
        /// </summary>
        [DataMember]
        public float ScaledHeight { get; set; }

        /// <summary>
        /// Gets or sets the pixel format of the exported texture.
        /// </summary>
        [DataMember]
        public TextureOutputFormat OutputFormat { get; set; }
    }
}
