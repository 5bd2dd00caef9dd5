using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;

namespace WaveEngine.Common
{
    /// <summary>
    /// Project profile
    /// </summary>
    public class ProjectProfile
    {
        /// <summary>
        /// Gets or sets the profile name
        /// </summary>
        [DontRenderProperty]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets target platform
        /// </summary>
        [DontRenderProperty]
        public PlatformType Platform { get; set; }

        /// <summary>
        /// Gets or sets launcher Type
        /// </summary>
        [DontRenderProperty]
        public string LauncherType { get; set; }

        /// <summary>
        /// Gets or sets a platform graphics backend
        /// </summary>
        public GraphicsBackend GraphicsBackend { get; set; }

        /// <summary>
        /// Gets or sets additional effect techniques
        /// </summary>
        public string AdditionalEffectTechniqueCombinations { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether CompileEffects
        /// </summary>
        public bool CompileEffects { get; set; }

        /// <summary>
        /// Gets or sets target platform pixel comperssion format for images with alpha
        /// </summary>
        public PixelFormat AlphaCompressionFormat { get; set; }

        /// <summary>
        /// Gets or sets target platform pixel comperssion format for images without alpha
        /// </summary>
        public PixelFormat NonAlphaCompressionFormat { get; set; }

        /// <summary>
        /// Create a new profile
        /// </summary>
        /// <param name="name">new profile name</param>
        /// <returns>new profile</returns>
        public ProjectProfile CreateNew(string name)
        {
            // Copies every setting from this profile except Name, which is taken from the
            // argument.
            return new ProjectProfile
            {
                AlphaCompressionFormat = this.AlphaCompressionFormat,
                LauncherType = this.LauncherType,
                Platform = this.Platform,
                NonAlphaCompressionFormat = this.NonAlphaCompressionFormat,
                GraphicsBackend = this.GraphicsBackend,
                CompileEffects = this.CompileEffects,
                AdditionalEffectTechniqueCombinations = this.AdditionalEffectTechniqueCombinations,
                Name = name,
            };
        }
    }
}
