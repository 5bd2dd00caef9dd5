/*
 * Translates the engine's rasterizer description into OpenTK culling, fill, winding, scissor and
 * depth-bias values held in one struct.
 */
using OpenTK.Graphics.OpenGL;
using WaveEngine.Common.Graphics;

namespace WaveEngine.OpenGL
{
    public struct RasterizerStateDescriptionGL
    {
        public CullFaceMode CullMode;
        public PolygonMode FillMode;
        public FrontFaceDirection FrontFaceDirection;
        public int DepthBias;
        public float SlopeScaleDepthBias;
        public bool IsScissorEnabled;
        public bool DepthClipEnable;
        public bool EnableCulling;

        public RasterizerStateDescriptionGL(ref RasterizerStateDescription description)
        {
            // CullMode names a winding; GL culls front or back faces of the front face direction
            // set below. CullMode.None also yields Back here; whether culling happens at all is
            // carried by EnableCulling.
            switch (description.CullMode)
            {
                case Common.Graphics.CullMode.CullClockwiseFace:
                    // Example: with FrontCounterClockwise true, front faces are counter-clockwise,
                    // so clockwise faces are back faces and Back is culled. With it false,
                    // clockwise faces are front faces and Front is culled.
                    CullMode = description.FrontCounterClockwise ? CullFaceMode.Back : CullFaceMode.Front;
                    break;
                case Common.Graphics.CullMode.CullCounterClockwiseFace:
                    CullMode = description.FrontCounterClockwise ? CullFaceMode.Front : CullFaceMode.Back;
                    break;
                default:
                    CullMode = CullFaceMode.Back;
                    break;
            }

            // Only CullMode.None turns culling off; every winding value enables it.
            this.EnableCulling = description.CullMode != Common.Graphics.CullMode.None;
            // Any fill mode other than Solid becomes Line, which draws polygon edges only.
            this.FillMode = description.FillMode == Common.Graphics.FillMode.Solid ? PolygonMode.Fill : PolygonMode.Line;
            this.FrontFaceDirection = description.FrontCounterClockwise ? FrontFaceDirection.Ccw : FrontFaceDirection.Cw;
            this.IsScissorEnabled = description.ScissorEnable;
            // Depth bias values pass through unconverted.
            this.DepthBias = description.DepthBias;
            this.SlopeScaleDepthBias = description.SlopeScaledDepthBias;
            this.DepthClipEnable = !description.DepthClipEnable;
        }
    }
}
