namespace WaveEngine.Framework.Models
{
    using System.Runtime.Serialization;
    using WaveEngine.Common;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.Graphics;

    /// <summary>
    /// Profile model.
    /// </summary>
    [DataContract(Name = "Profile", Namespace = "WaveEngine.Framework.Models")]
    public class ProfileModel
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [DataMember()]
        [DontRenderProperty]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the platform.
        /// </summary>
        /// <value>
        /// The platform.
        /// </value>
        [DataMember()]
        [DontRenderProperty]
        public PlatformType Platform { get; set; }

        /// <summary>
        /// Gets or sets the launcher.
        /// </summary>
        /// <value>
        /// The launcher.
        /// </value>
        [DataMember()]
        [DontRenderProperty]
        public string LauncherType { get; set; }

        /// <summary>
        /// Gets or sets the alpha compression format.
        /// </summary>
        /// <value>
        /// The alpha compression format.
        /// </value>
        [DataMember()]
        public PixelFormat AlphaCompressionFormat { get; set; }

        /// <summary>
        /// Gets or sets the non alpha compression format.
        /// </summary>
        /// <value>
        /// The non alpha compression format.
        /// </value>
        [DataMember()]
        public PixelFormat NonAlphaCompressionFormat { get; set; }
    }
}
