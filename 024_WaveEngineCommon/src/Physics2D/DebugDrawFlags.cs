namespace WaveEngine.Common.Physics2D
{
    /// <summary>
    /// Single bits, so they can be combined, for example ShapeBit | JointBit = 3.
    /// </summary>
    public enum DebugDrawFlags
    {
        ShapeBit = 0x0001,
        JointBit = 0x0002,
        AabbBit = 0x0004,
        PairBit = 0x0008,
        CenterOfMassBit = 0x0010,
    }
}
