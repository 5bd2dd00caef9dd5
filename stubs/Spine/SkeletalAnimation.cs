// Stand-in for the engine's skeletal animation module (WaveEngine.Spine), whose runtime of the
// skeleton files (.skel, with their .atlas) no registry serves: a component that only holds the
// skeleton file and its atlas path, so a dropped skeleton makes an entity that is saved with the
// scene and read back by the game. It does not read, animate or draw the skeleton.
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Framework;

[assembly: WaveEngineAssembly]

namespace WaveEngine.Spine
{
    /// <summary>
    /// The skeleton of an entity: its skeleton file and the atlas of its images.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Spine")]
    public class SkeletalAnimation : Component
    {
        /// <summary>
        /// Gets or sets the path of the skeleton file.
        /// </summary>
        [DataMember]
        public string SkeletonPath { get; set; }

        /// <summary>
        /// Gets or sets the path of the atlas of the skeleton's images.
        /// </summary>
        [DataMember]
        public string AtlasPath { get; set; }
    }
}
