/*
 * Base class for one version-to-version upgrade step. Upgrade calls the subclass's ReadInFormat
 * and then WriteOutFormat, so a subclass gathers state in the first call and writes from it in the
 * second. The protected helpers do the shared work. They rewrite WaveEngine version numbers in
 * packages.config, project.json, .csproj and .weproj files, pick the newest WaveEngine package for
 * a major.minor pair from a NuGet feed, read XElement nodes by namespace and name, and fill text
 * templates by ordered string replacement.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NuGet;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace WaveEditor.ProjectUpgrader.Versions
{
    public abstract class UpgradeStrategyBase
    {
        #region Constants
        /// <summary>
        /// Feed addresses that subclasses pass to GetNugetPackageVersions.
        /// </summary>
        public static string NUGET_REPOSITORY = "https://packages.nuget.org/api/v2";
        public static string NIGHTLY_REPOSITORY = "https://nightly-feed.example/api/v2";
        
        #endregion

        #region Public Properties
        /// <summary>
        /// Only subclasses set these properties. OutVersion is the version string that the file
        /// helpers write into the project.
        /// </summary>
        public string Notes { get; protected set; }
        public bool Mandatory { get; protected set; }

        public string OutVersion { get; protected set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Any exception stops the step and is written to the trace (the upgrade log), and files
        /// already written stay modified.
        /// </summary>
        public void Upgrade(string projectPath)
        {
            try
            {
                // ReadInFormat runs first so that WriteOutFormat finds the state it needs; if
                // reading throws, nothing is written.
                ReadInFormat(projectPath);
                WriteOutFormat();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex);
            }
        }

        /// <summary>
        /// Reads the project at the given .weproj path and stores whatever WriteOutFormat needs.
        /// </summary>
        public abstract void ReadInFormat(string projectWeprojPath);
        
        public abstract void WriteOutFormat();
        #endregion

        #region Protected methods
        /// <summary>
        /// Visits the children of each top-level node, which are the package entries under the
        /// root. Each entry whose id starts with WaveEngine gets the new version attribute, and the
        /// file is saved even when nothing matched.
        /// </summary>
        protected void UpgradeNugetConfigFile(FileInfo file, string newWaveVersion)
        {
            if (file == null || string.IsNullOrEmpty(file.FullName))
                return;

            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(file.FullName);

            foreach (XmlNode node in document.ChildNodes)
            {
                foreach (XmlNode subnode in node.ChildNodes)
                {
                    if (subnode.Attributes["id"].InnerText.StartsWith("WaveEngine"))
                    {
                        subnode.Attributes["version"].InnerText = newWaveVersion;
                    }
                }
            }

            document.Save(file.FullName);
        }

        /// <summary>
        /// Sets every dependency whose name contains WaveEngine to the plain version string,
        /// replacing any previous value form. JToken.ToString writes the file back with indented
        /// formatting.
        /// </summary>
        protected void UpgradeProjectJsonFile(FileInfo file, string newWaveVersion)
        {
            if (file == null || string.IsNullOrEmpty(file.FullName))
                return;

            JObject rawJson = JObject.Parse(File.ReadAllText(file.FullName));
            JObject dependencyNode = rawJson["dependencies"] as JObject;

            foreach (var dependency in dependencyNode)
            {
                if (dependency.Key.Contains("WaveEngine"))
                {
                    dependencyNode[dependency.Key] = newWaveVersion;
                }
            }

            File.WriteAllText(file.FullName, rawJson.ToString());
        }

        /// <summary>
        /// Rewrites WaveEngine assembly references. It drops the strong-name part of Include,
        /// removes SpecificVersion, rewrites the version folder in HintPath and deletes references
        /// to WaveEngine.Targets.Tasks. It then replaces every remaining text occurrence of the old
        /// version.
        /// </summary>
        protected void UpgradeCSPROJFile(FileInfo file, string newWaveVersion)
        {
            if (file == null || string.IsNullOrEmpty(file.FullName))
                return;

            string currentSubVersion = string.Empty;
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(file.FullName);

            // Create the NamespaceManager.
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(document.NameTable);

            // Add namespace to manager.
            nsmgr.AddNamespace("msbld", "http://schemas.microsoft.com/developer/msbuild/2003");

            // Select node including the namespace.
            var references = document.SelectNodes("//msbld:Reference", nsmgr);
            var nodesToRemovePostRun = new List<XmlNode>();

            foreach (XmlNode node in references)
            {
                XmlAttribute attribute = node.Attributes["Include"];
                if (attribute.Value.Contains("WaveEngine"))
                {
                    // Keeps the text before the first comma. For example, "WaveEngine.Framework,
                    // Version=..., Culture=..." becomes "WaveEngine.Framework".
                    if (attribute.Value.Contains(","))
                    {
                        var value = attribute.Value;
                        attribute.Value = value.Substring(0, value.IndexOf(","));
                    }

                    if (attribute.Value.Contains("WaveEngine.Targets.Tasks"))
                    {
                        // Removal is deferred until the loop ends, so that the reference list is
                        // not changed while it is being walked.
                        nodesToRemovePostRun.Add(node);
                    }
                    else
                    {
                        var nodesToRemove = new List<XmlNode>();

                        foreach (XmlNode subnode in node.ChildNodes)
                        {
                            if (subnode.Name == "SpecificVersion")
                            {
                                nodesToRemove.Add(subnode);
                            }
                            else if (subnode.Name == "HintPath")
                            {
                                string path = subnode.InnerText;

                                // Skips the assembly name and one separator. For example, with
                                // Include "WaveEngine.Framework" and HintPath
                                // "..\packages\WaveEngine.Framework.OLD\lib\a.dll", pre is
                                // "..\packages\WaveEngine.Framework.", post is "OLD\lib\a.dll" and
                                // postNugetVersion is "\lib\a.dll", which gives
                                // "..\packages\WaveEngine.Framework.NEW\lib\a.dll".
                                int startIndex = path.IndexOf(attribute.Value) + attribute.Value.Length + 1;
                                string pre = path.Substring(0, startIndex);

                                string post = path.Substring(startIndex);
                                string postNugetVersion = post.Substring(post.IndexOf("\\"));

                                if (string.IsNullOrEmpty(currentSubVersion))
                                {
                                    // Only the first old version found is recorded, and it drives
                                    // the text-wide replacement after the save.
                                    currentSubVersion = post.Substring(0, post.IndexOf("\\"));
                                }

                                var xmlStr = string.Format("{0}{1}{2}", pre, newWaveVersion, postNugetVersion);
                                subnode.InnerText = xmlStr;
                            }
                        }

                        foreach (var nodeToRemove in nodesToRemove)
                        {
                            node.RemoveChild(nodeToRemove);
                        }
                    }
                }
            }

            foreach (var nodeToRemove in nodesToRemovePostRun)
            {
                nodeToRemove.ParentNode.RemoveChild(nodeToRemove);
            }

            document.Save(file.FullName);

            // A plain text replace catches every other mention of the old version, such as package
            // paths in imports, that the reference loop did not touch.
            if (!string.IsNullOrEmpty(currentSubVersion))
            {
                string csprojFileContent = File.ReadAllText(file.FullName);
                csprojFileContent = csprojFileContent.Replace(currentSubVersion, newWaveVersion);
                File.WriteAllText(file.FullName, csprojFileContent);
            }
        }


        /// <summary>
        /// Sets every element under a top-level node whose name contains WaveVersion to the new
        /// version; other version fields are left as they were.
        /// </summary>
        protected void UpgradeWEPROJFile(FileInfo file, string newWaveVersion)
        {
            if (file == null || string.IsNullOrEmpty(file.FullName))
                return;

            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(file.FullName);

            foreach (XmlNode node in document.ChildNodes)
            {
                foreach (XmlNode subnode in node.ChildNodes)
                {
                    if (subnode.Name.Contains("WaveVersion"))
                    {
                        subnode.InnerText = newWaveVersion;
                    }
                }
            }

            document.Save(file.FullName);
        }

        /// <summary>
        /// Returns the full version string of the highest WaveEngine package whose major and minor
        /// match the given version. It returns null when none match or when the query or sort
        /// throws.
        /// </summary>
        protected string GetNugetPackageVersions(string repositoryUrl, Version version)
        {
            var repository = PackageRepositoryFactory.Default.CreateRepository(repositoryUrl);
            string package = "WaveEngine";

            try
            {
                List<IPackage> packages = repository.FindPackagesById(package).ToList();
                // Sorting ascending and then reversing the filtered list puts the highest matching
                // version at index 0.
                packages.Sort(new PackageComparer());

                List<string> newVersions = new List<string>();

                foreach (var p in packages)
                {
                    Version v = p.Version.Version;
                    if (v.Major == version.Major && v.Minor == version.Minor)
                    {
                        newVersions.Add(p.Version.ToString());
                    }
                }

                newVersions.Reverse();
                return newVersions.Count > 0 ? newVersions[0] : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// XElement.SetElementValue adds the child when it is missing, updates it when present and
        /// removes it when value is null.
        /// </summary>
        protected void SetElementValue(XElement container, string elementName, string xmlns, object value)
        {
            container.SetElementValue(XName.Get(elementName, xmlns), value);
        }

        /// <summary>
        /// Returns the first matching child element, or null when none exists.
        /// </summary>
        protected XElement GetNode(XElement parent, string namespaceName, string nodeName)
        {
            var node = parent.Elements(XName.Get(nodeName, namespaceName)).FirstOrDefault();
            return node;
        }

        /// <summary>
        /// Returns the element's full XML, its own tags included. When the element is missing it
        /// returns defaultValue if that is non-empty, and otherwise an empty string, never null.
        /// </summary>
        protected string GetNodeAsString(XElement parent, string namespaceName, string nodeName, string defaultValue = null)
        {
            var xElement = parent.Elements(XName.Get(nodeName, namespaceName)).FirstOrDefault();
            if( xElement != null)
            {
                return xElement.ToString();
            }

            if( !String.IsNullOrEmpty(defaultValue))
            {
                return defaultValue;
            }
            return string.Empty;
        }
        
        /// <summary>
        /// First throws when no child matches. Value joins all descendant text of the element.
        /// </summary>
        protected string GetNodeValue(XElement parent, string namespaceName, string nodeName)
        {
            var node = parent.Elements(XName.Get(nodeName, namespaceName)).First();
            return node.Value;
        }

        protected string GetAttributeValue(XElement parent, string namespaceName, string attributeName)
        {
            // Returns null when the attribute is missing.
            var attributeValue = parent.Attribute( XName.Get(attributeName,namespaceName))?.Value;
            return attributeValue;
        }


        /// <summary>
        /// Applies each pair in list order, replacing every occurrence of Item1. Text inserted by
        /// an earlier pair is searched by the later pairs too.
        /// </summary>
        protected string ReplaceTemplateValues(string templateText, List<Tuple<string, string>> replaceValues)
        {
            var code = templateText;
            foreach (var replaceValue in replaceValues)
            {
                code = code.Replace(replaceValue.Item1, replaceValue.Item2);
            }
            return code;
           
        }
        #endregion
    }

    /// <summary>
    /// Orders packages ascending by version; GetNugetPackageVersions relies on this order before
    /// reversing.
    /// </summary>
    class PackageComparer : IComparer<IPackage>
    {
        public int Compare(IPackage x, IPackage y)
        {
            return x.Version.CompareTo(y.Version);
        }
    }
}
