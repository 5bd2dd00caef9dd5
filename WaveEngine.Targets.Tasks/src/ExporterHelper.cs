/*
 * Reads a game file's XML to decide whether resources should be optimized, using its
 * UseBinaryResources value, which defaults to true.
 */
using System;
using System.Xml;

namespace WaveEngine.Targets.Tasks
{
    public static class ExporterHelper
    {
        public static bool NeedsOptimizations(string gameFileContent)
        {
            bool useBinaryResources = true;
            if (string.IsNullOrWhiteSpace(gameFileContent))
            {
                // Empty or whitespace-only content counts as wanting optimization.
                return true;
            }
            
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(gameFileContent);

            // Find returns the first element, depth-first, whose name contains the tag, so a
            // longer name such as "UseBinaryResourcesOld" matches too.
            var node = Find(doc.ChildNodes, "UseBinaryResources");
            if (node != null)
            {
                // bool.Parse accepts "true" or "false" in any case, with surrounding spaces; any
                // other text throws FormatException.
                useBinaryResources = bool.Parse(node.InnerText);
            }

            return useBinaryResources;
        } 
        
        private static XmlNode Find(XmlNodeList nodes, string tag)
        {
            if (nodes == null)
            {
                return null;
            }

            foreach (XmlNode node in nodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                {
                    continue;
                }

                // An element's own name is checked before its children, and its whole subtree
                // before the next sibling.
                if (element.Name.Contains(tag))
                {
                    return element;
                }
                else
                {
                    XmlNode child = Find(element.ChildNodes, tag);
                    if (child != null)
                    {
                        return child;
                    }
                }
            }

            return null;
        }
    }
}
