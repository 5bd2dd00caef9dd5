using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;

namespace WaveEngine.Framework.Models.Assets
{
    /// <summary>
    /// Model for Sound Asset
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Assets", Name = "Sound")]
    public class SoundModel : AssetElement
    {
        /// <summary>
        /// Gets or sets the duration of the song
        /// </summary>
        /// <value>The duration</value>
        [DataMember]
        [DontRenderProperty]
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Gets or sets the  bits per sample of the song
        /// </summary>
        /// <value>The  bits per sample</value>
        [DataMember]
        [DontRenderProperty]
        public int Bits { get; set; }

        /// <summary>
        /// Gets or sets the Channel of the song
        /// </summary>
        /// <value>The channel</value>
        [DataMember]
        [DontRenderProperty]
        public int Channels { get; set; }

        /// <summary>
        /// Gets or sets the sample rate of the song
        /// </summary>
        /// <value>The sample rate</value>
        [DataMember]
        [DontRenderProperty]
        public int SampleRate { get; set; }
    }
}
