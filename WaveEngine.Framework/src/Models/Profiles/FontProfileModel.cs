namespace WaveEngine.Framework.Models.Profiles
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Font profile model.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Profiles", Name = "FontProfile")]
    public class FontProfileModel : ExportProfileModel
    {
    }
}
