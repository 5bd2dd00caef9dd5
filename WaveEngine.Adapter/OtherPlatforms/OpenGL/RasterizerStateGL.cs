namespace WaveEngine.OpenGL
{
    using OpenTK.Graphics.OpenGL;

    /// <summary>
    /// Rasterizer state class.
    /// </summary>
    public class RasterizerStateGL
    {
        /// <summary>
        /// Value that represents the EnableCap for depth clamping.
        /// </summary>
        private const EnableCap DepthClamp = (EnableCap)0x864F;

        /// <summary>
        /// Current rasterizer state description.
        /// </summary>
        public RasterizerStateDescriptionGL Current;

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEngine.OpenGL.RasterizerStateGL"/> class.
        /// </summary>
        public RasterizerStateGL()
        {
            // Starts from default values, not from what GL actually holds, so a field that matches
            // its default is never sent until it changes.
            this.Current = default(RasterizerStateDescriptionGL);
        }

        /// <summary>
        /// Applies the specified rasterizer description.
        /// </summary>
        /// <param name="descriptionGL">Rasterizer desciption structure..</param>
        public void Apply(ref RasterizerStateDescriptionGL descriptionGL)
        {
            // Enable or disable culling
            if (this.Current.EnableCulling != descriptionGL.EnableCulling)
            {
                this.Current.EnableCulling = descriptionGL.EnableCulling;
                if (descriptionGL.EnableCulling)
                {
                    GL.Enable(EnableCap.CullFace);
                }
                else
                {
                    GL.Disable(EnableCap.CullFace);
                }
            }

            // Front face and cull mode are only sent while culling is on; while it is off, changes
            // to them are not recorded and are applied the next time culling is enabled.
            if (this.Current.EnableCulling)
            {
                // Set front face mode
                if (this.Current.FrontFaceDirection != descriptionGL.FrontFaceDirection)
                {
                    this.Current.FrontFaceDirection = descriptionGL.FrontFaceDirection;
                    GL.FrontFace(descriptionGL.FrontFaceDirection);
                }

                // Set cull mode
                if (this.Current.CullMode != descriptionGL.CullMode)
                {
                    this.Current.CullMode = descriptionGL.CullMode;
                    GL.CullFace(descriptionGL.CullMode);
                }
            }

            // Set the fillmode
            if (this.Current.FillMode != descriptionGL.FillMode)
            {
                this.Current.FillMode = descriptionGL.FillMode;
                // The fill mode applies to front and back faces alike.
                GL.PolygonMode(MaterialFace.FrontAndBack, descriptionGL.FillMode);
            }

            // Enable or disable scissor test
            if (this.Current.IsScissorEnabled != descriptionGL.IsScissorEnabled)
            {
                this.Current.IsScissorEnabled = descriptionGL.IsScissorEnabled;
                if (descriptionGL.IsScissorEnabled)
                {
                    GL.Enable(EnableCap.ScissorTest);
                }
                else
                {
                    GL.Disable(EnableCap.ScissorTest);
                }
            }

            // Set the depth bias and the sloped scale depth bias
            if (this.Current.DepthBias != descriptionGL.DepthBias || this.Current.SlopeScaleDepthBias != descriptionGL.SlopeScaleDepthBias)
            {
                this.Current.DepthBias = descriptionGL.DepthBias;
                this.Current.SlopeScaleDepthBias = descriptionGL.SlopeScaleDepthBias;

                // Bias and slope are always sent as a pair because PolygonOffset takes both
                // values.
                GL.PolygonOffset(descriptionGL.DepthBias, descriptionGL.SlopeScaleDepthBias);
            }

            // Enable or disable depth clamping
            if (this.Current.DepthClipEnable != descriptionGL.DepthClipEnable)
            {
                this.Current.DepthClipEnable = descriptionGL.DepthClipEnable;

                // DepthClipEnable true turns on depth clamping, which is the reverse of the usual
                // meaning of depth clip; existing calls rely on this mapping.
                if (descriptionGL.DepthClipEnable)
                {
                    GL.Enable(DepthClamp);
                }
                else
                {
                    GL.Disable(DepthClamp);
                }
            }
        }
    }
}
