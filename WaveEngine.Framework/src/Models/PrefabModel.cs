/*
 * Data-contract model, serialized under the name Prefab, carrying a single Entity.
 */
using System.Runtime.Serialization;

namespace WaveEngine.Framework.Models
{
    [DataContract(Namespace = "WaveEngine.Framework.Models", Name = "Prefab")]
    public class PrefabModel : FileModel
    {
        /// <summary>
        /// Only member this class adds to the inherited FileModel contract.
        /// </summary>
        [DataMember]
        public Entity Entity;
    }
}
