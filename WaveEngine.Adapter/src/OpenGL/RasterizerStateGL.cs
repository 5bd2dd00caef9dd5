/*
 * Keeps the GL rasterizer state in Current and, on Apply, issues GL calls only for settings that
 * differ, updating Current as it goes. RenderState passes a cached RasterizerStateDescriptionGL,
 * with the front face already flipped while a render target is active. Culling direction and cull
 * mode are checked only while culling is on. Fill mode, the scissor test, depth bias and the
 * DepthClamp capability are checked on every call.
 */
using OpenTK.Graphics.OpenGL;

namespace WaveEngine.OpenGL
{
    /// <summary>
    /// Describes the current rasterizer state.
    /// </summary>
    public class RasterizerStateGL
    {
        /// <summary>
        /// The depth clamp.
        /// </summary>
        private const EnableCap DepthClamp = (EnableCap)34383;

        /// <summary>The current rasterizer state.</summary>
        public RasterizerStateDescriptionGL Current;

        /// <summary>
        /// Initializes a new instance of the <see cref="RasterizerStateGL"/> class.
        /// </summary>
        public RasterizerStateGL()
        {
            // With the all-default start, the first Apply sends nothing for settings that already
            // equal their default.
            this.Current = default(RasterizerStateDescriptionGL);
        }

        /// <summary>Applies the native culling state. Fill mode state and scissor state.</summary>
        /// <param name="descriptionGL">The rasterizer state.</param>
        public void Apply(ref RasterizerStateDescriptionGL descriptionGL)
        {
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

            // Front face and cull mode are held back while culling is off. GL keeps them, so
            // Current stays in step for when culling is turned back on.
            if (this.Current.EnableCulling)
            {
                if (this.Current.FrontFaceDirection != descriptionGL.FrontFaceDirection)
                {
                    this.Current.FrontFaceDirection = descriptionGL.FrontFaceDirection;
                    GL.FrontFace(descriptionGL.FrontFaceDirection);
                }

                if (this.Current.CullMode != descriptionGL.CullMode)
                {
                    this.Current.CullMode = descriptionGL.CullMode;
                    GL.CullFace(descriptionGL.CullMode);
                }
            }

            if (this.Current.FillMode != descriptionGL.FillMode)
            {
                this.Current.FillMode = descriptionGL.FillMode;
                // One fill mode is used for both front and back polygons.
                GL.PolygonMode(MaterialFace.FrontAndBack, descriptionGL.FillMode);
            }

            if (this.Current.IsScissorEnabled != descriptionGL.IsScissorEnabled)
            {
                // Only the scissor test switch is set here; RenderState.SetScissorRectangle sends
                // the rectangle itself.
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

            // Depth bias
            if (this.Current.DepthBias != descriptionGL.DepthBias || this.Current.SlopeScaleDepthBias != descriptionGL.SlopeScaleDepthBias)
            {
                // Both bias values are stored and sent together in one PolygonOffset call when
                // either one changes.
                this.Current.DepthBias = descriptionGL.DepthBias;
                this.Current.SlopeScaleDepthBias = descriptionGL.SlopeScaleDepthBias;

                GL.PolygonOffset(descriptionGL.DepthBias, descriptionGL.SlopeScaleDepthBias);
            }

            if (this.Current.DepthClipEnable != descriptionGL.DepthClipEnable)
            {
                // The DepthClamp capability is switched to follow DepthClipEnable, and only when
                // that flag changes.
                this.Current.DepthClipEnable = descriptionGL.DepthClipEnable;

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
