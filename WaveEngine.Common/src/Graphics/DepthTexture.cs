using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Depth texture
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Common.Graphics")]
    public class DepthTexture : Texture
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DepthTexture"/> class.
        /// </summary>
        public DepthTexture()
        {
        }

        /// <summary>
        /// Unload the texture.
        /// </summary>
        public override void Unload()
        {
        }
    }
}
