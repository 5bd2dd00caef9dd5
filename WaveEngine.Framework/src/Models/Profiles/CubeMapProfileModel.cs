namespace WaveEngine.Framework.Models.Profiles
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Cube map profile model: the format and the face size of the exported cube map.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Profiles", Name = "CubeMapProfile")]
    public class CubeMapProfileModel : ExportProfileModel
    {
        /// <summary>
        /// Gets or sets the pixel format of the exported faces.
        /// </summary>
        [DataMember]
        public TextureProfileModel.TextureOutputFormat OutputFormat { get; set; }

        /// <summary>
        /// Gets or sets the width and height of each exported face, in pixels; 0 keeps the size of
        /// the source faces.
        /// </summary>
        [DataMember]
        public int Size { get; set; }
    }
}
