namespace WaveEngine.Framework.Models.Profiles
{
    using System.Runtime.Serialization;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Framework.Managers;

    /// <summary>
    /// Export profile model.
    /// </summary>
    [DataContract(Name = "ExportProfile", Namespace = "WaveEngine.Framework.Models.Profiles")]
    public class ExportProfileModel
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [DataMember()]
        [DontRenderProperty]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [exclude asset].
        /// </summary>
        [DataMember()]
        public bool ExcludeAsset { get; set; }

        /// <summary>
        /// Derived profiles override this to copy their own values; the base copies nothing, not
        /// even Name or ExcludeAsset.
        /// </summary>
        public virtual void CopyValues(ExportProfileModel copy)
        {
        }
    }
}
