using System.Runtime.Serialization;
using WaveEngine.Framework.Models.Settings;

namespace WaveEditor.Core.Model
{
    /// <summary>
    /// The "Auto Save" category of the editor's settings. It holds no option of its own yet.
    /// </summary>
    [DataContract(Namespace = "WaveEditor.Core.Model", Name = "AutoSave")]
    public class AutoSaveModel : ISettingCategory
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
