using System.Runtime.Serialization;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// An event of an animation clip, raised when the clip reaches its time.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Animation")]
    public class AnimationKeyframeEvent
    {
        /// <summary>
        /// Gets or sets the time of the event in the clip.
        /// </summary>
        [DataMember]
        public float Time { get; set; }
    }
}
