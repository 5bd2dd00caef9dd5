namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// A static body of the 3D simulation.
    /// </summary>
    public interface IStaticBody3D : IPhysicBody3D
    {
    }
}
