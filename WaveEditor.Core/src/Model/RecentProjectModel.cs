/*
 * Data contract record holding one recent project's path in a serialized public field.
 */
using System.IO;
using System.Runtime.Serialization;

namespace WaveEditor.Core.Model
{
    [DataContract(Namespace = "WaveEditor.Core.Model", Name = "Project")]
    public class RecentProjectModel
    {
        [DataMember]
        public string Path;
    }
}
