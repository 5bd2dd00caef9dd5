namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// A ghost body of the 3D simulation: it reports overlaps and has no collision response.
    /// </summary>
    public interface IGhostBody3D : IPhysicBody3D
    {
    }
}
