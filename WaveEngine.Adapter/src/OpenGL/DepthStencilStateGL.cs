/*
 * Tracks the GL depth and stencil state in Current. When Apply gets a new description, it sends
 * only the GL calls for the fields that changed, copying each new value into Current first. The
 * depth test and the depth write mask are handled together, and the depth function is handled only
 * while depth testing is on. All stencil masks, functions and operations are handled only while
 * stencil testing is on; the values kept while a test is off are the ones GL itself retains. Front
 * and back faces get separate function and operation calls.
 */
using OpenTK.Graphics.OpenGL;

namespace WaveEngine.OpenGL
{
    /// <summary>
    /// Holds information about the current state of the depth/stencil pipeline.
    /// </summary>
    public class DepthStencilStateGL
    {
        /// <summary>
        /// The current depth stencil state description.
        /// </summary>
        public DepthStencilStateDescriptionGL Current;

        /// <summary>
        /// Default value of stencil reference.
        /// </summary>
        private const int DefaultStencilReference = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="DepthStencilStateGL"/> class.
        /// </summary>
        public DepthStencilStateGL()
        {
            // The all-default start means the first Apply skips any field whose value equals its
            // default, such as DepthEnable false together with DepthWriteMask false.
            this.Current = default(DepthStencilStateDescriptionGL);
        }

        /// <summary>
        /// Applies this depth stencil param.
        /// </summary>
        /// <param name="descriptionGL">The description.</param>
        public void Apply(ref DepthStencilStateDescriptionGL descriptionGL)
        {
            // The enable flag and the write mask share one comparison, so changing either one
            // resends both the capability and DepthMask. For example, turning writes off while
            // depth is on reissues Enable(DepthTest) and DepthMask(false).
            if (this.Current.DepthEnable != descriptionGL.DepthEnable || this.Current.DepthWriteMask != descriptionGL.DepthWriteMask)
            {
                this.Current.DepthEnable = descriptionGL.DepthEnable;
                this.Current.DepthWriteMask = descriptionGL.DepthWriteMask;

                if (descriptionGL.DepthEnable)
                {
                    GL.Enable(EnableCap.DepthTest);
                    GL.DepthMask(descriptionGL.DepthWriteMask);
                }
                else
                {
                    // The write mask is still sent while the test is off, so
                    // Current.DepthWriteMask stays in step with GL.
                    GL.Disable(EnableCap.DepthTest);
                    GL.DepthMask(descriptionGL.DepthWriteMask);
                }
            }

            // This reads Current.DepthEnable, which was already updated above, so a function
            // change that arrives in the same description as the enable is applied.
            if (this.Current.DepthEnable && this.Current.DepthFunction != descriptionGL.DepthFunction)
            {
                this.Current.DepthFunction = descriptionGL.DepthFunction;
                GL.DepthFunc(descriptionGL.DepthFunction);
            }

            if (this.Current.StencilEnable != descriptionGL.StencilEnable)
            {
                this.Current.StencilEnable = descriptionGL.StencilEnable;

                if (descriptionGL.StencilEnable)
                {
                    GL.Enable(EnableCap.StencilTest);
                }
                else
                {
                    GL.Disable(EnableCap.StencilTest);
                }
            }

            if (this.Current.StencilEnable)
            {
                if (this.Current.StencilWriteMask != descriptionGL.StencilWriteMask)
                {
                    this.Current.StencilWriteMask = descriptionGL.StencilWriteMask;
                    // StencilMask covers both faces in one call.
                    GL.StencilMask((int)descriptionGL.StencilWriteMask);
                }

                if (this.Current.FrontStencilFunction != descriptionGL.FrontStencilFunction)
                {
                    this.Current.FrontStencilFunction = descriptionGL.FrontStencilFunction;
                    // The reference value is always DefaultStencilReference (0), and the write
                    // mask is passed as the comparison mask. This call is gated on the front
                    // function alone.
                    GL.StencilFuncSeparate(StencilFace.Front, descriptionGL.FrontStencilFunction, DefaultStencilReference, (int)descriptionGL.StencilWriteMask);
                }

                if (this.Current.FrontStencilFailOperation != descriptionGL.FrontStencilFailOperation ||
                    this.Current.FrontStencilDepthFailOperation != descriptionGL.FrontStencilDepthFailOperation ||
                    this.Current.FrontStencilPassOperation != descriptionGL.FrontStencilPassOperation)
                {
                    this.Current.FrontStencilFailOperation = descriptionGL.FrontStencilFailOperation;
                    this.Current.FrontStencilDepthFailOperation = descriptionGL.FrontStencilDepthFailOperation;
                    this.Current.FrontStencilPassOperation = descriptionGL.FrontStencilPassOperation;

                    // Fail, depth-fail and pass operations go out together, so one changed
                    // operation resends all three for that face.
                    GL.StencilOpSeparate(
                        StencilFace.Front,
                        descriptionGL.FrontStencilFailOperation,
                        descriptionGL.FrontStencilDepthFailOperation,
                        descriptionGL.FrontStencilPassOperation);
                }

                if (this.Current.BackStencilFunction != descriptionGL.BackStencilFunction)
                {
                    this.Current.BackStencilFunction = descriptionGL.BackStencilFunction;
                    // As for the front face, the reference is 0 and the write mask is passed as
                    // the comparison mask. It is sent only when the back function changes.
                    GL.StencilFuncSeparate(StencilFace.Back, descriptionGL.BackStencilFunction, DefaultStencilReference, (int)descriptionGL.StencilWriteMask);
                }

                if (this.Current.BackStencilFailOperation != descriptionGL.BackStencilFailOperation ||
                    this.Current.BackStencilDepthFailOperation != descriptionGL.BackStencilDepthFailOperation ||
                    this.Current.BackStencilPassOperation != descriptionGL.BackStencilPassOperation)
                {
                    this.Current.BackStencilFailOperation = descriptionGL.BackStencilFailOperation;
                    this.Current.BackStencilDepthFailOperation = descriptionGL.BackStencilDepthFailOperation;
                    this.Current.BackStencilPassOperation = descriptionGL.BackStencilPassOperation;

                    GL.StencilOpSeparate(
                        StencilFace.Back,
                        descriptionGL.BackStencilFailOperation,
                        descriptionGL.BackStencilDepthFailOperation,
                        descriptionGL.BackStencilPassOperation);
                }
            }
        }
    }
}
