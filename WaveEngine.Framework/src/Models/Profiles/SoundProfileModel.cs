namespace WaveEngine.Framework.Models.Profiles
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Sound profile model: the quality and channels of the exported sound.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Profiles", Name = "SoundProfile")]
    public class SoundProfileModel : ExportProfileModel
    {
        /// <summary>
        /// The quality of the exported sound.
        /// </summary>
        public enum AudioQualityType
        {
            /// <summary>
            /// 22050 Hz, 8 bits.
            /// </summary>
            Low,

            /// <summary>
            /// 22050 Hz, 16 bits.
            /// </summary>
            Medium,

            /// <summary>
            /// 44100 Hz, 16 bits.
            /// </summary>
            High,
        }

        /// <summary>
        /// The channels of the exported sound.
        /// </summary>
        public enum ChannelFormatType
        {
            /// <summary>
            /// One channel.
            /// </summary>
            Mono,

            /// <summary>
            /// Two channels.
            /// </summary>
            Stereo,
        }

        /// <summary>
        /// Gets or sets the quality of the exported sound.
        /// </summary>
        [DataMember]
        public AudioQualityType AudioQuality { get; set; }

        /// <summary>
        /// Gets or sets the channels of the exported sound.
        /// </summary>
        [DataMember]
        public ChannelFormatType ChannelFormat { get; set; }
    }
}
