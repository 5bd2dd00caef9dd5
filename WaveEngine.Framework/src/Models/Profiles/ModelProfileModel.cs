/*
 * Serializable export profile for models that adds no data of its own to ExportProfileModel.
 */
namespace WaveEngine.Framework.Models.Profiles
{
    using System.Runtime.Serialization;
    using WaveEngine.Framework.Managers;

    /// <summary>
    /// Model profile model.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Profiles", Name = "ModelProfile")]
    public class ModelProfileModel : ExportProfileModel
    {
        /// <summary>
        /// Copies nothing beyond what the base copy does.
        /// </summary>
        public override void CopyValues(ExportProfileModel copy)
        {
            base.CopyValues(copy);
        }
    }
}
