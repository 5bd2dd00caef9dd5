namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// A pose taken from one or more clips: one value per animated channel.
    /// </summary>
    public class AnimationSample
    {
        /// <summary>
        /// The poses of the sample; each names its channel, and the clips fill its value.
        /// </summary>
        public AnimationChannelPose[] Poses;

        /// <summary>
        /// The value of one channel in a sample.
        /// </summary>
        public struct AnimationChannelPose
        {
            /// <summary>
            /// The channel whose property the value is for.
            /// </summary>
            public AnimationChannel Channel;

            /// <summary>
            /// The value, or null while no clip has given one.
            /// </summary>
            public object Value;
        }
    }
}
