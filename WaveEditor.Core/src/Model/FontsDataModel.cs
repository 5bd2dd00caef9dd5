using System.Runtime.Serialization;
using WaveEngine.Framework.Models.Settings;

namespace WaveEditor.Core.Model
{
    /// <summary>
    /// The "Fonts" category of the editor's settings. It holds no option of its own yet.
    /// </summary>
    [DataContract(Namespace = "WaveEditor.Core.Model", Name = "FontsData")]
    public class FontsDataModel : ISettingCategory
    {
        /// <summary>
        /// Always reports false for this category.
        /// </summary>
        public bool CheckConsistency()
        {
            return false;
        }
    }
}
