/*
 * Data-contract asset record, serialized under the name Script, that carries one Component.
 */
using System.Runtime.Serialization;

namespace WaveEngine.Framework.Models.Assets
{
    [DataContract(Namespace = "WaveEngine.Framework.Models.Assets", Name = "Script")]
    public class ScriptModel : AssetElement
    {
        [DataMember]
        public Component Component;
    }
}
