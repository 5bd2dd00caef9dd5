using System.Runtime.Serialization;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Constraint with one single Entity.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public abstract class SingleEntityJoint3D : Joint3D
    {
    }
}
