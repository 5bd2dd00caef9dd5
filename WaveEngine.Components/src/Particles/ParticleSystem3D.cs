namespace WaveEngine.Components.Particles
{
    using System.Runtime.Serialization;
    using WaveEngine.Framework;

    /// <summary>
    /// Marks an entity as a 3D particle system, which the editor lists as such.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Particles")]
    public class ParticleSystem3D : Component
    {
    }
}
