/*
 * Data contract record pairing a scene name with a file name, both serialized as properties.
 */
using System.Runtime.Serialization;

namespace WaveEditor.Core.Model
{
    [DataContract(Namespace = "WaveEditor.Core.Model", Name = "RecoverScene")]
    public class RecoverSceneModel
    {
        [DataMember]
        public string SceneName { get; set; }

        [DataMember]
        public string FileName { get; set; }
    }
}
