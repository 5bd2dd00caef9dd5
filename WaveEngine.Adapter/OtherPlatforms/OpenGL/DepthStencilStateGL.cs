/*
 * Caches the OpenGL depth and stencil state last sent through this object and applies a new
 * description by comparing it, one field group at a time, with Current. Each differing group
 * updates Current first and then makes the matching GL call, so later calls with identical values
 * make no GL calls. The depth function and the stencil mask and operations are only compared while
 * their test is enabled. Front and back stencil operations are set independently with
 * StencilOpSeparate.
 */
namespace WaveEngine.OpenGL
{
    using OpenTK.Graphics.OpenGL;

    /// <summary>
    /// Depth stencil state class.
    /// </summary>
    public class DepthStencilStateGL
    {
        /// <summary>
        /// Value that represents the default stencil reference.
        /// </summary>
        private const int DefaultStencilReference = 0;

        /// <summary>
        /// Current depth stencil description.
        /// </summary>
        public DepthStencilStateDescriptionGL Current;

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEngine.OpenGL.DepthStencilStateGL"/> class.
        /// </summary>
        public DepthStencilStateGL()
        {
            // A default Current means fields equal to their default issue no GL call on the first
            // Apply, so the context is assumed to start in the matching state.
            this.Current = default(DepthStencilStateDescriptionGL);
        }

        /// <summary>
        /// Applies the specified stencil description.
        /// </summary>
        /// <param name="descriptionGL">Depth stencil description to apply.</param>
        public void Apply(ref DepthStencilStateDescriptionGL descriptionGL)
        {
            // Enable or disable depth test. It handles the depth mask.
            if (this.Current.DepthEnable != descriptionGL.DepthEnable || this.Current.DepthWriteMask != descriptionGL.DepthWriteMask)
            {
                // Depth enable and write mask are handled as one group, so changing only the write
                // mask still re-sends the enable or disable along with DepthMask.
                this.Current.DepthEnable = descriptionGL.DepthEnable;
                this.Current.DepthWriteMask = descriptionGL.DepthWriteMask;
                if (descriptionGL.DepthEnable)
                {
                    GL.Enable(EnableCap.DepthTest);
                    GL.DepthMask(descriptionGL.DepthWriteMask);
                }
                else
                {
                    // The write mask is sent even with depth testing off, keeping the GL mask
                    // equal to Current.DepthWriteMask for when testing is turned back on.
                    GL.Disable(EnableCap.DepthTest);
                    GL.DepthMask(descriptionGL.DepthWriteMask);
                }
            }

            // While depth testing is off, DepthFunction is neither compared nor sent, so Current
            // keeps the last function actually applied.
            if (this.Current.DepthEnable)
            {
                // Set depth function
                if (this.Current.DepthFunction != descriptionGL.DepthFunction)
                {
                    this.Current.DepthFunction = descriptionGL.DepthFunction;
                    GL.DepthFunc(descriptionGL.DepthFunction);
                }
            }

            // Enable or disable stencil test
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

            // This follows the same pattern as depth: with stencil testing off, the mask and
            // operations stay at their last sent values in both Current and the context.
            if (this.Current.StencilEnable)
            {
                // Set stencil mask
                if (this.Current.StencilWriteMask != descriptionGL.StencilWriteMask)
                {
                    this.Current.StencilWriteMask = descriptionGL.StencilWriteMask;

                    // This step is necessary to use any stencil test 
                    // different than always
                    GL.StencilMask((int)descriptionGL.StencilWriteMask);
                }

                // Set front stencil operation
                if (this.Current.FrontStencilFailOperation != descriptionGL.FrontStencilFailOperation ||
                    this.Current.FrontStencilDepthFailOperation != descriptionGL.FrontStencilDepthFailOperation ||
                    this.Current.FrontStencilPassOperation != descriptionGL.FrontStencilPassOperation)
                {
                    // The three operations are compared and stored as a set because
                    // StencilOpSeparate takes fail, depth-fail and pass together for one face. A
                    // change to any one of them re-sends all three.
                    this.Current.FrontStencilFailOperation = descriptionGL.FrontStencilFailOperation;
                    this.Current.FrontStencilDepthFailOperation = descriptionGL.FrontStencilDepthFailOperation;
                    this.Current.FrontStencilPassOperation = descriptionGL.FrontStencilPassOperation;

                    GL.StencilOpSeparate(
                        StencilFace.Front,
                        descriptionGL.FrontStencilFailOperation,
                        descriptionGL.FrontStencilDepthFailOperation,
                        descriptionGL.FrontStencilPassOperation);
                }

                // Set back stencil operation
                if (this.Current.BackStencilFailOperation != descriptionGL.BackStencilFailOperation ||
                    this.Current.BackStencilDepthFailOperation != descriptionGL.BackStencilDepthFailOperation ||
                    this.Current.BackStencilPassOperation != descriptionGL.BackStencilPassOperation)
                {
                    // Back faces get their own call, so when front and back operations both
                    // change, Apply makes two StencilOpSeparate calls.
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
