namespace WaveEngine.OpenGL
{
    using System;
    using WaveEngine.Common.Graphics;
    using OpenTK.Graphics.OpenGL;

    /// <summary>
    /// OpenGL Rasterizer state structure
    /// </summary>
    public struct RasterizerStateDescriptionGL
    {
        /// <summary>
        /// Type of cull mode - FRONT|BACK|FRONT_AND_BACK
        /// </summary>
        public CullFaceMode CullMode;

        /// <summary>
        /// Type of polygon mode - POINT|LINE|FILL
        /// </summary>
        public PolygonMode FillMode;

        /// <summary>
        /// Which is front face - CW | CCW
        /// </summary>
        public FrontFaceDirection FrontFaceDirection;

        /// <summary>
        /// The depth bias
        /// </summary>
        public int DepthBias;

        /// <summary>
        /// The slope scale depth bia
        /// </summary>
        public float SlopeScaleDepthBias;

        /// <summary>
        /// Enable scissor
        /// </summary>
        public bool IsScissorEnabled;

        /// <summary>
        /// Enable depth clip
        /// </summary>
        public bool DepthClipEnable;

        /// <summary>
        /// Enable culling
        /// </summary>
        public bool EnableCulling;

        /// <summary>
        /// Initializes a new instance of the <see cref="RasterizerStateDescriptionGL" /> struct.
        /// </summary>
        /// <param name="description">The description of rasterizer state</param>
        public RasterizerStateDescriptionGL(ref RasterizerStateDescription description)
        {
            // OpenGL has no cull-face value meaning none, so None is mapped to Back here and
            // culling is turned off through EnableCulling instead.
            switch (description.CullMode)
            {
                case CullMode.Back:
                    this.CullMode = CullFaceMode.Back;
                    break;

                case CullMode.Front:
                    this.CullMode = CullFaceMode.Front;
                    break;

                case CullMode.None:
                default:
                    this.CullMode = CullFaceMode.Back;
                    break;
            }

            // EnableCulling is the only field that records None, so it has to be checked before
            // CullMode is used.
            this.EnableCulling = description.CullMode != CullMode.None;
            // Any fill mode other than Solid becomes line drawing.
            this.FillMode =
                description.FillMode == WaveEngine.Common.Graphics.FillMode.Solid ?
                PolygonMode.Fill : PolygonMode.Line;
            // The winding flag is turned into the matching GL front-face direction.
            this.FrontFaceDirection =
                description.FrontCounterClockwise ?
                FrontFaceDirection.Ccw : FrontFaceDirection.Cw;
            this.IsScissorEnabled = description.ScissorEnable;
            this.DepthBias = description.DepthBias;
            this.SlopeScaleDepthBias = description.SlopeScaledDepthBias;
            this.DepthClipEnable = !description.DepthClipEnable;
        }
    }
}
