namespace WaveEngine.Common.Physics2D
{
    /// <summary>
    /// Single bits, so they can be combined, for example Shape | Joint = 3.
    /// </summary>
    public enum DebugDrawFlags
    {
        Shape = 0x0001,
        Joint = 0x0002,
        Aabb = 0x0004,
        Pair = 0x0008,
        CenterOfMass = 0x0010,
    }
}
