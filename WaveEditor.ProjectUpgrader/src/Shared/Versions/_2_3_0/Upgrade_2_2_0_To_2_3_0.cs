/*
 * Upgrades a project from the 2.2.0 format to 2.3.0 in two phases. ReadInFormat records the
 * project paths and the Mac profiles from the .weproj, gathers the project files, and loads every
 * .wscene under the content folder, rewriting old physics components in memory. WriteOutFormat
 * then stamps the new version into the .weproj, updates each .csproj, packages.config and
 * project.json, adds WaveEngine.Box2D references and packages, saves the edited scenes, and
 * rebuilds the Mac profiles through Converter_2_3_0. ReadInFormat must run first, because
 * WriteOutFormat relies on the fields it fills.
 */
namespace WaveEditor.ProjectUpgrader.Shared.Versions._2_3_0
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using WaveEditor.ProjectUpgrader.Versions;

    public class Upgrade_2_2_0_To_2_3_0 : UpgradeStrategyBase
    {
        /// <summary>
        /// XML namespaces used to find and build elements in scene and project files. Several of
        /// them share the same namespace string under different field names.
        /// </summary>
        private static readonly XNamespace frameworkXmlns = "WaveEngine.Framework";
        private static readonly XNamespace modelsXmlns = "WaveEngine.Framework.Models";
        /// <summary>
        /// The XML Schema instance namespace, which holds the "type" attributes that identify
        /// entity and component kinds in the scenes.
        /// </summary>
        private static readonly XNamespace baseXmlns = "http://www.w3.org/2001/XMLSchema-instance";
        private static readonly XNamespace physics2DXmlns = "WaveEngine.Framework.Physics2D";
        /// <summary>
        /// Namespace of the X and Y child elements inside vector values such as anchors, axes,
        /// offsets and sizes.
        /// </summary>
        private static readonly XNamespace mathXmlns = "http://schemas.datacontract.org/2004/07/WaveEngine.Common.Math";
        private static readonly XNamespace entityXmlns = "WaveEngine.Framework.Models.Entities";
        /// <summary>
        /// Used by ProcessPerPixelCollider2D to find the TexturePath and threshold elements of the
        /// old collider.
        /// </summary>
        private static readonly XNamespace physic3DXmlns = "WaveEngine.Framework.Physics3D";
        private static readonly XNamespace physic2DXmlns = "WaveEngine.Framework.Physics2D";
        private static readonly XNamespace componentXmlns = "WaveEngine.Framework";
        private static readonly XNamespace graphicsXmlns = "WaveEngine.Common.Graphics";

        /// <summary>
        /// Target platforms that also get an Import of the Box2D .targets file. Other platforms get
        /// only the assembly reference.
        /// </summary>
        private static readonly string[] box2DTargets = new string[] { "Mono", "MonoAndroid", "uap10.0", "Xamarin.iOS", "Xamarin.Mac" };

        private const string CSPROJ = ".csproj";
        private const string NUGET_CONF_FILE = "packages.config";
        private const string PROJECT_CONF_FILE = "project.json";
        public const string WEPROJ = ".weproj";
        private const string WSCENE = ".wscene";

        private const string safeId = "$id$";
        private const string safeEntities = "$entities$";
        private const string safeSettings = "$settings$";

        private const string TemplatesFolder = "UpgradeTemplates/_2_3_0";
        /// <summary>
        /// {0} is the output engine version and {1} is the target platform folder taken from an
        /// existing WaveEngine HintPath.
        /// </summary>
        private const string TemplateHintPath = "..\\..\\packages\\WaveEngine.Box2D.{0}\\lib\\{1}\\WaveEngine.Box2D.dll";
        
        /// <summary>
        /// Same placeholders as TemplateHintPath, but it points at the package's build .targets
        /// file. It is wrapped in box2DCondition so MSBuild skips the import when the file is
        /// missing.
        /// </summary>
        private const string box2DProject = "..\\..\\packages\\WaveEngine.Box2D.{0}\\build\\{1}\\WaveEngine.Box2D.targets";
        private const string box2DCondition = "Exists('{0}')";

        /// <summary>
        /// Path of the .weproj given to ReadInFormat. WriteOutFormat reopens and overwrites it, and
        /// its file name without extension serves as the project name for the Mac profiles.
        /// </summary>
        private string projectWeprojPath;
        private string projectFolderPath;
        /// <summary>
        /// .csproj, packages.config and project.json files found anywhere under the project folder.
        /// WriteOutFormat upgrades them according to their kind.
        /// </summary>
        private List<FileInfo> otherFiles;
        private List<FileInfo> wsceneFiles;
        /// <summary>
        /// Each scene file paired with its parsed document. The documents are edited in
        /// ReadInFormat and written back to the same files in WriteOutFormat.
        /// </summary>
        private List<Structures.SceneInfo> sceneCollection;

        /// <summary>
        /// ResourcesPath read from the .weproj, relative to the project folder. ProcessWeProj must
        /// set it before ReadInFormat combines it into the content folder path.
        /// </summary>
        private string resourcePath;
        /// <summary>
        /// Names of profiles whose Platform is "MacOS". The list is filled by ProcessWeProj and is
        /// empty when the project has none.
        /// </summary>
        private List<string> macProfiles;

        private Converter_2_3_0 converter;

        public Upgrade_2_2_0_To_2_3_0()
        {
            string fromNuget = GetNugetPackageVersions(NUGET_REPOSITORY, new Version(2, 3, 0, 0));

            if (string.IsNullOrEmpty(fromNuget))
            {
                this.OutVersion = "2.3.1.32";
            }
            else
            {
                this.OutVersion = fromNuget;
            }

            this.Notes = "This version introduces some changes in code that are explained in the next link:\n http://blog.example/2016/08/24/upgrade-2-2-1-to-2-3-cheatsheet/";

            this.converter = new Converter_2_3_0();

            // Marks this step as one that cannot be skipped.
            this.Mandatory = true;
        }

        /// <summary>
        /// Reads and transforms everything in memory; no file is written here. It throws when the
        /// path is null or empty, or when the content folder does not exist. Any scene that fails
        /// to load as XML stops the whole read.
        /// </summary>
        public override void ReadInFormat(string projectWeprojPath)
        {
            if (string.IsNullOrEmpty(projectWeprojPath))
            {
                throw new Exception("project path empty or null");
            }

            this.projectWeprojPath = projectWeprojPath;
            this.projectFolderPath = Path.GetDirectoryName(projectWeprojPath);
            var dir = new DirectoryInfo(this.projectFolderPath);

            // Searches all subdirectories. The comparisons are exact and case-sensitive, so
            // "App.CSPROJ" or "Packages.config" would not be picked up.
            this.otherFiles = dir
                .GetFiles("*.*", SearchOption.AllDirectories)
                .Where(f => f.Extension == CSPROJ || f.Name == NUGET_CONF_FILE || f.Name == PROJECT_CONF_FILE)
                .ToList();

            // Must run before the next line, because it sets resourcePath and macProfiles.
            this.ProcessWeProj(projectWeprojPath);

            string contentFolderPath = Path.Combine(this.projectFolderPath, this.resourcePath);

            if (!Directory.Exists(contentFolderPath))
            {
                throw new Exception("Content path doen't exists");
            }

            DirectoryInfo contentDir = new DirectoryInfo(contentFolderPath);

            if (contentDir == null)
            {
                throw new Exception("Is not possible to read Content folder");
            }

            // Only files whose extension is exactly ".wscene" count. Scenes in subfolders of the
            // content folder are included.
            this.wsceneFiles = contentDir
                .GetFiles("*.*", SearchOption.AllDirectories)
                .Where(f => f.Extension == WSCENE)
                .ToList();

            this.sceneCollection = new List<Structures.SceneInfo>();

            foreach (var file in this.wsceneFiles)
            {
                var sceneDoc = XDocument.Load(file.FullName);

                // Every direct child of the scene's Entities element is a top-level entity.
                // ProcessEntity walks the children of each one recursively.
                foreach (var entityNode in this.GetNode(sceneDoc.Root, modelsXmlns.NamespaceName, "Entities").Elements())
                {
                    if (entityNode is XElement)
                    {
                        this.ProcessEntity(entityNode as XElement);
                    }
                }

                // The document is stored after it has been edited, so WriteOutFormat saves the
                // upgraded version.
                this.sceneCollection.Add(new Structures.SceneInfo { wscene = file, sceneDoc = sceneDoc });
            }
        }

        /// <summary>
        /// Finds the settings category whose value type contains "ProfilesData", then collects the
        /// names of its MacOS profiles. Only the first such category is used, and a project without
        /// one leaves macProfiles empty.
        /// </summary>
        private void ProcessWeProj(string projectWeprojPath)
        {
            this.macProfiles = new List<string>();

            string modelsSettingsNamespace = "WaveEngine.Framework.Models.Settings";
            string arraysNamespace = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";
            string settingsNamespace = "WaveEngine.Framework.Models.Settings.Categories";

            XDocument doc = XDocument.Load(projectWeprojPath);
            // Locates the category and profile lists through the models, settings and
            // serialization-array namespaces declared above.
            this.resourcePath = this.GetNodeValue(doc.Root, modelsXmlns.NamespaceName, "ResourcesPath");

            XElement profiles = null;

            XElement settings = this.GetNode(doc.Root, modelsXmlns.NamespaceName, "Settings");
            settings = this.GetNode(settings, modelsSettingsNamespace, "Categories");

            var settingCategories = settings.Elements();

            if (settingCategories.Count() > 0)
            {
                foreach (var node in settingCategories)
                {
                    if (node is XElement)
                    {
                        XElement category = node as XElement;

                        if (category.Name.LocalName == "KeyValueOfstringanyType")
                        {
                            XElement value = this.GetNode(category, arraysNamespace, "Value");

                            // Category values carry an xsi:type attribute. A prefix on it, such as
                            // "x:ProfilesData", still matches because the check uses Contains.
                            if (this.GetAttributeValue(value, baseXmlns.NamespaceName, "type").Contains("ProfilesData"))
                            {
                                profiles = this.GetNode(value, settingsNamespace, "Profiles");
                                break;
                            }
                        }
                    }
                }
            }

            if (profiles != null)
            {
                foreach (var node in profiles.Elements())
                {
                    if (node is XElement)
                    {
                        XElement profile = node as XElement;

                        if (profile.Name.LocalName == "Profile")
                        {
                            // The platform is compared exactly, so only the value "MacOS" selects
                            // a profile.
                            if (this.GetNodeValue(profile, modelsXmlns.NamespaceName, "Platform") == "MacOS")
                            {
                                string profileName = this.GetNodeValue(profile, modelsXmlns.NamespaceName, "Name");
                                this.macProfiles.Add(profileName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the components of one entity and then recurses into its children, so every
        /// nested entity in the scene is visited. Entity models keep their components in
        /// SerializeComponents; prefab instances keep them in AdditionalComponents and also have
        /// modifiedProperties. Both kinds are descended through SerializeChildrens.
        /// </summary>
        private void ProcessEntity(XElement entityNode)
        {
            var entityNamespace = "WaveEngine.Framework.Models.Entities";

            string type = this.GetAttributeValue(entityNode, baseXmlns.NamespaceName, "type");

            // The check for "EntityModel" comes first. "PrefabInstanceModel" does not contain that
            // text, so the two branches never overlap.
            if (type.Contains("EntityModel"))
            {
                XElement components = this.GetNode(entityNode, entityNamespace, "SerializeComponents");

                if (components.HasElements)
                {
                    // ToList takes a snapshot because ProcessJointMap2D removes the current
                    // component and appends new siblings. The loop then stays stable, and the
                    // joint components it adds are not processed again.
                    foreach (var component in components.Elements().ToList())
                    {
                        this.ProcessComponent(component);
                    }
                }
            }
            else if (type.Contains("PrefabInstanceModel"))
            {
                XElement components = this.GetNode(entityNode, entityNamespace, "AdditionalComponents");

                if (components.HasElements)
                {
                    foreach (var component in components.Elements().ToList())
                    {
                        this.ProcessComponent(component);
                    }
                }

                XElement modifiedProperties = this.GetNode(entityNode, entityNamespace, "modifiedProperties");

                if (modifiedProperties.HasElements)
                {
                    foreach (var modifiedProperty in modifiedProperties.Elements())
                    {
                        this.ProcessModifiedProperty(modifiedProperty);
                    }
                }
            }

            // This runs for either entity kind, and for types matching neither branch, so children
            // are always descended into.
            XElement childrens = this.GetNode(entityNode, entityNamespace, "SerializeChildrens");

            if (childrens.HasElements)
            {
                foreach (var childNode in childrens.Elements())
                {
                    if (childNode is XElement)
                    {
                        this.ProcessEntity(childNode as XElement);
                    }
                }
            }
        }

        private void ProcessModifiedProperty(XElement modifiedProperty)
        {
        }

        /// <summary>
        /// Dispatches on substrings of the component's xsi:type. SpriteRenderer has no return, so
        /// such a type can still match the later checks. The three collider and body cases return
        /// at once, and JointMap2D is checked last.
        /// </summary>
        private void ProcessComponent(XElement componentNode)
        {
            string type = this.GetAttributeValue(componentNode, baseXmlns.NamespaceName, "type");

            // WaveEngine.Component.SpriteRenderer: remove "collider" node.
            if (type.Contains("SpriteRenderer"))
            {
                this.ProcessSpriteRenderer(componentNode);
            }

            if (type.Contains("RigidBody2D"))
            {
                this.ProcessRigidBody2D(componentNode);
                return;
            }

            if (type.Contains("RectangleCollider2D"))
            {
                this.ProcessRectangleCollider2D(componentNode);
                return;
            }

            if (type.Contains("PerPixelCollider2D"))
            {
                this.ProcessPerPixelCollider2D(componentNode);
                return;
            }

            // WaveEngine.Component: change joints
            if (type.Contains("JointMap2D"))
            {
                this.ProcessJointMap2D(componentNode);
            }
        }

        private void ProcessSpriteRenderer(XElement componentNode)
        {
            // Removes the sprite renderer's collider2D child in the graphics namespace when
            // present. The null check makes a renderer without that child a no-op.
            XElement collider2d = this.GetNode(componentNode, "WaveEngine.Framework.Graphics", "collider2D");

            if (collider2d != null)
            {
                collider2d.Remove();
            }
        }

        /// <summary>
        /// Replaces a joint map component with one standalone joint component per entry. Each new
        /// component is appended to the same components collection, after the existing ones.
        /// </summary>
        private void ProcessJointMap2D(XElement componentNode)
        {
            // The parent is captured before Remove, since after removal the component no longer
            // has one and the new joints would have nowhere to go.
            XElement parent = componentNode.Parent;

            // The first child node holds the key/value entries of the map. Each entry's Value
            // element has an xsi:type naming the joint kind.
            XElement valuesNode = componentNode.FirstNode as XElement;

            XNamespace instanceNamespace = "http://www.w3.org/2001/XMLSchema-instance";
            XNamespace arraysNamespace = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";

            componentNode.Remove();

            var values = valuesNode.Elements();

            if (valuesNode.HasElements)
            {
                foreach (var val in values)
                {
                    XElement jointValue = this.GetNode(val, arraysNamespace.NamespaceName, "Value");

                    string type = this.GetAttributeValue(jointValue, instanceNamespace.NamespaceName, "type");

                    // Strips a namespace prefix. For example, "physics2D:RevoluteJoint2D" becomes
                    // "RevoluteJoint2D", which can then be compared exactly. Unknown kinds add
                    // nothing.
                    if (type.Contains(':'))
                    {
                        type = type.Split(':').Last();
                    }

                    if (type == "FixedJoint2D")
                    {
                        parent.Add(this.UpgradeFixedJoint(jointValue));
                    }
                    else if (type == "DistanceJoint2D")
                    {
                        parent.Add(this.UpgradeDistanceJoint(jointValue));
                    }
                    else if (type == "AngleJoint2D")
                    {
                        // Angle joints have no counterpart and are dropped.
                    }
                    else if (type == "RevoluteJoint2D")
                    {
                        parent.Add(this.UpgradeRevoluteJoint(jointValue));
                    }
                    else if (type == "PrismaticJoint2D")
                    {
                        parent.Add(this.UpgradePrismaticJoint(jointValue));
                    }
                    else if (type == "FixedMouseJoint2D")
                    {
                        parent.Add(this.UpgradeFixedMouseJoint(jointValue));
                    }
                }
            }
        }

        /// <summary>
        /// Builds a DistanceJoint2D component. BreakPoint and entityPathB carry over as breakPoint
        /// and connectedEntityPath, the two local anchors become anchor and connectedAnchor, and
        /// length becomes distance.
        /// </summary>
        private XElement UpgradeDistanceJoint(XElement jointValue)
        {
            // Breakpoint
            string breakpoint = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "BreakPoint");
            string connectedEntityPath = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "entityPathB");

            XElement localAnchorA = this.GetNode(jointValue, physics2DXmlns.NamespaceName, "LocalAnchorA");
            XElement localAnchorB = this.GetNode(jointValue, physics2DXmlns.NamespaceName, "LocalAnchorB");

            string length = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "length");

            XElement joint = new XElement(XName.Get("Component", frameworkXmlns.NamespaceName));

            // Declares the physics2D prefix on the new element itself so the "physics2D:..." type
            // value resolves wherever the element ends up.
            XAttribute physics2DnameSpace = new XAttribute(XNamespace.Xmlns + "physics2D", physics2DXmlns);
            joint.Add(physics2DnameSpace);

            XAttribute type = new XAttribute(baseXmlns + "type", "physics2D:DistanceJoint2D");
            joint.Add(type);

            this.SetElementValue(joint, "breakPoint", physics2DXmlns.NamespaceName, breakpoint);
            this.SetElementValue(joint, "connectedEntityPath", physics2DXmlns.NamespaceName, connectedEntityPath);

            // The anchors are renamed before being added. LINQ to XML copies an element that
            // already has a parent when it is added, so the copy takes the new name while the X
            // and Y children are kept.
            localAnchorA.Name = XName.Get("anchor", physics2DXmlns.NamespaceName);
            localAnchorB.Name = XName.Get("connectedAnchor", physics2DXmlns.NamespaceName);

            joint.Add(localAnchorA);
            joint.Add(localAnchorB);

            this.SetElementValue(joint, "distance", physics2DXmlns.NamespaceName, length);

            return joint;
        }

        /// <summary>
        /// Builds a RevoluteJoint2D component. Unlike the distance joint, it creates fresh anchor
        /// elements from the X and Y values, and it maps limits and motor settings to enableLimits,
        /// lowerAngle, upperAngle, enableMotor, maxMotorTorque and motorSpeed.
        /// </summary>
        private XElement UpgradeRevoluteJoint(XElement jointValue)
        {
            // Breakpoint
            string breakpoint = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "BreakPoint");
            string connectedEntityPath = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "entityPathB");

            XElement localAnchorA = this.GetNode(jointValue, physics2DXmlns.NamespaceName, "LocalAnchorA");
            string localAnchorAX = this.GetNodeValue(localAnchorA, mathXmlns.NamespaceName, "X");
            string localAnchorAY = this.GetNodeValue(localAnchorA, mathXmlns.NamespaceName, "Y");

            XElement localAnchorB = this.GetNode(jointValue, physics2DXmlns.NamespaceName, "LocalAnchorB");
            string localAnchorBX = this.GetNodeValue(localAnchorB, mathXmlns.NamespaceName, "X");
            string localAnchorBY = this.GetNodeValue(localAnchorB, mathXmlns.NamespaceName, "Y");

            string motorEnabled = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "motorEnabled");
            string motorMaxTorque = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "motorMaxTorque");
            string motorSpeed = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "motorSpeed");
            string limitsEnabled = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "limitsEnabled");
            string lowerLimit = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "lowerLimit");
            string upperLimit = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "upperLimit");

            XElement joint = new XElement(XName.Get("Component", frameworkXmlns.NamespaceName));

            XAttribute physics2DnameSpace = new XAttribute(XNamespace.Xmlns + "physics2D", physics2DXmlns);
            joint.Add(physics2DnameSpace);

            XAttribute type = new XAttribute(baseXmlns + "type", "physics2D:RevoluteJoint2D");
            joint.Add(type);
            
            this.SetElementValue(joint, "breakPoint", physics2DXmlns.NamespaceName, breakpoint);
            this.SetElementValue(joint, "connectedEntityPath", physics2DXmlns.NamespaceName, connectedEntityPath);

            // Reusing the variable names, new anchor and connectedAnchor elements are built that
            // hold only X and Y in the math namespace.
            localAnchorA = new XElement(XName.Get("anchor", physics2DXmlns.NamespaceName));
            this.SetElementValue(localAnchorA, "X", mathXmlns.NamespaceName, localAnchorAX);
            this.SetElementValue(localAnchorA, "Y", mathXmlns.NamespaceName, localAnchorAY);

            localAnchorB = new XElement(XName.Get("connectedAnchor", physics2DXmlns.NamespaceName));
            this.SetElementValue(localAnchorB, "X", mathXmlns.NamespaceName, localAnchorBX);
            this.SetElementValue(localAnchorB, "Y", mathXmlns.NamespaceName, localAnchorBY);

            joint.Add(localAnchorA);
            joint.Add(localAnchorB);

            this.SetElementValue(joint, "enableLimits", physics2DXmlns.NamespaceName, limitsEnabled);
            this.SetElementValue(joint, "lowerAngle", physics2DXmlns.NamespaceName, lowerLimit);
            this.SetElementValue(joint, "upperAngle", physics2DXmlns.NamespaceName, upperLimit);
            this.SetElementValue(joint, "enableMotor", physics2DXmlns.NamespaceName, motorEnabled);
            this.SetElementValue(joint, "maxMotorTorque", physics2DXmlns.NamespaceName, motorMaxTorque);
            this.SetElementValue(joint, "motorSpeed", physics2DXmlns.NamespaceName, motorSpeed);

            return joint;
        }

        /// <summary>
        /// Builds a PrismaticJoint2D component. The old FreedomAxis vector is turned into a single
        /// axisAngle, and the source names limitEnabled and maxMotorForce map to enableLimits and
        /// maxMotorForce.
        /// </summary>
        private XElement UpgradePrismaticJoint(XElement jointValue)
        {
            // Breakpoint
            string breakpoint = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "BreakPoint");
            string connectedEntityPath = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "entityPathB");

            XElement freedomAxis = this.GetNode(jointValue, physics2DXmlns.NamespaceName, "FreedomAxis");
            // Parsed with the invariant culture, so "0.5" reads the same on any machine locale. A
            // value that is not a number throws and stops the upgrade.
            double freedomAxisX = double.Parse(this.GetNodeValue(freedomAxis, mathXmlns.NamespaceName, "X"), CultureInfo.InvariantCulture);
            double freedomAxisY = double.Parse(this.GetNodeValue(freedomAxis, mathXmlns.NamespaceName, "Y"), CultureInfo.InvariantCulture);
            
            XElement localAnchorA = this.GetNode(jointValue, physics2DXmlns.NamespaceName, "LocalAnchorA");
            XElement localAnchorB = this.GetNode(jointValue, physics2DXmlns.NamespaceName, "LocalAnchorB");

            string limitsEnabled = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "limitEnabled");
            string lowerLimit = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "lowerLimit");
            string upperLimit = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "upperLimit");

            string motorEnabled = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "motorEnabled");
            string maxMotorTorque = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "maxMotorForce");

            string motorSpeed = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "motorSpeed");

            XElement joint = new XElement(XName.Get("Component", frameworkXmlns.NamespaceName));

            XAttribute physics2DnameSpace = new XAttribute(XNamespace.Xmlns + "physics2D", physics2DXmlns);
            joint.Add(physics2DnameSpace);

            XAttribute type = new XAttribute(baseXmlns + "type", "physics2D:PrismaticJoint2D");
            joint.Add(type);

            this.SetElementValue(joint, "breakPoint", physics2DXmlns.NamespaceName, breakpoint);
            this.SetElementValue(joint, "connectedEntityPath", physics2DXmlns.NamespaceName, connectedEntityPath);

            localAnchorA.Name = XName.Get("anchor", physics2DXmlns.NamespaceName);
            localAnchorB.Name = XName.Get("connectedAnchor", physics2DXmlns.NamespaceName);

            joint.Add(localAnchorA);
            joint.Add(localAnchorB);

            // For example, axis (0, 1) gives about -1.5708 and axis (1, 0) gives 0. The result is
            // written with the invariant culture to match how the input was read.
            double angle = this.GetAngleFromVector2(freedomAxisX, freedomAxisY);
            this.SetElementValue(joint, "axisAngle", physics2DXmlns.NamespaceName, angle.ToString(CultureInfo.InvariantCulture));

            this.SetElementValue(joint, "enableLimits", physics2DXmlns.NamespaceName, limitsEnabled);
            this.SetElementValue(joint, "lowerTranslation", physics2DXmlns.NamespaceName, lowerLimit);
            this.SetElementValue(joint, "upperTranslation", physics2DXmlns.NamespaceName, upperLimit);
            this.SetElementValue(joint, "enableMotor", physics2DXmlns.NamespaceName, motorEnabled);
            this.SetElementValue(joint, "maxMotorForce", physics2DXmlns.NamespaceName, maxMotorTorque);
            this.SetElementValue(joint, "motorSpeed", physics2DXmlns.NamespaceName, motorSpeed);

            return joint;
        }

        /// <summary>
        /// Converts a direction vector to an angle in radians in the range (-π, π]. The vector is
        /// normalized first, and the angle is acos(x), negated when y is positive.
        /// </summary>
        private double GetAngleFromVector2(double x, double y)
        {
            var value = Math.Sqrt((x * x) + (y * y));

            // Vectors shorter than 0.00001, including (0, 0), have no usable direction and return
            // 0 instead of dividing by nearly zero.
            if (value < Math.Pow(10, -5))
            {
                return 0;
            }

            x /= value;
            y /= value;

            double angle;

            // y exactly 0 takes the else branch. So (1, 0) gives 0, (-1, 0) gives π, (0, -2)
            // normalized to (0, -1) gives π/2, and (0, 1) gives -π/2.
            if (y > 0.0f)
            {
                angle = -Math.Acos(x);
            }
            else
            {
                angle = Math.Acos(x);
            }

            return angle;
        }

        /// <summary>
        /// The old fixed joint becomes a WeldJoint2D. Only the break point and the connected entity
        /// path carry over.
        /// </summary>
        private XElement UpgradeFixedJoint(XElement jointValue)
        {
            string breakpoint = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "BreakPoint");
            string connectedEntityPath = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "entityPathB");

            XElement joint = new XElement(XName.Get("Component", frameworkXmlns.NamespaceName));

            XAttribute physics2DnameSpace = new XAttribute(XNamespace.Xmlns + "physics2D", physics2DXmlns);
            joint.Add(physics2DnameSpace);

            XAttribute type = new XAttribute(baseXmlns + "type", "physics2D:WeldJoint2D");
            joint.Add(type);

            this.SetElementValue(joint, "breakPoint", physics2DXmlns.NamespaceName, breakpoint);
            this.SetElementValue(joint, "connectedEntityPath", physics2DXmlns.NamespaceName, connectedEntityPath);
            
            return joint;
        }

        /// <summary>
        /// The old fixed mouse joint becomes a MouseJoint2D. The world anchor is used both as
        /// target and as anchor, and no connected entity is set.
        /// </summary>
        private XElement UpgradeFixedMouseJoint(XElement jointValue)
        {
            string breakpoint = this.GetNodeValue(jointValue, physics2DXmlns.NamespaceName, "BreakPoint");
            XElement worldAnchor = this.GetNode(jointValue, physics2DXmlns.NamespaceName, "worldAnchor");

            XElement joint = new XElement(XName.Get("Component", frameworkXmlns.NamespaceName));

            XAttribute physics2DnameSpace = new XAttribute(XNamespace.Xmlns + "physics2D", physics2DXmlns);
            joint.Add(physics2DnameSpace);

            XAttribute type = new XAttribute(baseXmlns + "type", "physics2D:MouseJoint2D");
            joint.Add(type);

            this.SetElementValue(joint, "breakPoint", physics2DXmlns.NamespaceName, breakpoint);

            worldAnchor.Name = XName.Get("target", physics2DXmlns.NamespaceName);
            // Added after renaming, so the joint gets a copy named target.
            joint.Add(worldAnchor);

            // The copy constructor makes an independent duplicate, so target and anchor are
            // separate elements with the same X and Y.
            XElement anchor = new XElement(worldAnchor);
            anchor.Name = XName.Get("anchor", physics2DXmlns.NamespaceName);
            joint.Add(anchor);
         
            return joint;
        }

        /// <summary>
        /// Resets every child of Size to "1". For example, a size of X 64 and Y 32 becomes X 1 and
        /// Y 1. The element name and any other children are untouched.
        /// </summary>
        private void ProcessRectangleCollider2D(XElement componentNode)
        {
            XElement size = this.GetNode(componentNode, "WaveEngine.Framework.Physics2D", "Size");

            foreach (var coord in size.Elements())
            {
                coord.SetValue("1");
            }
        }

        private void ProcessRigidBody2D(XElement componentNode)
        {
            // Renames EnableContinuousContact to IsBullet in the same namespace, keeping its
            // value. A missing element is not guarded here.
            XElement enableCC = this.GetNode(componentNode, "WaveEngine.Framework.Physics2D", "EnableContinuousContact");
            enableCC.Name = XName.Get("IsBullet", enableCC.Name.Namespace.NamespaceName);
        }

        /// <summary>
        /// Rewrites a per-pixel collider in place into a PolygonCollider2D component. It keeps only
        /// the debug color, texture path and threshold, and fills everything else with fixed
        /// defaults.
        /// </summary>
        private void ProcessPerPixelCollider2D(XElement componentNode)
        {
            // Renamed to the generic Component element in the framework namespace, like the joint
            // components built above.
            componentNode.Name = XName.Get("Component", componentXmlns.NamespaceName);

            XElement debugLineColor = this.GetNode(componentNode, physic2DXmlns.NamespaceName, "DebugLineColor");
            // All kept values are read before RemoveNodes and RemoveAttributes below, which wipe
            // the element's children and attributes.
            string A = this.GetNode(debugLineColor, graphicsXmlns.NamespaceName, "A").Value;
            string R = this.GetNode(debugLineColor, graphicsXmlns.NamespaceName, "R").Value;
            string G = this.GetNode(debugLineColor, graphicsXmlns.NamespaceName, "G").Value;
            string B = this.GetNode(debugLineColor, graphicsXmlns.NamespaceName, "B").Value;
            string texturePath = this.GetNode(componentNode, physic3DXmlns.NamespaceName, "TexturePath").Value;
            string threshold = this.GetNode(componentNode, physic3DXmlns.NamespaceName, "threshold").Value;

            componentNode.RemoveNodes();
            // This also drops the old xsi:type and any namespace declarations on the element,
            // which is why both are added back at the end.
            componentNode.RemoveAttributes();

            this.SetElementValue(componentNode, "CollidesWith", physic2DXmlns.NamespaceName, "All");
            this.SetElementValue(componentNode, "CollisionCategories", physic2DXmlns.NamespaceName, "Cat1");
            
            debugLineColor = new XElement(XName.Get("DebugLineColor", physic2DXmlns.NamespaceName));
            // The channels are written in the order A, B, G, R, with each value carried over
            // unchanged.
            debugLineColor.Add(new XElement(XName.Get("A", graphicsXmlns.NamespaceName), A));
            debugLineColor.Add(new XElement(XName.Get("B", graphicsXmlns.NamespaceName), B));
            debugLineColor.Add(new XElement(XName.Get("G", graphicsXmlns.NamespaceName), G));
            debugLineColor.Add(new XElement(XName.Get("R", graphicsXmlns.NamespaceName), R));
            componentNode.Add(debugLineColor);

            // The remaining settings have fixed values: density 1, friction 0.2, group 0, not a
            // sensor, restitution 0, auto refresh on, zero offset and rotation, size 1 by 1, and
            // holes not detected.
            this.SetElementValue(componentNode, "Density", physic2DXmlns.NamespaceName, "1");
            this.SetElementValue(componentNode, "Friction", physic2DXmlns.NamespaceName, "0.2");
            this.SetElementValue(componentNode, "GroupIndex", physic2DXmlns.NamespaceName, "0");
            this.SetElementValue(componentNode, "IsSensor", physic2DXmlns.NamespaceName, "false");
            this.SetElementValue(componentNode, "Restitution", physic2DXmlns.NamespaceName, "0");

            this.SetElementValue(componentNode, "autoRefresh", physic2DXmlns.NamespaceName, "true");

            XElement offset = new XElement(XName.Get("offset", physic2DXmlns.NamespaceName));
            offset.Add(new XElement(XName.Get("X", mathXmlns.NamespaceName), "0"));
            offset.Add(new XElement(XName.Get("Y", mathXmlns.NamespaceName), "0"));
            componentNode.Add(offset);

            XElement size = new XElement(XName.Get("Size", physic2DXmlns.NamespaceName));
            size.Add(new XElement(XName.Get("X", mathXmlns.NamespaceName), "1"));
            size.Add(new XElement(XName.Get("Y", mathXmlns.NamespaceName), "1"));
            componentNode.Add(size);

            this.SetElementValue(componentNode, "TexturePath", physic2DXmlns.NamespaceName, texturePath);

            this.SetElementValue(componentNode, "detectHoles", physic2DXmlns.NamespaceName, "false");
            this.SetElementValue(componentNode, "rotationOffset", physic2DXmlns.NamespaceName, "0");
            // The threshold is written under the element name "thershold", spelled as shown, with
            // the value read from the old "threshold".
            this.SetElementValue(componentNode, "thershold", physic2DXmlns.NamespaceName, threshold);

            // The prefix declaration is re-added so that the "physics2D:PolygonCollider2D" type
            // value resolves after RemoveAttributes.
            XAttribute physics2DnameSpace = new XAttribute(XNamespace.Xmlns + "physics2D", physic2DXmlns);
            XAttribute collider2D = new XAttribute(baseXmlns + "type", "physics2D:PolygonCollider2D");

            componentNode.Add(physics2DnameSpace);
            componentNode.Add(collider2D);
        }

        /// <summary>
        /// Writes the upgrade to disk using the state from ReadInFormat. In order, it updates the
        /// .weproj version, then the project and package files, then saves the scenes, and finally
        /// rebuilds the Mac profiles.
        /// </summary>
        public override void WriteOutFormat()
        {
            var wepDoc = new XmlDocument();
            wepDoc.Load(this.projectWeprojPath);

            // Only the document's top-level nodes and their direct children are checked, so
            // Version and WaveVersion must sit directly under the root element.
            foreach (var node in wepDoc.ChildNodes)
            {
                foreach (XmlNode child in ((XmlNode)node).ChildNodes)
                {
                    if (child.Name == "Version")
                    {
                        // The four child nodes of Version are set in document order to 0, 2, 3 and
                        // 0.
                        child.ChildNodes[0].InnerText = "0";
                        child.ChildNodes[1].InnerText = "2";
                        child.ChildNodes[2].InnerText = "3";
                        child.ChildNodes[3].InnerText = "0";
                    }

                    if (child.Name.Contains("WaveVersion"))
                    {
                        child.InnerText = this.OutVersion;
                    }
                }
            }

            wepDoc.Save(this.projectWeprojPath);

            string version = this.OutVersion;

            foreach (var file in this.otherFiles)
            {
                if (file.Extension == CSPROJ)
                {
                    // The csproj upgrade runs first. AddBox2DCSPROJFile then reloads the file from
                    // disk and sees whatever that step left there.
                    this.UpgradeCSPROJFile(file, version);
                    this.AddBox2DCSPROJFile(file);
                }
                else if (file.Name == NUGET_CONF_FILE)
                {
                    this.UpgradeNugetConfigFile(file, version);
                    // Like the csproj case, it reloads the config after the upgrade call before
                    // adding the Box2D package. A project.json gets no Box2D entry.
                    this.AddBox2DConfigFile(file);
                }
                else if (file.Name == PROJECT_CONF_FILE)
                {
                    this.UpgradeProjectJsonFile(file, version);
                }
            }

            foreach (var scene in this.sceneCollection)
            {
                // Each scene file is overwritten in place with its edited document.
                scene.sceneDoc.Save(scene.wscene.FullName);
            }

            if (this.macProfiles.Count > 0)
            {
                string projectName = Path.GetFileNameWithoutExtension(this.projectWeprojPath);

                // For each Mac profile, RemoveProfile is called before AddMacProfile, both with
                // the project folder, the .weproj name without extension and the profile name.
                // AddMacProfile also receives OutVersion.
                foreach (var profile in this.macProfiles)
                {
                    this.converter.RemoveProfile(this.projectFolderPath, projectName, profile);
                    this.converter.AddMacProfile(this.projectFolderPath, projectName, this.OutVersion, profile);
                }
            }
        }

        /// <summary>
        /// Adds a WaveEngine.Box2D reference to a project file whose existing WaveEngine references
        /// show its target platform. Any exception ends the method quietly, so the file stays as
        /// the earlier upgrade call left it.
        /// </summary>
        private void AddBox2DCSPROJFile(FileInfo file)
        {
            try
            {
                XmlDocument csprojDoc = new XmlDocument();
                csprojDoc.Load(file.FullName);

                // The document's last child is taken as the Project element whose ItemGroups are
                // searched.
                XmlNode project = csprojDoc.LastChild;

                string targetPlatform = null;
                XmlElement itemGroup = null;

                foreach (XmlNode node in project.ChildNodes)
                {
                    if (node is XmlElement)
                    {
                        XmlElement element = node as XmlElement;

                        if (element.Name == "ItemGroup")
                        {
                            foreach (XmlNode itemNode in element.ChildNodes)
                            {
                                if (itemNode is XmlElement)
                                {
                                    XmlElement itemElement = itemNode as XmlElement;

                                    // A reference qualifies only when its Include contains
                                    // "WaveEngine" and it has exactly one HintPath.
                                    if (itemElement.Name == "Reference" && 
                                        itemElement.HasAttribute("Include") &&
                                        itemElement.Attributes["Include"].Value.Contains("WaveEngine"))
                                    {
                                        string reference = itemElement.Attributes["Include"].Value;

                                        XmlNodeList references = itemElement.GetElementsByTagName("HintPath");

                                        if (references.Count == 1)
                                        {
                                            XmlNode firstReference = references[0];

                                            if (firstReference is XmlElement)
                                            {
                                                string hintPath = (firstReference as XmlElement).InnerText;

                                                // Search the TargetPlatform, it's the last directory in WaveEngine.dll + 1 (backslash).
                                                int index = hintPath.LastIndexOf(reference) - 1;

                                                if (index > 0)
                                                {
                                                    hintPath = hintPath.Substring(0, index);
                                                    targetPlatform = hintPath.Split('\\').Last();
                                                    itemGroup = element;
                                                    // This exits only the inner loop. The outer loop
                                                    // keeps scanning later ItemGroups, so a match in a
                                                    // later ItemGroup replaces both targetPlatform and
                                                    // itemGroup.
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

                if (targetPlatform != null)
                {
                    // The new elements are created in the MSBuild namespace so they belong to the
                    // project's namespace instead of getting an empty xmlns.
                    const string csprojNameSpace = "http://schemas.microsoft.com/developer/msbuild/2003";

                    XmlElement tagReference = csprojDoc.CreateElement("Reference", csprojNameSpace);
                    tagReference.SetAttribute("Include", "WaveEngine.Box2D");

                    XmlElement tagHintPath = csprojDoc.CreateElement("HintPath", csprojNameSpace);
                    string hintPath = string.Format(TemplateHintPath, OutVersion, targetPlatform);

                    XmlText hintPathDocument = csprojDoc.CreateTextNode(hintPath);
                    tagHintPath.AppendChild(hintPathDocument);

                    tagReference.AppendChild(tagHintPath);
                    // The reference goes into the ItemGroup where the platform was found.
                    itemGroup.AppendChild(tagReference);

                    if (box2DTargets.Contains(targetPlatform))
                    {
                        XmlElement tagImport = csprojDoc.CreateElement("Import", csprojNameSpace);

                        string projectHintPath = string.Format(box2DProject, OutVersion, targetPlatform);
                        string conditionResult = string.Format(box2DCondition, projectHintPath);

                        tagImport.SetAttribute("Project", projectHintPath);
                        tagImport.SetAttribute("Condition", conditionResult);

                        // The Import is appended at the end of the Project element.
                        project.AppendChild(tagImport);
                    }

                    // The file is saved only when a platform was found. Otherwise it is left
                    // untouched.
                    csprojDoc.Save(file.FullName);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds a WaveEngine.Box2D package entry that copies the version and targetFramework of the
        /// first package whose id starts with "WaveEngine". When no such package exists, nothing is
        /// added and the file is not saved.
        /// </summary>
        private void AddBox2DConfigFile(FileInfo file)
        {
            XmlDocument configDocument = new XmlDocument();
            configDocument.Load(file.FullName);

            string version = null;
            string targetFramework = null;
            bool found = false;

            // The last child is taken as the packages element. Each of its children is expected to
            // carry id, version and targetFramework attributes.
            XmlNode packages = configDocument.LastChild;

            foreach (XmlNode node in packages.ChildNodes)
            {
                if (node.Attributes["id"].Value.StartsWith("WaveEngine"))
                {
                    version = node.Attributes["version"].Value;
                    targetFramework = node.Attributes["targetFramework"].Value;
                    found = true;
                    break;
                }
            }

            if (found)
            {
                // Created without a namespace, like the package entries of a plain
                // packages.config.
                XmlElement package = configDocument.CreateElement("package");

                package.SetAttribute("id", "WaveEngine.Box2D");
                package.SetAttribute("version", version);
                package.SetAttribute("targetFramework", targetFramework);

                // Appended as the last package entry, and the file is saved only in this branch.
                packages.AppendChild(package);

                configDocument.Save(file.FullName);
            }
        }
    }
}
