namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Predefined sampler states, one per <see cref="SamplerStateEnum"/> preset.
    /// </summary>
    public static class SamplerStates
    {
        /// <summary>
        /// Point filtering, clamped coordinates.
        /// </summary>
        public static readonly SamplerStateDescription PointClamp = Create(TextureFilter.MinPointMagPointMipPoint, TextureAddressMode.Clamp);

        /// <summary>
        /// Point filtering, wrapped coordinates.
        /// </summary>
        public static readonly SamplerStateDescription PointWrap = Create(TextureFilter.MinPointMagPointMipPoint, TextureAddressMode.Wrap);

        /// <summary>
        /// Point filtering, mirrored coordinates.
        /// </summary>
        public static readonly SamplerStateDescription PointMirror = Create(TextureFilter.MinPointMagPointMipPoint, TextureAddressMode.Mirror);

        /// <summary>
        /// Linear filtering, clamped coordinates.
        /// </summary>
        public static readonly SamplerStateDescription LinearClamp = Create(TextureFilter.MinLinearMagLinearMipLinear, TextureAddressMode.Clamp);

        /// <summary>
        /// Linear filtering, wrapped coordinates.
        /// </summary>
        public static readonly SamplerStateDescription LinearWrap = Create(TextureFilter.MinLinearMagLinearMipLinear, TextureAddressMode.Wrap);

        /// <summary>
        /// Linear filtering, mirrored coordinates.
        /// </summary>
        public static readonly SamplerStateDescription LinearMirror = Create(TextureFilter.MinLinearMagLinearMipLinear, TextureAddressMode.Mirror);

        /// <summary>
        /// Anisotropic filtering, clamped coordinates.
        /// </summary>
        public static readonly SamplerStateDescription AnisotropicClamp = Create(TextureFilter.Anisotropic | TextureFilter.MinLinearMagLinearMipLinear, TextureAddressMode.Clamp);

        /// <summary>
        /// Anisotropic filtering, wrapped coordinates.
        /// </summary>
        public static readonly SamplerStateDescription AnisotropicWrap = Create(TextureFilter.Anisotropic | TextureFilter.MinLinearMagLinearMipLinear, TextureAddressMode.Wrap);

        /// <summary>
        /// Anisotropic filtering, mirrored coordinates.
        /// </summary>
        public static readonly SamplerStateDescription AnisotropicMirror = Create(TextureFilter.Anisotropic | TextureFilter.MinLinearMagLinearMipLinear, TextureAddressMode.Mirror);

        /// <summary>
        /// The maximum anisotropy of the anisotropic presets.
        /// </summary>
        private const int MaxAnisotropy = 16;

        /// <summary>
        /// Creates a sampler state from the default one with the given filter and the same
        /// addressing on every axis.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="addressMode">The address mode.</param>
        /// <returns>The sampler state.</returns>
        private static SamplerStateDescription Create(TextureFilter filter, TextureAddressMode addressMode)
        {
            SamplerStateDescription description = SamplerStateDescription.Default;
            description.Filter = filter;
            description.AddressU = addressMode;
            description.AddressV = addressMode;
            description.AddressW = addressMode;
            if ((filter & TextureFilter.Anisotropic) != 0)
            {
                description.MaxAnisotropy = MaxAnisotropy;
            }

            return description;
        }
    }
}
