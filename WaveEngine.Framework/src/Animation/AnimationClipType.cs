namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// How an animation clip is played.
    /// </summary>
    public enum AnimationClipType
    {
        /// <summary>
        /// The clip gives the pose itself.
        /// </summary>
        Default,

        /// <summary>
        /// The clip gives a difference that is added to another pose (an additive clip).
        /// </summary>
        Difference,
    }
}
