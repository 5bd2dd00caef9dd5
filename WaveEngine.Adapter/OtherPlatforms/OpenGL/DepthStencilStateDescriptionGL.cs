namespace WaveEngine.OpenGL
{
    using System;
    using WaveEngine.Common.Graphics;
    using OpenTK.Graphics.OpenGL;

    /// <summary>
    /// OpenGL Depth Stencil state structure
    /// </summary>
    public struct DepthStencilStateDescriptionGL
    {
        /// <summary>
        /// Enable depth state
        /// </summary>
        public bool DepthEnable;

        /// <summary>
        /// Enable depth mask
        /// </summary>
        public bool DepthWriteMask;

        /// <summary>
        /// The depth function
        /// </summary>
        public DepthFunction DepthFunction;

        /// <summary>
        /// Enable stencil
        /// </summary>
        public bool StencilEnable;

        /// <summary>
        /// Stencil write value
        /// </summary>
        public byte StencilWriteMask;

        /// <summary>
        /// Front face stencil fail operation
        /// </summary>
        public StencilOp FrontStencilFailOperation;

        /// <summary>
        /// Front face stencil fail depth operation
        /// </summary>
        public StencilOp FrontStencilDepthFailOperation;

        /// <summary>
        /// Front face depth and stencil pass operation
        /// </summary>
        public StencilOp FrontStencilPassOperation;

        /// <summary>
        /// Front face stencil function
        /// </summary>
        public StencilFunction FrontStencilFunction;

        /// <summary>
        /// Back face stencil fail operation
        /// </summary>
        public StencilOp BackStencilFailOperation;

        /// <summary>
        /// Back face stencil fail depth operation
        /// </summary>
        public StencilOp BackStencilDepthFailOperation;

        /// <summary>
        /// Back face depth and stencil pass operation
        /// </summary>
        public StencilOp BackStencilPassOperation;

        /// <summary>
        /// Back face stencil function
        /// </summary>
        public StencilFunction BackStencilFunction;

        /// <summary>
        /// Initializes a new instance of the <see cref="DepthStencilStateDescriptionGL" /> struct.
        /// </summary>
        /// <param name="description">The description of depth stencil state</param>
        public DepthStencilStateDescriptionGL(ref DepthStencilStateDescription description)
        {
            // Depth test enable and depth write are kept apart, so a depth test can still run
            // while writes are turned off.
            this.DepthEnable = description.DepthEnable;
            this.DepthWriteMask = description.DepthWriteMask;
            this.DepthFunction = ToOpenGLDepthFunction(description.DepthFunction);
            this.StencilEnable = description.StencilEnable;
            // The write mask stays a byte, which matches an 8-bit stencil buffer such as the
            // Depth24Stencil8 format used in GLDepth.
            this.StencilWriteMask = description.StencilWriteMask;
            // Front and back faces each get their own fail, depth-fail and pass operations and
            // comparison, so two-sided stencil can be expressed.
            this.FrontStencilFailOperation = ToOpenGLStencilOperation(description.FrontFace.StencilFailOperation);
            this.FrontStencilDepthFailOperation = ToOpenGLStencilOperation(description.FrontFace.StencilDepthFailOperation);
            this.FrontStencilPassOperation = ToOpenGLStencilOperation(description.FrontFace.StencilPassOperation);
            this.FrontStencilFunction = ToOpenGLStencilFunction(description.FrontFace.StencilFunction);
            this.BackStencilFailOperation = ToOpenGLStencilOperation(description.BackFace.StencilFailOperation);
            this.BackStencilDepthFailOperation = ToOpenGLStencilOperation(description.BackFace.StencilDepthFailOperation);
            this.BackStencilPassOperation = ToOpenGLStencilOperation(description.BackFace.StencilPassOperation);
            this.BackStencilFunction = ToOpenGLStencilFunction(description.BackFace.StencilFunction);
        }

        /// <summary>
        /// Convert a <see cref="WaveEngine.Common.Graphics.ComparisonFunction" /> to its corresponding OpenGL function
        /// </summary>
        /// <param name="function">The description of depth stencil state</param>
        /// <returns>corresponding OpenGL depth function</returns>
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

                // Any value not listed above falls back to Less.
                default:
                    return DepthFunction.Less;
            }
        }

        /// <summary>
        /// Maps the same comparison values to the stencil function enum, because OpenTK types depth
        /// and stencil comparisons separately.
        /// </summary>
        private static StencilFunction ToOpenGLStencilFunction(ComparisonFunction function)
        {
            switch (function)
            {
                case ComparisonFunction.Always:
                    return StencilFunction.Always;

                case ComparisonFunction.Equal:
                    return StencilFunction.Equal;

                case ComparisonFunction.Greater:
                    return StencilFunction.Greater;

                case ComparisonFunction.GreaterEqual:
                    return StencilFunction.Gequal;

                case ComparisonFunction.Less:
                    return StencilFunction.Less;

                case ComparisonFunction.LessEqual:
                    return StencilFunction.Lequal;

                case ComparisonFunction.Never:
                    return StencilFunction.Never;

                case ComparisonFunction.NotEqual:
                    return StencilFunction.Notequal;

                default:
                    // The fallback is Less, the same as in the depth mapping.
                    return StencilFunction.Less;
            }
        }

        /// <summary>
        /// Maps an engine stencil operation to its OpenGL stencil op.
        /// </summary>
        private static StencilOp ToOpenGLStencilOperation(StencilOperation operation)
        {
            switch (operation)
            {
                case StencilOperation.Decrement:
                    return StencilOp.DecrWrap;

                case StencilOperation.DecrementSaturation:
                    return StencilOp.Decr;

                case StencilOperation.Increment:
                    return StencilOp.IncrWrap;

                case StencilOperation.IncrementSaturation:
                    return StencilOp.Incr;

                case StencilOperation.Invert:
                    return StencilOp.Invert;

                case StencilOperation.Keep:
                    return StencilOp.Keep;

                case StencilOperation.Replace:
                    return StencilOp.Replace;

                case StencilOperation.Zero:
                    return StencilOp.Zero;
            }

            // Any value not listed above falls back to Keep, which leaves the stored stencil value
            // unchanged.
            return StencilOp.Keep;
        }
    }
}
