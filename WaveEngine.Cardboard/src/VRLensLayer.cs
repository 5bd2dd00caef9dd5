/*
 * Defines an opaque render layer whose layer mask default value is false.
 */
using WaveEngine.Framework.Graphics;

namespace WaveEngine.Cardboard
{
    public class VRLensLayer : OpaqueLayer
    {
        public VRLensLayer(WaveEngine.Framework.Managers.RenderManager renderManager)
            :base(renderManager)
        {
            // Assigned after the base constructor runs, so it replaces any value set there.
            this.LayerMaskDeaultValue = false;
        }
    }
}
