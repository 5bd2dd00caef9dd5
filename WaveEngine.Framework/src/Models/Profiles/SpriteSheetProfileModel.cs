namespace WaveEngine.Framework.Models.Profiles
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Sprite sheet profile model: a texture profile with the packing options of the sheet.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Profiles", Name = "SpriteSheetProfile")]
    public class SpriteSheetProfileModel : TextureProfileModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether the packed sheet must be square.
        /// </summary>
        [DataMember]
        public bool ForceSquare { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the packed sheet sizes must be powers of two.
        /// </summary>
        [DataMember]
        public bool RequiresPowerOfTwo { get; set; }
    }
}
