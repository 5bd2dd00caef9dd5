namespace WaveEngine.Components.Particles
{
    using System.Runtime.Serialization;
    using WaveEngine.Framework;

    /// <summary>
    /// Marks an entity as a 2D particle system, which the editor lists as such.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Particles")]
    public class ParticleSystem2D : Component
    {
    }
}
