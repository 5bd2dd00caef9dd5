namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Filtering of a sampler. The low three bits choose point or linear filtering for
    /// minification, magnification and mip levels; <see cref="Anisotropic"/> and
    /// <see cref="Comparison"/> are flag bits that can be added to any of them.
    /// </summary>
    public enum TextureFilter
    {
        /// <summary>
        /// Point minification, magnification and mip level sampling.
        /// </summary>
        MinPointMagPointMipPoint = 0,

        /// <summary>
        /// Point minification and magnification, linear mip level sampling.
        /// </summary>
        MinPointMagPointMipLinear = 1,

        /// <summary>
        /// Point minification, linear magnification, point mip level sampling.
        /// </summary>
        MinPointMagLinearMipPoint = 2,

        /// <summary>
        /// Point minification, linear magnification and mip level sampling.
        /// </summary>
        MinPointMagLinearMipLinear = 3,

        /// <summary>
        /// Linear minification, point magnification and mip level sampling.
        /// </summary>
        MinLinearMagPointMipPoint = 4,

        /// <summary>
        /// Linear minification, point magnification, linear mip level sampling.
        /// </summary>
        MinLinearMagPointMipLinear = 5,

        /// <summary>
        /// Linear minification and magnification, point mip level sampling.
        /// </summary>
        MinLinearMagLinearMipPoint = 6,

        /// <summary>
        /// Linear minification, magnification and mip level sampling.
        /// </summary>
        MinLinearMagLinearMipLinear = 7,

        /// <summary>
        /// Anisotropic filtering flag.
        /// </summary>
        Anisotropic = 8,

        /// <summary>
        /// Comparison filtering flag: the sample is compared with a reference value.
        /// </summary>
        Comparison = 16,
    }
}
