using System.Runtime.Serialization;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Marks a light entity as having a lens flare. The directional and spot light decorators
    /// add it together with a <see cref="LensFlareBehavior"/>.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public class LensFlare : Component
    {
    }
}
