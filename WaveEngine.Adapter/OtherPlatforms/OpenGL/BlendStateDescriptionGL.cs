namespace WaveEngine.OpenGL
{
    using System;
    using WaveEngine.Common.Graphics;
    using OpenTK.Graphics.OpenGL;

    /// <summary>
    /// OpenGL blend state structure
    /// </summary>
    public struct BlendStateDescriptionGL
    {
        /// <summary>
        /// Enable blender
        /// </summary>
        public bool BlendEnable;

        /// <summary>
        /// Color blend operation
        /// </summary>
        public BlendEquationMode BlendOperationColor;

        /// <summary>
        /// Color source blender
        /// </summary>
        public BlendingFactorSrc SourceBlendColor;

        /// <summary>
        /// Color destination blender
        /// </summary>
        public BlendingFactorDest DestintantionBlendColor;

        /// <summary>
        /// Alpha blend operation
        /// </summary>
        public BlendEquationMode BlendOperationAlpha;

        /// <summary>
        /// Alpha source blender
        /// </summary>
        public BlendingFactorSrc SourceBlendAlpha;

        /// <summary>
        /// Alpha destination blender
        /// </summary>
        public BlendingFactorDest DestinationBlendAlpha;

        /// <summary>
        /// Color channel write mask
        /// </summary>
        public ColorWriteChannels ColorWriteChannels;

        /// <summary>
        /// Initializes a new instance of the <see cref="BlendStateDescriptionGL" /> struct.
        /// Only the first render target is used.
        /// </summary>
        /// <param name="description">The description of blend state</param>
        public BlendStateDescriptionGL(ref BlendStateDescription description)
        {
            // Only RenderTarget0 is read, so settings for any other render target in the
            // description are ignored here.
            this.BlendEnable = description.RenderTarget0.BlendEnable;
            // Color and alpha each get their own equation and factors, so a separate blend of
            // color and alpha can be expressed.
            this.BlendOperationColor = ToOpenGLBlendOperation(description.RenderTarget0.BlendOperationColor);
            // The source factor goes through the source mapping and the destination factor through
            // the destination mapping, because OpenTK types them as separate enums.
            this.SourceBlendColor = ToOpenGLBlendFactorSrc(description.RenderTarget0.SourceBlendColor);
            this.DestintantionBlendColor = ToOpenGLBlendFactorDest(description.RenderTarget0.DestinationBlendColor);
            this.BlendOperationAlpha = ToOpenGLBlendOperation(description.RenderTarget0.BlendOperationAlpha);
            this.SourceBlendAlpha = ToOpenGLBlendFactorSrc(description.RenderTarget0.SourceBlendAlpha);
            this.DestinationBlendAlpha = ToOpenGLBlendFactorDest(description.RenderTarget0.DestinationBlendAlpha);
            // The write mask is copied in the engine's own flag type, so it still has to be turned
            // into per-channel booleans where it is applied.
            this.ColorWriteChannels = description.RenderTarget0.ColorWriteChannels;
        }

        /// <summary>
        /// Convert a <see cref="WaveEngine.Common.Graphics.BlendOperation" /> to its corresponding OpenGL function
        /// </summary>
        /// <param name="operation">The description of blend operation</param>
        /// <returns>corresponding OpenGL function</returns>
        private static BlendEquationMode ToOpenGLBlendOperation(BlendOperation operation)
        {
            switch (operation)
            {
                case BlendOperation.Add:
                    return BlendEquationMode.FuncAdd;

                case BlendOperation.Max:
                    return BlendEquationMode.Max;

                case BlendOperation.Min:
                    return BlendEquationMode.Min;

                case BlendOperation.RevSubtract:
                    return BlendEquationMode.FuncReverseSubtract;

                case BlendOperation.Subtract:
                    return BlendEquationMode.FuncSubtract;
            }

            // Any value not listed above falls back to plain addition rather than throwing.
            return BlendEquationMode.FuncAdd;
        }

        /// <summary>
        /// Convert a <see cref="WaveEngine.Common.Graphics.Blend" /> to its corresponding OpenGL blender source
        /// </summary>
        /// <param name="blend">The description of blend operation</param>
        /// <returns>corresponding OpenGL blender source</returns>
        private static BlendingFactorSrc ToOpenGLBlendFactorSrc(Blend blend)
        {
            switch (blend)
            {
                case Blend.Zero:
                    return BlendingFactorSrc.Zero;

                case Blend.One:
                    return BlendingFactorSrc.One;

                case Blend.SourceColor:
                    return BlendingFactorSrc.SrcColor;

                case Blend.InverseSourceColor:
                    return BlendingFactorSrc.OneMinusSrcColor;

                case Blend.SourceAlpha:
                    return BlendingFactorSrc.SrcAlpha;

                case Blend.InverseSourceAlpha:
                    return BlendingFactorSrc.OneMinusSrcAlpha;

                case Blend.DestinationColor:
                    return BlendingFactorSrc.DstColor;

                case Blend.InverseDestinationColor:
                    return BlendingFactorSrc.OneMinusDstColor;

                case Blend.DestinationAlpha:
                    return BlendingFactorSrc.DstAlpha;

                case Blend.InverseDestinationAlpha:
                    return BlendingFactorSrc.OneMinusDstAlpha;

                case Blend.SourceAlphaSaturate:
                    return BlendingFactorSrc.SrcAlphaSaturate;

                // The engine's blend factor maps to the OpenGL constant color, so the blend color
                // has to be set separately for it to have an effect.
                case Blend.BlendFactor:
                    return BlendingFactorSrc.ConstantColor;

                case Blend.InverseBlendFactor:
                    return BlendingFactorSrc.OneMinusConstantColor;
            }

            // Any value not listed above falls back to One, which leaves the source term unscaled.
            return BlendingFactorSrc.One;
        }

        /// <summary>
        /// Convert a <see cref="WaveEngine.Common.Graphics.Blend" /> to its corresponding OpenGL blender destination
        /// </summary>
        /// <param name="blend">The description of blend operation</param>
        /// <returns>corresponding OpenGL blender destination</returns>
        private static BlendingFactorDest ToOpenGLBlendFactorDest(Blend blend)
        {
            switch (blend)
            {
                case Blend.Zero:
                    return BlendingFactorDest.Zero;

                case Blend.One:
                    return BlendingFactorDest.One;

                case Blend.SourceColor:
                    return BlendingFactorDest.SrcColor;

                case Blend.InverseSourceColor:
                    return BlendingFactorDest.OneMinusSrcColor;

                case Blend.SourceAlpha:
                    return BlendingFactorDest.SrcAlpha;

                case Blend.InverseSourceAlpha:
                    return BlendingFactorDest.OneMinusSrcAlpha;

                case Blend.DestinationColor:
                    return BlendingFactorDest.DstColor;

                case Blend.InverseDestinationColor:
                    return BlendingFactorDest.OneMinusDstColor;

                case Blend.DestinationAlpha:
                    return BlendingFactorDest.DstAlpha;

                case Blend.InverseDestinationAlpha:
                    return BlendingFactorDest.OneMinusDstAlpha;

                case Blend.SourceAlphaSaturate:
                    return BlendingFactorDest.SrcAlphaSaturate;

                case Blend.BlendFactor:
                    return BlendingFactorDest.ConstantColor;

                case Blend.InverseBlendFactor:
                    return BlendingFactorDest.OneMinusConstantColor;
            }

            // Any value not listed above falls back to One, which keeps the destination unscaled.
            return BlendingFactorDest.One;
        }
    }
}
