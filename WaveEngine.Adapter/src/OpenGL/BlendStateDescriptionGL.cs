/*
 * Converts the engine's blend state description into OpenTK blend enums, so the OpenGL backend can
 * hold one ready-made set of blend settings. The constructor reads the first render target's
 * settings and passes each operation and factor through the static converters below. The enable
 * flag and write mask are copied unchanged. Every converter is a switch with a default branch, so
 * an engine value with no explicit case still yields a valid GL value instead of throwing.
 */
using OpenTK.Graphics.OpenGL;
using WaveEngine.Common.Graphics;

namespace WaveEngine.OpenGL
{
    public struct BlendStateDescriptionGL
    {
        public bool BlendEnable;
        public OpenTK.Graphics.OpenGL.BlendEquationMode BlendOperationColor;
        public BlendingFactorSrc SourceBlendColor;
        public BlendingFactorDest DestintantionBlendColor;
        public OpenTK.Graphics.OpenGL.BlendEquationMode BlendOperationAlpha;
        public BlendingFactorSrc SourceBlendAlpha;
        public BlendingFactorDest DestinationBlendAlpha;
        public ColorWriteChannels ColorWriteChannels;

        /// <summary>
        /// The description is taken by ref, so the source struct is read in place rather than
        /// copied, and it is only read. Example: SourceBlendColor = SourceAlpha and
        /// DestinationBlendColor = InverseSourceAlpha with an Add operation become SrcAlpha,
        /// OneMinusSrcAlpha and FuncAdd, which GL evaluates as src * srcAlpha + dst * (1 -
        /// srcAlpha).
        /// </summary>
        public BlendStateDescriptionGL(ref BlendStateDescription description)
        {
            // Only RenderTarget0 is read, so any other render targets in the description have no
            // effect on this struct.
            BlendEnable = description.RenderTarget0.BlendEnable;
            BlendOperationColor = ToOpenGLBlendOperation(description.RenderTarget0.BlendOperationColor);
            SourceBlendColor = ToOpenGLBlendFactorSrc(description.RenderTarget0.SourceBlendColor);
            DestintantionBlendColor = ToOpenGLBlendFactorDest(description.RenderTarget0.DestinationBlendColor);
            BlendOperationAlpha = ToOpenGLBlendOperation(description.RenderTarget0.BlendOperationAlpha);
            SourceBlendAlpha = ToOpenGLBlendFactorSrc(description.RenderTarget0.SourceBlendAlpha);
            DestinationBlendAlpha = ToOpenGLBlendFactorDest(description.RenderTarget0.DestinationBlendAlpha);
            // The write mask stays in the engine's ColorWriteChannels type and is not translated
            // here.
            ColorWriteChannels = description.RenderTarget0.ColorWriteChannels;
        }

        /// <summary>
        /// Substract, ReverseSubstract, Min and Max map by name. Every other value, including Add,
        /// falls to FuncAdd.
        /// </summary>
        private static OpenTK.Graphics.OpenGL.BlendEquationMode ToOpenGLBlendOperation(BlendOperation operation)
        {
            switch (operation)
            {
                case BlendOperation.Substract:
                    return OpenTK.Graphics.OpenGL.BlendEquationMode.FuncSubtract;
                case BlendOperation.ReverseSubstract:
                    return OpenTK.Graphics.OpenGL.BlendEquationMode.FuncReverseSubtract;
                case BlendOperation.Min:
                    return OpenTK.Graphics.OpenGL.BlendEquationMode.Min;
                case BlendOperation.Max:
                    return OpenTK.Graphics.OpenGL.BlendEquationMode.Max;
                default:
                    return OpenTK.Graphics.OpenGL.BlendEquationMode.FuncAdd;
            }
        }

        /// <summary>
        /// Maps each engine blend factor to the GL source factor with the same meaning: the Inverse
        /// prefix becomes OneMinus, and BlendFactor becomes the constant blend colour. One, and any
        /// value without a case, falls to One.
        /// </summary>
        private static BlendingFactorSrc ToOpenGLBlendFactorSrc(Blend blend)
        {
            switch (blend)
            {
                case Blend.Zero:
                    return BlendingFactorSrc.Zero;
                case Blend.SourceColor:
                    return BlendingFactorSrc.SrcColor;
                case Blend.InverseSourceColor:
                    return BlendingFactorSrc.OneMinusSrcColor;
                case Blend.SourceAlpha:
                    return BlendingFactorSrc.SrcAlpha;
                case Blend.InverseSourceAlpha:
                    return BlendingFactorSrc.OneMinusSrcAlpha;
                case Blend.DestinationAlpha:
                    return BlendingFactorSrc.DstAlpha;
                case Blend.InverseDestinationAlpha:
                    return BlendingFactorSrc.OneMinusDstAlpha;
                case Blend.DestinationColor:
                    return BlendingFactorSrc.DstColor;
                case Blend.InverseDestinationColor:
                    return BlendingFactorSrc.OneMinusDstColor;
                case Blend.SourceAlphaSaturation:
                    return BlendingFactorSrc.SrcAlphaSaturate;
                case Blend.BlendFactor:
                    return BlendingFactorSrc.ConstantColor;
                case Blend.InverseBlendFactor:
                    return BlendingFactorSrc.OneMinusConstantColor;
                default:
                    return BlendingFactorSrc.One;
            }
        }

        /// <summary>
        /// This is the same table as the source converter, but it yields the GL destination enum
        /// type. The two must be kept in step, because colour and alpha factors on both sides run
        /// through this pair of methods.
        /// </summary>
        private static BlendingFactorDest ToOpenGLBlendFactorDest(Blend blend)
        {
            switch (blend)
            {
                case Blend.Zero:
                    return BlendingFactorDest.Zero;
                case Blend.SourceColor:
                    return BlendingFactorDest.SrcColor;
                case Blend.InverseSourceColor:
                    return BlendingFactorDest.OneMinusSrcColor;
                case Blend.SourceAlpha:
                    return BlendingFactorDest.SrcAlpha;
                case Blend.InverseSourceAlpha:
                    return BlendingFactorDest.OneMinusSrcAlpha;
                case Blend.DestinationAlpha:
                    return BlendingFactorDest.DstAlpha;
                case Blend.InverseDestinationAlpha:
                    return BlendingFactorDest.OneMinusDstAlpha;
                case Blend.DestinationColor:
                    return BlendingFactorDest.DstColor;
                case Blend.InverseDestinationColor:
                    return BlendingFactorDest.OneMinusDstColor;
                case Blend.SourceAlphaSaturation:
                    return BlendingFactorDest.SrcAlphaSaturate;
                case Blend.BlendFactor:
                    return BlendingFactorDest.ConstantColor;
                case Blend.InverseBlendFactor:
                    return BlendingFactorDest.OneMinusConstantColor;
                default:
                    return BlendingFactorDest.One;
            }
        }
    }
}
