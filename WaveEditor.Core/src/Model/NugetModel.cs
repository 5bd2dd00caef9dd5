/*
 * Settings category with one flag that allows alpha package versions, false by default; Clone
 * copies that flag and CheckConsistency returns false.
 */
using System.Runtime.Serialization;
using WaveEngine.Framework.Models.Settings;

namespace WaveEditor.Core.Model
{
    [DataContract]
    public class NugetModel : ISettingCategory
    {
        public NugetModel()
        {
            this.AllowAlphaVersion = false;
        }

        [DataMember]
        public bool AllowAlphaVersion { get; set; }

        public object Clone()
        {
            return new NugetModel
            {
                AllowAlphaVersion = this.AllowAlphaVersion
            };
        }

        public bool CheckConsistency()
        {
            return false;
        }
    }
}
