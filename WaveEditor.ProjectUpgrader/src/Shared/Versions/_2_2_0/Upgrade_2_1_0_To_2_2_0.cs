/*
 * Upgrades a project from the 2.1.0 format to the 2.2.0 format in two passes. ReadInFormat loads
 * the .weproj and finds every .csproj and packages.config under the project folder. It also parses
 * every .wscene under the resources folder into SceneData trees, which it keeps in
 * sceneCollection. WriteOutFormat then rewrites the .weproj version fields, updates package
 * references through the base-class helpers, and rebuilds each .wscene from text templates by
 * placeholder replacement. WriteOutFormat uses the lists that ReadInFormat fills, so the two must
 * run in that order, as UpgradeStrategyBase.Upgrade runs them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using WaveEditor.ProjectUpgrader.Versions;
using WaveEditor.ProjectUpgrader.Versions._2_1_0;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml;

namespace WaveEditor.ProjectUpgrader.Shared.Versions._2_2_0
{
    #region Structures
    /// <summary>
    /// Holds the values read from 2.1.0 files and later written into 2.2.0 templates. Inside this
    /// namespace the name Structures binds to this class, not to the 2.1.0 class brought in by the
    /// using directive.
    /// </summary>
    public class Structures
    {
        /// <summary>
        /// ReadInFormat fills only resourcePath, the resources folder relative to the project
        /// folder; id and waveVersion stay null.
        /// </summary>
        public struct WeprojData
        {
            public string id;
            public string resourcePath;
            public string waveVersion;
        }

        /// <summary>
        /// Pairs a scene file with its parsed contents so that WriteSceneFiles overwrites the same
        /// file the data was read from.
        /// </summary>
        public struct SceneInfo
        {
            public FileInfo wscene;
            public SceneData data;
        }

        public struct SceneData
        {
            public string id;
            public List<EntityData> entities;
            /// <summary>
            /// Holds the whole serialized Settings element, tags included, which is copied
            /// unchanged into the new scene; it is an empty string when the element is missing.
            /// </summary>
            public string settingsNode;
        }

        /// <summary>
        /// One entity in the scene tree; children nests to any depth. Every string is the text
        /// value of the matching element, except componentsNode, which keeps the whole
        /// SerializeComponents element as XML.
        /// </summary>
        public struct EntityData
        {
            public string isStatic;
            public string isVisible;
            public string name;
            public List<EntityData> children;
            public string componentsNode;
            public string tag;
        }
    }
    #endregion

    public class Upgrade_2_1_0_To_2_2_0 : UpgradeStrategyBase
    {
        /// <summary>
        /// These are compared with ordinal string equality against FileInfo.Extension and
        /// FileInfo.Name, so letter case must match exactly.
        /// </summary>
        private static string CSPROJ = ".csproj";
        private static string NUGET_CONF_FILE = "packages.config";
        private static string WSCENE = ".wscene";
        /// <summary>
        /// Relative path, so the template files are looked up under the process's current
        /// directory, not under the project.
        /// </summary>
        private static string TemplatesFolder = "UpgradeTemplates/_2_2_0";

        /// <summary>
        /// Tokens inside the scene and entity template files; each is swapped for its value by
        /// plain text replacement, not by XML editing.
        /// </summary>
        private static string safeId = "$id$";
        private static string safeEntities = "$entities$";
        private static string safeSettings = "$settings$";
        private static string safeChildren = "$children$";
        private static string safeIsStatic = "$isstatic$";
        private static string safeIsVisible = "$isvisible$";
        private static string safeName = "$name$";
        private static string safeTag = "$tag$";
        private static string safeComponents = "$components$";

        private string projectWeprojPath;
        private string projectFolderPath;
        private string projectName;

        /// <summary>
        /// ReadInFormat fills this with one entry per .wscene found, and WriteOutFormat overwrites
        /// each entry's file.
        /// </summary>
        public List<Structures.SceneInfo> sceneCollection;

        /// <summary>
        /// Both lists are rebuilt on every ReadInFormat call; otherFiles holds only .csproj and
        /// packages.config files.
        /// </summary>
        private List<FileInfo> wsceneFiles;
        private List<FileInfo> otherFiles;

        /// <summary>
        /// Queries the public NuGet feed for the newest WaveEngine package with major 2 and minor
        /// 2, so each construction makes a network call.
        /// </summary>
        public Upgrade_2_1_0_To_2_2_0()
        {
            // NuGet
            var newNugetVersion = GetNugetPackageVersions(
                                        UpgradeStrategyBase.NUGET_REPOSITORY,
                                        new Version(2, 2, 0, 0));

            // The helper returns null both when no package matches and when the query fails, so
            // either case falls back to the fixed version string.
            if (string.IsNullOrEmpty(newNugetVersion))
            {
                OutVersion = "2.2.0.26";
            }
            else
            {
                OutVersion = newNugetVersion;
            }

            Mandatory = true;
        }

        public override void ReadInFormat(string projectWeprojPath)
        {
            // Requires the full path of the .weproj file; the folder and project name are derived
            // from it.
            if (string.IsNullOrEmpty(projectWeprojPath))
            {
                throw new Exception("project path empty or null");
            }

            this.projectWeprojPath = projectWeprojPath;
            this.projectFolderPath = Path.GetDirectoryName(projectWeprojPath);
            this.projectName = Path.GetFileNameWithoutExtension(projectWeprojPath);

            XDocument xmlDoc = XDocument.Load(projectWeprojPath);
            string namespaceModels = "WaveEngine.Framework.Models";

            // Read path for wscene resources
            var weprojModel = new Structures.WeprojData();
            // GetNodeValue uses First, so a .weproj without a ResourcesPath element in the models
            // namespace throws here.
            weprojModel.resourcePath = GetNodeValue(xmlDoc.Root, namespaceModels, "ResourcesPath");

            // Find other files to update
            var projectFolderDirInfo = new DirectoryInfo(projectFolderPath);
            // The search covers the whole project tree, so .csproj and packages.config files in
            // every subfolder are upgraded too.
            var allProjectFiles = projectFolderDirInfo.GetFiles("*.*", SearchOption.AllDirectories).ToList();
            otherFiles = allProjectFiles.Where(f => f.Extension == CSPROJ
                                                 || f.Name == NUGET_CONF_FILE).ToList();

            // Find all WScene files
            var contentPath = Path.Combine(projectFolderPath, weprojModel.resourcePath);

            // If resourcePath is rooted, Path.Combine returns it unchanged and the project folder
            // is ignored.
            if (!Directory.Exists(contentPath))
            {
                throw new Exception("Content path doen't exists");
            }

            var contentDirInfo = new DirectoryInfo(contentPath);

            if (contentDirInfo == null)
            {
                throw new Exception("Is not possible to read Content folder");
            }
            
            var allContentFiles = contentDirInfo.GetFiles("*.*", SearchOption.AllDirectories).ToList();
            // Only files whose extension is exactly .wscene are parsed; all other content files
            // are left untouched.
            wsceneFiles = allContentFiles.Where(f => f.Extension == WSCENE).ToList();

            sceneCollection = new List<Structures.SceneInfo>();

            foreach (var wsceneFile in wsceneFiles)
            {
                Structures.SceneData sceneData = new Structures.SceneData();

                // Read data.
                xmlDoc = XDocument.Load(wsceneFile.FullName);

                // Find node values
                sceneData.id               = GetNodeValue(xmlDoc.Root, namespaceModels, "Id");
                // Keeps the Settings element as XML text so that WriteSceneFiles can insert it
                // verbatim.
                sceneData.settingsNode     = GetNodeAsString(xmlDoc.Root, namespaceModels, "Settings");
               
                sceneData.entities         = new List<Structures.EntityData>();
                XElement entitiesNode = GetNode(xmlDoc.Root, namespaceModels, "Entities");
                // Each direct child of Entities is one top-level entity; nested entities are
                // gathered by GetEntityData's recursion.
                foreach (var entityNode in entitiesNode.Elements())
                {
                    sceneData.entities.Add(GetEntityData(entityNode));
                }

                sceneCollection.Add(new Structures.SceneInfo()
                {
                    wscene = wsceneFile,
                    data = sceneData
                });
            }
        }
        
        /// <summary>
        /// Builds the entity tree depth first, keeping document order. IsStatic, IsVisible, Name
        /// and Tag must all exist, because GetNodeValue throws on a missing element.
        /// </summary>
        private Structures.EntityData GetEntityData(XElement entityNode)
        {
            var namespaceFramework = "WaveEngine.Framework";

            var entityData = new Structures.EntityData()
            {
                
                isStatic = GetNodeValue(entityNode, namespaceFramework, "IsStatic"),
                isVisible = GetNodeValue(entityNode, namespaceFramework, "IsVisible"),
                name = GetNodeValue(entityNode, namespaceFramework, "Name"),
                componentsNode = GetNodeAsString(entityNode, namespaceFramework, "SerializeComponents"),
                tag = GetNodeValue(entityNode, namespaceFramework, "Tag")
            };

            entityData.children = new List<Structures.EntityData>();
            // Child entities sit under SerializeChildrens in the framework namespace, and each
            // child is parsed by the same method.
            XElement childrensNode = GetNode(entityNode, namespaceFramework, "SerializeChildrens");
            if (childrensNode.HasElements)
            {
                foreach (var childNode in childrensNode.Elements())
                {
                    entityData.children.Add(GetEntityData(childNode));
                }
            }

            return entityData;
        }

        /// <summary>
        /// Writes the .weproj first, then the package reference files, and then the scene files,
        /// all from the state that ReadInFormat stored.
        /// </summary>
        public override void WriteOutFormat()
        {
            // 1. We proceed to update the .wepro file
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external resources such as DTDs are not fetched while the file is
            // loaded.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(this.projectWeprojPath);

            // Updates the main .wepro version
            foreach (XmlNode node in xmlDoc.ChildNodes)
            {
                foreach (XmlNode subnode in node.ChildNodes)
                {
                    if (subnode.Name == "Version")
                    {
                        // Overwrites the first four child nodes of Version, in order, with fixed
                        // digits, so the element must have at least four children.
                        subnode.ChildNodes[0].InnerText = "0";
                        subnode.ChildNodes[1].InnerText = "2";
                        subnode.ChildNodes[2].InnerText = "0";
                        subnode.ChildNodes[3].InnerText = "0";
                    }

                    // Contains matches any element whose name includes WaveVersion, and each such
                    // element receives OutVersion.
                    if (subnode.Name.Contains("WaveVersion"))
                    {
                        subnode.InnerText = OutVersion;
                    }
                }
            }

            // Saves the updated .wepro file
            xmlDoc.Save(this.projectWeprojPath);

            // 2. We proceed to update other files.
            // .csproj references
            foreach (var file in otherFiles)
            {
                // Each file gets its own try block, so a file that fails only prints its stack
                // trace and the remaining files are still processed.
                try
                {
                    if (file.Extension == CSPROJ)
                    {
                        UpgradeCSPROJFile(file, OutVersion);
                    }
                    else if (file.Name == NUGET_CONF_FILE)
                    {
                        UpgradeNugetConfigFile(file, OutVersion);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.StackTrace);
                }
            }
            

            foreach (var sceneInfo in sceneCollection)
            {
                // Scenes are rewritten last, after the .weproj and the reference files have been
                // saved.
                WriteSceneFiles(sceneInfo);
            }
        }

        private void WriteSceneFiles(Structures.SceneInfo sceneInfo)
        {
            // The scene template is read again for every scene and must contain the $id$,
            // $entities$ and $settings$ tokens.
            var replaceTemplateFilePath = Path.Combine(TemplatesFolder, "SceneTemplate.txt");
            var replaceTemplateText = File.ReadAllText(replaceTemplateFilePath);

            var sceneData = sceneInfo.data;
            var entitiesCode = GetEntitiesXml(sceneData.entities);


            var replaceValuesList = new List<Tuple<string, string>>()
            {
                new Tuple<string, string>(safeId, sceneData.id),
                new Tuple<string, string>(safeEntities, entitiesCode),
                new Tuple<string, string>(safeSettings, sceneData.settingsNode),
            };


            replaceTemplateText = ReplaceTemplateValues(replaceTemplateText, replaceValuesList);
            // Overwrites the original .wscene in place, and the old contents are not kept.
            File.WriteAllText(sceneInfo.wscene.FullName, replaceTemplateText);
        }


        /// <summary>
        /// Reads the entity template once and concatenates the XML of the top-level entities with
        /// no separator, starting at depth 4.
        /// </summary>
        private string GetEntitiesXml(List<Structures.EntityData> entityList)
        {
            string entityTemplateText = File.ReadAllText(Path.Combine(TemplatesFolder, "EntityTemplate.txt"));

            var entitiesCode = String.Empty;
            foreach (var entityData in entityList)
            {
                entitiesCode += GetEntityXml(entityData, entityTemplateText, 4);
            }
            return entitiesCode;
        }

        /// <summary>
        /// Renders one entity and its subtree. Depth grows by 2 per level: top-level entities get
        /// 4, their children 6 and grandchildren 8. The depth only changes the namespace prefix
        /// number written into the components XML.
        /// </summary>
        private string GetEntityXml(Structures.EntityData entityData, string entityTemplate, int depth)
        {
            string code = string.Copy(entityTemplate);


            var childrenCode = String.Empty;
            foreach (var child in entityData.children)
            {
                // Children are rendered first, so their finished XML can be inserted at the
                // $children$ token.
                childrenCode += GetEntityXml(child, entityTemplate, depth+2);
            }

            var componentsCode = entityData.componentsNode;
            // Renames the d2p1 prefix in the components XML for this depth. For example, at depth
            // 6, "d2p1:Component" becomes "d6p1:Component" and the opening tag declares
            // xmlns:d6p1. Each pair replaces every occurrence of its text.
            var componentValuesToReplace = new List<Tuple<string, string>>()
            {
                new Tuple<string, string>("<d2p1:SerializeComponents xmlns:d2p1=\"WaveEngine.Framework\">", String.Format("<d2p1:SerializeComponents xmlns:d{0}p1=\"WaveEngine.Framework\">", depth)),
                new Tuple<string, string>("d2p1:Component",String.Format("d{0}p1:Component",depth)),
                new Tuple<string, string>("d2p1:IsVisible",String.Format("d{0}p1:IsVisible",depth))
            };
            componentsCode = ReplaceTemplateValues(componentsCode, componentValuesToReplace);

            // $children$ is replaced first, so the later pairs also search the inserted children
            // text.
            var valuesToReplace = new List<Tuple<string, string>>()
            {
                new Tuple<string, string>(safeChildren, childrenCode),
                new Tuple<string, string>(safeIsStatic, entityData.isStatic),
                new Tuple<string, string>(safeIsVisible, entityData.isVisible),
                new Tuple<string, string>(safeName, entityData.name),
                new Tuple<string, string>(safeTag, entityData.tag),
                new Tuple<string, string>(safeComponents, componentsCode)
            };

            return ReplaceTemplateValues(code, valuesToReplace);
        }
    }
}
