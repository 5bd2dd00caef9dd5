using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WaveEngine.Framework.Models.Profiles
{
    /// <summary>
    /// Animated profile Model.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Profiles", Name = "AnimatedProfile")]
    public class AnimatedProfileModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether [full bone weights].
        /// </summary>
        [DataMember]
        public bool FullBoneWeights { get; set; }

        /// <summary>
        /// Gets or sets the animations.
        /// </summary>
        [DataMember]
        public List<AnimationModel> Animations { get; set; }
    }
}
