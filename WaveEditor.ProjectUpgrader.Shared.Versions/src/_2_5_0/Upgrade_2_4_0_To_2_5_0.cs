/*
 * Upgrades a project from the 2.4.0 layout to 2.5.0 by editing its files in place. ReadInFormat
 * must run first: it stores the .weproj path, resolves the content folder named there, and
 * collects the project, package, material, scene and prefab files that WriteOutFormat later
 * rewrites. Project files get the new engine version and a WaveEngine.Bullet reference. Materials,
 * scenes and prefabs get string replacements that turn layer type names into numeric layer ids,
 * and scenes and prefabs are then walked as XML entity trees whose components are reshaped. Each
 * collected file is converted in its own try block, so one failure is printed and the rest still
 * run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Newtonsoft.Json;
using WaveEditor.ProjectUpgrader.Shared.Versions._2_4_0;
using static WaveEditor.ProjectUpgrader.Shared.Versions._2_4_0.Structures;

namespace WaveEditor.ProjectUpgrader.Shared.Versions._2_5_0
{

    public class Upgrade_2_4_0_To_2_5_0 : WaveEditor.ProjectUpgrader.Versions.UpgradeStrategyBase
    {
        private const string CSPROJ = ".csproj";
        private const string NUGET_CONF_FILE = "packages.config";
        private const string PROJECT_CONF_FILE = "project.json";
        public const string WEPROJ = ".weproj";
        private const string WSCENE = ".wscene";
        private const string WMAT = ".wmat";
        private const string TemplateHintPath = @"..\..\packages\WaveEngine.Bullet.{0}\lib\{1}\WaveEngine.Bullet.dll";
        /// <summary>
        /// Same placeholders as TemplateHintPath, but pointing at the package's build .targets
        /// file, which becomes the Project attribute of an MSBuild Import.
        /// </summary>
        private const string bulletProject = @"..\..\packages\WaveEngine.Bullet.{0}\build\{1}\WaveEngine.Bullet.targets";
        /// <summary>
        /// Wraps the formatted targets path so that MSBuild imports it only when the file exists on
        /// disk.
        /// </summary>
        private const string bulletCondition = @"Exists('{0}')";
        /// <summary>
        /// Platform folders that also get the Bullet .targets Import; any other detected platform
        /// gets only the Reference element.
        /// </summary>
        private static readonly string[] bulletTargets = new string[]
        {
            "Mono",
            "MonoAndroid",
            "uap10.0",
            "Xamarin.iOS",
            "Xamarin.Mac"
        };

        /// <summary>
        /// Set by ReadInFormat and reused by WriteOutFormat, which loads and saves the same .weproj
        /// file.
        /// </summary>
        private string projectWeprojPath;
        /// <summary>
        /// Ends up holding only the materials under the content folder, because ReadInFormat
        /// overwrites the project-wide list.
        /// </summary>
        private List<FileInfo> wmatFiles;
        /// <summary>
        /// Holds .csproj, packages.config and project.json files from anywhere below the project
        /// folder, each handled by its own branch in WriteOutFormat.
        /// </summary>
        private List<FileInfo> otherFiles;
        private List<FileInfo> sceneFiles;
        private List<FileInfo> prefabFiles;
        private List<SceneInfo> sceneCollection;
        /// <summary>
        /// Namespaces used to find elements by local name. baseXmlns is the XML Schema instance
        /// namespace, which holds the type and replace attributes read in ProcessEntity and
        /// ProcessComponent.
        /// </summary>
        private static readonly XNamespace frameworkXmlns = "WaveEngine.Framework";
        private static readonly XNamespace modelsXmlns = "WaveEngine.Framework.Models";
        private static readonly XNamespace baseXmlns = "http://www.w3.org/2001/XMLSchema-instance";
        private static readonly XNamespace physics3DXmlns = "WaveEngine.Framework.Physics3D";

        public Upgrade_2_4_0_To_2_5_0()
        {
            this.sceneCollection = new List<SceneInfo>();

            var packageVersion = this.GetNugetPackageVersions(NUGET_REPOSITORY, new System.Version(2, 5, 0, 0));
            if (string.IsNullOrEmpty(packageVersion))
            {
                this.OutVersion = "2.5.0.39";
            }
            else
            {
                this.OutVersion = packageVersion;
            }

            this.Notes = "This version introduces some changes in code that are explained in the next link:\n https://docs.example/upgrade-2-4-1-to-2-5-0/";

            this.Mandatory = true;
        }

        /// <summary>
        /// Only gathers paths and file lists and changes nothing on disk. It throws when the path
        /// is null or empty, or when the content folder does not exist.
        /// </summary>
        public override void ReadInFormat(string projectWeprojPath)
        {
            if (string.IsNullOrEmpty(projectWeprojPath))
            {
                throw new Exception("project path empty or null");
            }

            this.projectWeprojPath = projectWeprojPath;
            var projectFolderPath = Path.GetDirectoryName(this.projectWeprojPath);

            //Read the target XContentFolder
            var weprojDoc = XDocument.Load(projectWeprojPath);
            // ResourcesPath is read from the root element in the models namespace and is resolved
            // relative to the folder that holds the .weproj.
            var contentPath = this.GetNodeValue(weprojDoc.Root, modelsXmlns.NamespaceName, "ResourcesPath");

            //Read in the files in whole project
            var projectFiles = new DirectoryInfo(projectFolderPath);
            // The extension comparison is case-sensitive, so a file ending in ".CSPROJ" is not
            // collected, while packages.config and project.json must match by exact name.
            this.otherFiles = projectFiles.GetFiles("*.*", SearchOption.AllDirectories).Where(f => f.Extension == CSPROJ || f.Name == NUGET_CONF_FILE || f.Name == PROJECT_CONF_FILE).ToList();
            this.wmatFiles = projectFiles.GetFiles($"*{WMAT}", SearchOption.AllDirectories).ToList();
            this.sceneFiles = projectFiles.GetFiles($"*{WSCENE}", SearchOption.AllDirectories).ToList();
            this.prefabFiles = projectFiles.GetFiles("*.wpref", SearchOption.AllDirectories).ToList();

            //Read in all files in target folder
            var finalPath = Path.Combine(projectFolderPath, contentPath);

            if (!Directory.Exists(finalPath))
                throw new Exception("Content path doen't exists");
            var contentFiles = new DirectoryInfo(finalPath);
            if (contentFiles == null)
                throw new Exception("Is not possible to read Content folder");

            // This replaces the project-wide list built a few lines above, so material files
            // outside the content folder are left untouched.
            this.wmatFiles = contentFiles.GetFiles($"*{WMAT}", SearchOption.AllDirectories).ToList();

            var launchersDir = new DirectoryInfo(Path.Combine(projectFolderPath, "Launchers"));
        }

        /// <summary>
        /// Writes in a fixed order: the .weproj version fields, then project and package files,
        /// then materials, scenes and prefabs. Unlike the later loops, a failure in the .weproj
        /// step escapes this method before any other file is touched.
        /// </summary>
        public override void WriteOutFormat()
        {
            var xml = new XmlDocument();
            xml.Load(this.projectWeprojPath);
            // Visits only the children of each top-level document node. A Version element nested
            // any deeper is therefore not updated.
            foreach (XmlNode item in xml.ChildNodes)
            {
                foreach (XmlNode node in item.ChildNodes)
                {
                    if (node.Name == "Version")
                    {
                        // The four child nodes are set by position to 0, 2, 5, 0; a Version node
                        // with fewer than four children throws here.
                        node.ChildNodes[0].InnerText = "0";
                        node.ChildNodes[1].InnerText = "2";
                        node.ChildNodes[2].InnerText = "5";
                        node.ChildNodes[3].InnerText = "0";
                    }

                    // Matches any node whose name contains "WaveVersion", not only an exact name,
                    // and replaces its whole inner text with OutVersion.
                    if (node.Name.Contains("WaveVersion"))
                    {
                        node.InnerText = this.OutVersion;
                    }
                }
            }

            xml.Save(this.projectWeprojPath);

            //Write in all other project files
            foreach (var file in this.otherFiles)
            {
                try
                {
                    if (file.Extension == CSPROJ)
                    {
                        // AddBulletCSPROJFile reloads the file from disk, so it works on whatever
                        // the upgrade call has just left there.
                        UpgradeCSPROJFile(file, OutVersion);
                        AddBulletCSPROJFile(file);
                    }
                    else if (file.Name == NUGET_CONF_FILE)
                    {
                        UpgradeNugetConfigFile(file, OutVersion);
                        // The Bullet package copies its version and targetFramework from the first
                        // WaveEngine package entry as the file stands after the preceding upgrade
                        // call.
                        AddBulletConfigFile(file);
                    }
                    else if (file.Name == PROJECT_CONF_FILE)
                    {
                        // project.json files get only the version upgrade, with no Bullet entry.
                        UpgradeProjectJsonFile(file, OutVersion);
                    }
                }
                catch (Exception ex)
                {
                    // Only the stack trace is printed, without the exception message, and the loop
                    // moves on to the next file.
                    Console.WriteLine(ex.StackTrace);
                }
            }

            //Write target folder files
            foreach (var wmatFile in this.wmatFiles)
            {
                try
                {
                    ConvertMat(wmatFile);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.StackTrace);
                }
            }

            foreach (var sceneFile in this.sceneFiles)
            {
                try
                {
                    ConvertScene(sceneFile);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.StackTrace);
                }
            }

            foreach (var prefabFile in this.prefabFiles)
            {
                try
                {
                    ConvertPrefab(prefabFile);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Finds the platform folder of an existing WaveEngine reference, then adds a
        /// WaveEngine.Bullet Reference to that ItemGroup and, for the platforms listed in
        /// bulletTargets, an Import at the end of the Project element. Every exception is
        /// swallowed, so a file that cannot be parsed is simply left unchanged.
        /// </summary>
        private void AddBulletCSPROJFile(FileInfo file)
        {
            try
            {
                var xml = new XmlDocument();
                xml.Load(file.FullName);
                // The document's last child is taken to be the Project element; ItemGroups are
                // searched only among its direct children.
                var project = xml.LastChild;
                XmlElement lastElementRefer = null;
                string wePlatformBulletStr = null;
                // The break below leaves only the inner loop, so later ItemGroups are still
                // scanned, and the last ItemGroup holding a matching reference decides both the
                // platform and where the new Reference goes.
                foreach (var prjChild in project.ChildNodes)
                {
                    if (prjChild is XmlElement)
                    {
                        var prjChildElement = prjChild as XmlElement;
                        if (prjChildElement.Name == "ItemGroup")
                        {
                            foreach (var item in prjChildElement.ChildNodes)
                            {
                                if (item is XmlElement)
                                {
                                    var element = item as XmlElement;
                                    if (element.Name == "Reference" && element.HasAttribute("Include") && element.Attributes["Include"].Value.Contains("WaveEngine"))
                                    {
                                        var include = element.Attributes["Include"].Value;

                                        var hintPathNodes = element.GetElementsByTagName("HintPath");
                                        // References with no HintPath, or with more than one, are
                                        // skipped.
                                        if (hintPathNodes.Count == 1)
                                        {
                                            var hintPathNode = hintPathNodes[0];
                                            if (hintPathNode is XmlElement)
                                            {
                                                var hintPath = (hintPathNode as XmlElement).InnerText;
                                                // Example: with include "WaveEngine.Framework" and
                                                // hint path
                                                // ..\..\packages\WaveEngine.Framework.2.4.0\lib\MonoAndroid\WaveEngine.Framework.dll,
                                                // the last match is the file name, the index before
                                                // it is the backslash, the prefix ends in
                                                // \MonoAndroid, and the platform is "MonoAndroid".
                                                // If the include text is not found, the result is -2
                                                // and the reference is skipped.
                                                var lastIndexInclude = hintPath.LastIndexOf(include) - 1;
                                                if (lastIndexInclude > 0)
                                                {
                                                    hintPath = hintPath.Substring(0, lastIndexInclude);
                                                    wePlatformBulletStr = hintPath.Split('\\').Last();
                                                    lastElementRefer = prjChildElement;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //ya tenemos la plataforma, ahora hay que insertar el codigo correspondiente
                if (wePlatformBulletStr != null)
                {
                    string wePlatformBullet = wePlatformBulletStr;
                    // The new elements are created in the MSBuild namespace so that they match the
                    // project's default namespace.
                    const string defaultXmlns = "http://schemas.microsoft.com/developer/msbuild/2003";

                    var referenceElement = xml.CreateElement("Reference", defaultXmlns);
                    referenceElement.SetAttribute("Include", "WaveEngine.Bullet");

                    var hintPathElement = xml.CreateElement("HintPath", defaultXmlns);
                    var hintPathValue = string.Format(TemplateHintPath, OutVersion, wePlatformBullet);
                    var hintPathText = xml.CreateTextNode(hintPathValue);
                    hintPathElement.AppendChild(hintPathText);

                    referenceElement.AppendChild(hintPathElement);
                    lastElementRefer.AppendChild(referenceElement);

                    if (bulletTargets.Contains(wePlatformBullet))
                    {
                        var importElement = xml.CreateElement("Import", defaultXmlns);
                        var importProjectValue = string.Format(bulletProject, OutVersion, wePlatformBullet);
                        var importConditionValue = string.Format(bulletCondition, importProjectValue);
                        importElement.SetAttribute("Project", importProjectValue);
                        importElement.SetAttribute("Condition", importConditionValue);
                        project.AppendChild(importElement);
                    }

                    // The file is saved only when a platform was found; otherwise it stays exactly
                    // as it was read.
                    xml.Save(file.FullName);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies the version and targetFramework of the first package whose id starts with
        /// "WaveEngine" into a new WaveEngine.Bullet entry appended to the last top-level node.
        /// Exceptions are not caught here and reach the try block in WriteOutFormat, and when no
        /// WaveEngine package exists the file is not saved.
        /// </summary>
        private void AddBulletConfigFile(FileInfo file)
        {
            var xml = new XmlDocument();
            xml.Load(file.FullName);
            string version = null;
            string targetFramework = null;
            bool isWavePackage = false;
            var packagesNode = xml.LastChild;
            foreach (XmlNode item in packagesNode.ChildNodes)
            {
                {
                    var id = item.Attributes["id"].Value;
                    if (id.StartsWith("WaveEngine"))
                    {
                        version = item.Attributes["version"].Value;
                        targetFramework = item.Attributes["targetFramework"].Value;
                        isWavePackage = true;
                        break;
                    }
                }
            }

            if (isWavePackage)
            {
                var newNode = xml.CreateElement("package");
                newNode.SetAttribute("id", "WaveEngine.Bullet");
                newNode.SetAttribute("version", version);
                newNode.SetAttribute("targetFramework", targetFramework);

                packagesNode.AppendChild(newNode);

                xml.Save(file.FullName);
            }
        }

        /// <summary>
        /// Copies an embedded resource into a new temporary file and returns that file's path,
        /// leaving deletion to the caller. The resource name is the assembly's simple name followed
        /// by ".Versions._2_4_0.SplashScreen.wpk".
        /// </summary>
        private string GetFixedSplashPath()
        {
            var result = Path.GetTempFileName();
            var assembly = this.GetType().Assembly;
            var resourceName = assembly.GetName().Name + ".Versions._2_4_0.SplashScreen.wpk";

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                var binReader = new BinaryReader(stream);
                // The whole stream is read in one call, with its length cast to int.
                var bytes = binReader.ReadBytes((int)stream.Length);

                File.WriteAllBytes(result, bytes);
            }

            return result;
        }

        /// <summary>
        /// Rewrites a material as plain text, so each replacement matches only the exact element
        /// prefixes shown (d2p1, d2p2); a file that binds other prefixes passes through unchanged.
        /// Layer type names become layerId values 0 to 5 in the order Opaque, Skybox, Alpha,
        /// Additive, GUI, Debug.
        /// </summary>
        private void ConvertMat(FileInfo file)
        {
            var oldContent = File.ReadAllText(file.FullName);

            var newContent = oldContent.Replace(
                "<d2p1:LayerTypeName>WaveEngine.Framework.Graphics.OpaqueLayer</d2p1:LayerTypeName>",
                "<d2p1:layerId>0</d2p1:layerId>");

            newContent = newContent.Replace(
                "<d2p1:LayerTypeName>WaveEngine.Framework.Graphics.SkyboxLayer</d2p1:LayerTypeName>",
                "<d2p1:layerId>1</d2p1:layerId>");

            newContent = newContent.Replace(
                "<d2p1:LayerTypeName>WaveEngine.Framework.Graphics.AlphaLayer</d2p1:LayerTypeName>",
                "<d2p1:layerId>2</d2p1:layerId>");

            newContent = newContent.Replace(
                "<d2p1:LayerTypeName>WaveEngine.Framework.Graphics.AdditiveLayer</d2p1:LayerTypeName>",
                "<d2p1:layerId>3</d2p1:layerId>");

            newContent = newContent.Replace(
                "<d2p1:LayerTypeName>WaveEngine.Framework.Graphics.GUILayer</d2p1:LayerTypeName>",
                "<d2p1:layerId>4</d2p1:layerId>");

            newContent = newContent.Replace(
                "<d2p1:LayerTypeName>WaveEngine.Framework.Graphics.DebugLayer</d2p1:LayerTypeName>",
                "<d2p1:layerId>5</d2p1:layerId>");

            newContent = newContent.Replace("d2p2:ambientPath", "d2p2:environmentPath");

            newContent = newContent.Replace("d2p2:TexcoordOffset", "d2p2:TexcoordOffset1");
            newContent = newContent.Replace("d2p2:diffusePath", "d2p2:diffuse1Path");

            // Only standard materials are reparsed as XML. The second child node of the document's
            // first node has its children re-appended in order of qualified Name, so a renamed
            // element such as d2p2:diffuse1Path moves ahead of d2p2:environmentPath.
            if (newContent.Contains("i:type=\"d2p2:StandardMaterial\""))
            {
                var doc = new XmlDocument();
                doc.LoadXml(newContent);
                var node = doc.FirstChild.ChildNodes.Item(1);

                // The sorted array is built before any move. Removing each node and appending it
                // to the end then leaves the children in exactly the sorted order.
                var orderedChild = node.ChildNodes.OfType<XmlNode>().OrderBy(n => n.Name).ToArray();

                foreach (XmlNode external in orderedChild)
                {
                    node.RemoveChild(external);
                    node.AppendChild(external);
                }

                doc.Save(file.FullName);
            }
            else
            {
                // Materials that are not standard materials are saved as the replaced text without
                // being parsed.
                File.WriteAllText(file.FullName, newContent);
            }
        }

        /// <summary>
        /// Works in two passes: string replacements are written to disk first, because the XML pass
        /// reloads the file from disk, and then every top-level entity under Entities is processed
        /// and the document is saved again.
        /// </summary>
        private void ConvertScene(FileInfo file)
        {
            var oldContent = File.ReadAllText(file.FullName);

            var newContent = oldContent.Replace(
                "<LayerTypeName xmlns=\"WaveEngine.Framework.Graphics\">WaveEngine.Framework.Graphics.OpaqueLayer,WaveEngine.Framework</LayerTypeName>",
                "<layerId xmlns=\"WaveEngine.Framework.Graphics\">0</layerId>");

            newContent = newContent.Replace(
                "<LayerTypeName xmlns=\"WaveEngine.Framework.Graphics\">WaveEngine.Framework.Graphics.SkyboxLayer,WaveEngine.Framework</LayerTypeName>",
                "<layerId xmlns=\"WaveEngine.Framework.Graphics\">1</layerId>");

            newContent = newContent.Replace(
                "<LayerTypeName xmlns=\"WaveEngine.Framework.Graphics\">WaveEngine.Framework.Graphics.AlphaLayer,WaveEngine.Framework</LayerTypeName>",
                "<layerId xmlns=\"WaveEngine.Framework.Graphics\">2</layerId>");

            newContent = newContent.Replace(
                "<LayerTypeName xmlns=\"WaveEngine.Framework.Graphics\">WaveEngine.Framework.Graphics.AdditiveLayer,WaveEngine.Framework</LayerTypeName>",
                "<layerId xmlns=\"WaveEngine.Framework.Graphics\">3</layerId>");

            newContent = newContent.Replace(
                "<LayerTypeName xmlns=\"WaveEngine.Framework.Graphics\">WaveEngine.Framework.Graphics.GUILayer,WaveEngine.Framework</LayerTypeName>",
                "<layerId xmlns=\"WaveEngine.Framework.Graphics\">4</layerId>");

            newContent = newContent.Replace(
                "<LayerTypeName xmlns=\"WaveEngine.Framework.Graphics\">WaveEngine.Framework.Graphics.DebugLayer,WaveEngine.Framework</LayerTypeName>",
                "<layerId xmlns=\"WaveEngine.Framework.Graphics\">5</layerId>");

            // Requiring the closing quote and bracket keeps ":Model\">" from matching
            // ":ModelRenderer\">". The added i:replace="true" marker is what the FileMesh and
            // MaterialComponent branches of ProcessComponent look for before reshaping a
            // component, and those branches remove the marker again.
            newContent = newContent.Replace(":Model\">", ":FileMesh\" i:replace=\"true\">");
            newContent = newContent.Replace(":ModelRenderer\">", ":MeshRenderer\">");
            newContent = newContent.Replace(":SkinnedModelRenderer\">", ":MeshRenderer\">");
            newContent = newContent.Replace(":MaterialsMap\">", ":MaterialComponent\" i:replace=\"true\">");

            File.WriteAllText(file.FullName, newContent);

            var doc = XDocument.Load(file.FullName);

            // Entities
            var entitiesNode = this.GetNode(doc.Root, modelsXmlns.NamespaceName, "Entities");
            foreach (var subNode in entitiesNode.Elements())
            {
                if (subNode is XElement)
                {
                    this.ProcessEntity(subNode as XElement);
                }
            }

            doc.Save(file.FullName);
        }

        /// <summary>
        /// Applies the same text replacements as ConvertScene. It then processes the single root
        /// entity found under an EntityModel element in the Assets namespace, rather than an
        /// Entities list.
        /// </summary>
        private void ConvertPrefab(FileInfo file)
        {
            var oldContent = File.ReadAllText(file.FullName);

            var newContent = oldContent.Replace(
                "<LayerTypeName xmlns=\"WaveEngine.Framework.Graphics\">WaveEngine.Framework.Graphics.OpaqueLayer,WaveEngine.Framework</LayerTypeName>",
                "<layerId xmlns=\"WaveEngine.Framework.Graphics\">0</layerId>");

            newContent = newContent.Replace(
                "<LayerTypeName xmlns=\"WaveEngine.Framework.Graphics\">WaveEngine.Framework.Graphics.SkyboxLayer,WaveEngine.Framework</LayerTypeName>",
                "<layerId xmlns=\"WaveEngine.Framework.Graphics\">1</layerId>");

            newContent = newContent.Replace(
                "<LayerTypeName xmlns=\"WaveEngine.Framework.Graphics\">WaveEngine.Framework.Graphics.AlphaLayer,WaveEngine.Framework</LayerTypeName>",
                "<layerId xmlns=\"WaveEngine.Framework.Graphics\">2</layerId>");

            newContent = newContent.Replace(
                "<LayerTypeName xmlns=\"WaveEngine.Framework.Graphics\">WaveEngine.Framework.Graphics.AdditiveLayer,WaveEngine.Framework</LayerTypeName>",
                "<layerId xmlns=\"WaveEngine.Framework.Graphics\">3</layerId>");

            newContent = newContent.Replace(
                "<LayerTypeName xmlns=\"WaveEngine.Framework.Graphics\">WaveEngine.Framework.Graphics.GUILayer,WaveEngine.Framework</LayerTypeName>",
                "<layerId xmlns=\"WaveEngine.Framework.Graphics\">4</layerId>");

            newContent = newContent.Replace(
                "<LayerTypeName xmlns=\"WaveEngine.Framework.Graphics\">WaveEngine.Framework.Graphics.DebugLayer,WaveEngine.Framework</LayerTypeName>",
                "<layerId xmlns=\"WaveEngine.Framework.Graphics\">5</layerId>");

            newContent = newContent.Replace(":Model\">", ":FileMesh\" i:replace=\"true\">");
            newContent = newContent.Replace(":ModelRenderer\">", ":MeshRenderer\">");
            newContent = newContent.Replace(":SkinnedModelRenderer\">", ":MeshRenderer\">");
            newContent = newContent.Replace(":MaterialsMap\">", ":MaterialComponent\" i:replace=\"true\">");

            File.WriteAllText(file.FullName, newContent);

            var doc = XDocument.Load(file.FullName);
            var entityNode = this.GetNode(doc.Root, "WaveEngine.Framework.Models.Assets", "EntityModel");
            this.ProcessEntity(entityNode);
            doc.Save(file.FullName);
        }

        /// <summary>
        /// Recurses through an entity tree. Entities with no type attribute, or an EntityModel
        /// type, have their SerializeComponents processed; prefab instances have their
        /// AdditionalComponents and modifiedProperties processed instead. SerializeChildrens is
        /// then walked for every entity type.
        /// </summary>
        private void ProcessEntity(XElement entityNode)
        {
            const string entitiesNamespace = "WaveEngine.Framework.Models.Entities";

            var entityType = this.GetAttributeValue(entityNode, baseXmlns.NamespaceName, "type");

            if (entityType == null || entityType.Contains("EntityModel"))
            {
                var componentsNode = this.GetNode(entityNode, entitiesNamespace, "SerializeComponents");
                if (componentsNode.HasElements)
                {
                    // The list is copied first because ProcessComponent can remove a component
                    // from its parent, which would disturb a live enumeration.
                    foreach (var component in componentsNode.Elements().ToList())
                    {
                        this.ProcessComponent(component);
                    }
                }
            }
            else if (entityType.Contains("PrefabInstanceModel"))
            {
                var componentsNode = this.GetNode(entityNode, entitiesNamespace, "AdditionalComponents");
                if (componentsNode.HasElements)
                {
                    foreach (var component in componentsNode.Elements().ToList())
                    {
                        this.ProcessComponent(component);
                    }
                }

                var modifiedPropertiesNode = this.GetNode(entityNode, entitiesNamespace, "modifiedProperties");
                if (modifiedPropertiesNode.HasElements)
                {
                    foreach (var modification in modifiedPropertiesNode.Elements())
                    {
                        this.ProcessModifiedProperty(modification);
                    }
                }
            }

            var childrensNode = this.GetNode(entityNode, entitiesNamespace, "SerializeChildrens");
            if (childrensNode.HasElements)
            {
                foreach (var children in childrensNode.Elements())
                {
                    if (children is XElement)
                    {
                        this.ProcessEntity(children as XElement);
                    }
                }
            }
        }

        private void ProcessModifiedProperty(XElement modifiedProperty)
        {
        }

        /// <summary>
        /// Chooses a rewrite from the text after the last colon of the component's type attribute,
        /// for example "d4p1:RigidBody3D" gives "RigidBody3D". The branches are tested top to
        /// bottom with Contains or equality, and a type that matches none is left as it is.
        /// </summary>
        private void ProcessComponent(XElement componentNode)
        {
            const string componentsNamespaceV2_5 = "http://schemas.datacontract.org/2004/07/WaveEngine.Components.Graphics3D";
            XName xname;

            var typeName = this.GetAttributeValue(componentNode, baseXmlns.NamespaceName, "type").Split(':').Last();

            if (typeName.Contains("RigidBody3D"))
            {
                var isKinematic = false;
                // A missing or unparsable IsKinematic value leaves isKinematic false, so the body
                // becomes Dynamic; "true" or "True" gives Kinematic.
                bool.TryParse(this.GetNode(componentNode, physics3DXmlns.NamespaceName, "IsKinematic")?.Value, out isKinematic);

                // RemoveNodes clears child content but keeps the element's attributes, so the
                // component's type survives with only the new PhysicBodyType child.
                componentNode.RemoveNodes();

                var newNode = new XElement(XName.Get("PhysicBodyType", physics3DXmlns.NamespaceName));
                newNode.Value = isKinematic ? "Kinematic" : "Dynamic";

                componentNode.Add(newNode);
            }
            else if (typeName.Contains("BoxCollider2D") || typeName.Contains("MeshCollider3D") || typeName.Contains("SphereCollider3D"))
            {
                // Colliders keep their element and attributes but lose every setting.
                componentNode.RemoveNodes();
            }
            else if (typeName.Contains("JointMap3D") || typeName.Contains("Animation3D"))
            {
                // These components are removed from their parent entirely, which is why
                // ProcessEntity iterates over a copied list.
                componentNode.Remove();
            }
            else if (typeName == "FileMesh")
            {
                // Only components carrying the replace marker added by the text pass are reshaped;
                // any other FileMesh is left alone.
                var replaceAttribute = componentNode.Attribute(XName.Get("replace", baseXmlns.NamespaceName));
                if (replaceAttribute != null)
                {
                    replaceAttribute.Remove();

                    // The first attribute is overwritten without checking its name; after the
                    // marker is removed, this is the attribute that gets the 2.5 namespace value.
                    componentNode.FirstAttribute.Value = componentsNamespaceV2_5;

                    // ModelType is looked up in the old namespace, so this must run before the
                    // loop below moves the children into the new namespace, where the lookup would
                    // no longer find it.
                    var modelTypeNode = this.GetNode(componentNode, "WaveEngine.Components.Graphics3D", "ModelType");
                    modelTypeNode?.Remove();

                    foreach (var node in componentNode.Elements())
                    {
                        xname = node.Name;
                        // Only the namespace changes; each child keeps its local name and value.
                        node.Name = XName.Get(xname.LocalName, componentsNamespaceV2_5);
                    }
                }
            }
            else if (typeName.Contains("ModelRenderer"))
            {
                var replaceAttribute = componentNode.Attribute(XName.Get("replace", baseXmlns.NamespaceName));
                if (replaceAttribute != null)
                {
                    componentNode.FirstAttribute.Value = componentsNamespaceV2_5;
                    replaceAttribute.Remove();

                    foreach (var node in componentNode.Elements())
                    {
                        xname = node.Name;
                        node.Name = XName.Get(xname.LocalName, componentsNamespaceV2_5);
                    }
                }
            }
            else if (typeName == "MaterialComponent")
            {
                var replaceAttribute = componentNode.Attribute(XName.Get("replace", baseXmlns.NamespaceName));
                if (replaceAttribute != null)
                {
                    componentNode.FirstAttribute.Value = componentsNamespaceV2_5;

                    // The path is read before RemoveNodes clears the children. The component then
                    // ends up with a single MaterialPath child holding that value.
                    var materialPath = this.GetNodeValue(componentNode, "WaveEngine.Components.Graphics3D", "DefaultMaterialPath");

                    componentNode.RemoveNodes();

                    var newNode = new XElement(XName.Get("MaterialPath", componentsNamespaceV2_5));
                    newNode.Value = materialPath;

                    componentNode.Add(newNode);

                    replaceAttribute.Remove();
                }
            }
        }
    }
}
