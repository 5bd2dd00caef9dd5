/*
 * Describes a texture that can be rendered into. It records only the width and height it was
 * created with, plus an optional DepthTexture that callers attach, and it is marked for data
 * contract serialization.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Render target texture
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Common.Graphics")]
    public class RenderTarget : Texture
    {
        /// <summary>
        /// Gets or sets the depth texture asociated with this render target.
        /// </summary>
        /// <value>The depth texture.</value>
        public DepthTexture DepthTexture { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderTarget"/> class.
        /// </summary>
        /// <param name="width">Width of the texture.</param>
        /// <param name="height">Height of the texture.</param>
        public RenderTarget(int width, int height)
        {
            // Only the size is set here; the depth texture stays null until a caller assigns one.
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Unload the texture.
        /// </summary>
        public override void Unload()
        {
        }
    }
}
