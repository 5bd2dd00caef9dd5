namespace WaveEngine.Framework.Graphics
{
    using System.Collections.Generic;

    /// <summary>
    /// Camera visible lights management, for deferred rendering purposes
    /// </summary>
    public partial class Camera
    {
        /// <summary>
        /// The visible lights, internal use
        /// </summary>
        private List<LightProperties> visibleLights;

        /// <summary>
        /// The doLightPrePass flag, internal use
        /// </summary>
        private bool doLightPrePass;
    }
}
