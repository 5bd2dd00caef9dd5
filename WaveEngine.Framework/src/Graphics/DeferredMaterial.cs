using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Attributes;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Base material for materials that allow deferred lighting.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public abstract class DeferredMaterial : Material
    {
        /// <summary>
        /// Gets or sets the deferred lighting pass.
        /// </summary>
        [DontRenderProperty]
        public DeferredLightingPass DeferredLightingPass { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeferredMaterial"/> class.
        /// </summary>
        /// <param name="layerId">The default layer.</param>
        public DeferredMaterial(int layerId)
            : base(layerId)
        {
        }

        /// <summary>
        /// Indicates if this material requires the specified deferred pass
        /// </summary>
        /// <param name="pass">The pass.</param>
        /// <returns>If the material requires this deferred pass.</returns>
        public virtual bool RequireDeferredPass(DeferredLightingPass pass)
        {
            return true;
        }
    }
}
