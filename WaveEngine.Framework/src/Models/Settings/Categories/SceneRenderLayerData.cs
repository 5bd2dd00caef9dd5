namespace WaveEngine.Framework.Models.Settings.Categories
{
    using System.Runtime.Serialization;
    using WaveEngine.Common.IO;

    /// <summary>
    /// Scene render layer data.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Settings.Categories", Name = "SceneRenderLayerData")]
    public class SceneRenderLayerData : SerializableObject, ISettingCategory
    {
        /// <summary>
        /// Fix potentials errors.
        /// </summary>
        /// <returns>True if model was fixed</returns>
        public bool CheckConsistency()
        {
            // Has no data to repair, so never reports a change.
            return false;
        }
    }
}
