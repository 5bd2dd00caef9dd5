namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// A keyframe of an animation curve.
    /// </summary>
    /// <typeparam name="T">The value type.</typeparam>
    public struct AnimationKeyframe<T>
    {
        /// <summary>
        /// The time in seconds.
        /// </summary>
        public float Time;

        /// <summary>
        /// The value.
        /// </summary>
        public T Value;
    }
}
