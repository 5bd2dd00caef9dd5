/*
 * Settings category holding just a user name; Clone returns a new instance with the same name, and
 * CheckConsistency returns false.
 */
using System.Runtime.Serialization;
using WaveEngine.Framework.Models.Settings;

namespace WaveEditor.Core.Model
{
    [DataContract]
    public class UserModel : ISettingCategory
    {
        [DataMember]
        public string Name { get; set; }

        public object Clone()
        {
            return new UserModel
            {
                Name = this.Name
            };
        }

        public bool CheckConsistency()
        {
            return false;
        }
    }
}
