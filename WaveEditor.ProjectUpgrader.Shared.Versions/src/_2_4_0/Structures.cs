/*
 * Declares a nested value type that pairs a scene file on disk with its parsed XML document.
 */
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;

namespace WaveEditor.ProjectUpgrader.Shared.Versions._2_4_0
{
    public class Structures
    {
        public struct SceneInfo
        {
            public FileInfo wscene;
            public XDocument sceneDoc;
        }
    }
}
