/*
 * Pairs a scene file with its loaded XML document in the SceneInfo struct, which is nested in
 * Structures.
 */
namespace WaveEditor.ProjectUpgrader.Shared.Versions._2_4_0
{
    using System.IO;
    using System.Xml.Linq;

    public class Structures
    {
        public struct SceneInfo
        {
            public FileInfo wscene;
            public XDocument sceneDoc;
        }
    }
}
