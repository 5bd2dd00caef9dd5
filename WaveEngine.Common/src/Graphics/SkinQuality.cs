namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Maximum number of joints that move each vertex of a skinned mesh.
    /// </summary>
    public enum SkinQuality
    {
        /// <summary>
        /// Only the joint with the largest weight.
        /// </summary>
        _1Joint = 1,

        /// <summary>
        /// The two joints with the largest weights.
        /// </summary>
        _2Joints = 2,

        /// <summary>
        /// Up to four joints.
        /// </summary>
        _4Joints = 4,
    }
}
