using System.Runtime.Serialization;

namespace WaveEngine.Framework.Models.Profiles
{
    /// <summary>
    /// AnimationModel.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Profiles", Name = "AnimationModel")]
    public class AnimationModel
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the start frame.
        /// </summary>
        [DataMember(Name = "Start")]
        public float StartFrame { get; set; }

        /// <summary>
        /// Gets or sets the end frame.
        /// </summary>
        [DataMember(Name = "End")]
        public float EndFrame { get; set; }
    }
}
