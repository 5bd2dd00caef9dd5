/*
 * Turns the engine's depth-stencil description into OpenTK enum values. The constructor copies the
 * boolean flags and the write mask as they are, and sends each comparison and each stencil
 * operation through one of three static switch mappers. Those mappers read nothing but their
 * argument. An unmatched input falls to a default value instead of throwing, so any description,
 * even one holding an out-of-range enum, yields a complete struct.
 */
using OpenTK.Graphics.OpenGL;
using WaveEngine.Common.Graphics;

namespace WaveEngine.OpenGL
{
    /// <summary>
    /// Holds the engine depth and stencil state as graphics-library enums, with front and back
    /// faces kept apart so two-sided stencil can be set.
    /// </summary>
    public struct DepthStencilStateDescriptionGL
    {
        /// <summary>
        /// The flags and the mask are copied unchanged; every enum field from DepthFunction onward
        /// holds an already-converted OpenTK value, not an engine value.
        /// </summary>
        public bool DepthEnable;
        public bool DepthWriteMask;
        public OpenTK.Graphics.OpenGL.DepthFunction DepthFunction;
        public bool StencilEnable;
        /// <summary>
        /// As a byte, the mask spans eight stencil bits: 0xFF leaves all of them writable, 0 leaves
        /// none, and 0x0F leaves only the low four.
        /// </summary>
        public byte StencilWriteMask;
        /// <summary>
        /// The four Front fields are filled from description.FrontFace and the four Back fields
        /// from BackFace, so a description with identical faces yields identical front and back
        /// values.
        /// </summary>
        public StencilOp FrontStencilFailOperation;
        public StencilOp FrontStencilDepthFailOperation;
        public StencilOp FrontStencilPassOperation;
        public StencilFunction FrontStencilFunction;
        public StencilOp BackStencilFailOperation;
        public StencilOp BackStencilDepthFailOperation;
        public StencilOp BackStencilPassOperation;
        public StencilFunction BackStencilFunction;

        /// <summary>
        /// The stencil read mask and reference value are not carried over; only the write mask is.
        /// </summary>
        public DepthStencilStateDescriptionGL(ref DepthStencilStateDescription description)
        {
            // A struct constructor must assign every field before it returns, which is why all
            // thirteen fields are set here, including those unused when StencilEnable is false.
            DepthEnable = description.DepthEnable;
            DepthWriteMask = description.DepthWriteMask;
            DepthFunction = ToOpenGLDepthFunction(description.DepthFunction);

            StencilEnable = description.StencilEnable;
            StencilWriteMask = description.StencilWriteMask;

            // Operations and comparisons need separate mappers because OpenTK types them as two
            // different enums, StencilOp and StencilFunction.
            FrontStencilFailOperation = ToOpenGLStencilOperation(description.FrontFace.StencilFailOperation);
            FrontStencilDepthFailOperation = ToOpenGLStencilOperation(description.FrontFace.StencilDepthFailOperation);
            FrontStencilPassOperation = ToOpenGLStencilOperation(description.FrontFace.StencilPassOperation);
            FrontStencilFunction = ToOpenGLStencilFunction(description.FrontFace.StencilFunction);

            BackStencilFailOperation = ToOpenGLStencilOperation(description.BackFace.StencilFailOperation);
            BackStencilDepthFailOperation = ToOpenGLStencilOperation(description.BackFace.StencilDepthFailOperation);
            BackStencilPassOperation = ToOpenGLStencilOperation(description.BackFace.StencilPassOperation);
            BackStencilFunction = ToOpenGLStencilFunction(description.BackFace.StencilFunction);
        }

        /// <summary>
        /// Unlisted comparisons, including Less, become Less.
        /// </summary>
        private static OpenTK.Graphics.OpenGL.DepthFunction ToOpenGLDepthFunction(ComparisonFunction function)
        {
            // Every path returns, so the mapper never throws; an integer cast to
            // ComparisonFunction outside the listed members lands on Less.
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

        /// <summary>
        /// Same comparison table as the depth mapping, typed for the stencil function enum.
        /// </summary>
        private static StencilFunction ToOpenGLStencilFunction(ComparisonFunction function)
        {
            // This table matches the depth table entry for entry; a comparison added to one should
            // be added to the other, or the depth and stencil tests would map it differently.
            switch (function)
            {
                case ComparisonFunction.LessEqual:
                    return StencilFunction.Lequal;
                case ComparisonFunction.Greater:
                    return StencilFunction.Greater;
                case ComparisonFunction.NotEqual:
                    return StencilFunction.Notequal;
                case ComparisonFunction.GreaterEqual:
                    return StencilFunction.Gequal;
                case ComparisonFunction.Equal:
                    return StencilFunction.Equal;
                case ComparisonFunction.Always:
                    return StencilFunction.Always;
                case ComparisonFunction.Never:
                    return StencilFunction.Never;
                default:
                    return StencilFunction.Less;
            }
        }

        /// <summary>
        /// Unlisted operations, including Keep, become Keep.
        /// </summary>
        private static StencilOp ToOpenGLStencilOperation(StencilOperation operation)
        {
            switch (operation)
            {
                case StencilOperation.Zero:
                    return OpenTK.Graphics.OpenGL.StencilOp.Zero;
                case StencilOperation.Replace:
                    return OpenTK.Graphics.OpenGL.StencilOp.Replace;
                // The saturating engine operations map to the clamping Incr and Decr, and the
                // plain ones to the wrapping library operations.
                case StencilOperation.IncrementSaturation:
                    return OpenTK.Graphics.OpenGL.StencilOp.Incr;
                case StencilOperation.DecrementSaturation:
                    return OpenTK.Graphics.OpenGL.StencilOp.Decr;
                case StencilOperation.Invert:
                    return OpenTK.Graphics.OpenGL.StencilOp.Invert;
                // With an 8-bit stencil value of 255, Increment maps to IncrWrap and gives 0,
                // whereas IncrementSaturation maps to Incr and stays at 255; likewise Decrement
                // takes 0 to 255, and DecrementSaturation keeps it at 0.
                case StencilOperation.Increment:
                    return OpenTK.Graphics.OpenGL.StencilOp.IncrWrap;
                case StencilOperation.Decrement:
                    return OpenTK.Graphics.OpenGL.StencilOp.DecrWrap;
                default:
                    // Because Keep leaves the stored stencil value as it is, an unknown operation
                    // makes that stencil outcome change nothing.
                    return OpenTK.Graphics.OpenGL.StencilOp.Keep;
            }
        }
    }
}
