/*
 * Each test builds a small WaveEngine project under its own temp folder, runs an upgrade, and then
 * reads back what changed: the .weproj version, scene and prefab XML, launcher package files, code
 * files, the report log and the backup zip. The static constructor sets a process-wide
 * package-repository path before any instance exists. The instance constructor picks a unique
 * root, and Dispose deletes it. CreateProject and Write lay out the files, Scene wraps component
 * XML in a one-entity scene, and ReadVersion parses the serialized version. Most tests drive
 * ProjectUpgraderService as a whole; two call a single step's ReadInFormat and then WriteOutFormat
 * directly.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using WaveEditor.ProjectUpgrader;
using WaveEditor.ProjectUpgrader.Versions;
using WaveEditor.ProjectUpgrader.Versions._2_1_0;
using Xunit;

namespace WaveEngine.Tests.ProjectUpgrader
{
    /// <summary>
    /// Upgrades project folders built in a temp folder through ProjectUpgraderService, as the
    /// editor calls it. The steps' package version lookup is pointed at an empty local folder,
    /// so each step takes its fixed fallback version (2.4.0.34, 2.5.0.39) and nothing leaves the
    /// machine.
    /// </summary>
    public class ProjectUpgraderServiceTests : IDisposable
    {
        /// <summary>
        /// Used as the project folder name and as the base name of the .weproj and backup zip; the
        /// launcher's Sample.csproj path is written literally, so it doesn't follow this constant.
        /// </summary>
        private const string Name = "Sample";

        /// <summary>
        /// Models is the default namespace of .weproj and scene documents, and DcSystem holds the
        /// DataContract fields of a serialized System.Version.
        /// </summary>
        private static readonly XNamespace Models = "WaveEngine.Framework.Models";
        private static readonly XNamespace DcSystem = "http://schemas.datacontract.org/2004/07/System";
        private static readonly XNamespace MsBuild = "http://schemas.microsoft.com/developer/msbuild/2003";
        /// <summary>
        /// The input scenes bind d5p1 to the short form "WaveEngine.Components.Graphics3D"; the
        /// upgraded files are expected to use this longer DataContract URI instead, while Physics3D
        /// keeps its short form.
        /// </summary>
        private static readonly XNamespace Graphics3D = "http://schemas.datacontract.org/2004/07/WaveEngine.Components.Graphics3D";
        private static readonly XNamespace Physics3D = "WaveEngine.Framework.Physics3D";

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own root; folder is
        /// root/Sample and weproj is the project file inside it.
        /// </summary>
        private readonly string root;
        private readonly string folder;
        private readonly string weproj;

        static ProjectUpgraderServiceTests()
        {
            // Shared by every run and never deleted; CreateDirectory does nothing when the folder
            // already exists.
            var emptyFeed = Path.Combine(Path.GetTempPath(), "WaveUpgraderEmptyFeed");
            Directory.CreateDirectory(emptyFeed);
            // Static field, so the setting holds for every test in the process; the static
            // constructor runs before the first instance is built.
            UpgradeStrategyBase.NUGET_REPOSITORY = emptyFeed;
        }

        public ProjectUpgraderServiceTests()
        {
            // The "N" format gives 32 hex digits without dashes, so parallel or repeated runs
            // never share a root.
            this.root = Path.Combine(Path.GetTempPath(), "WaveUpgrader_" + Guid.NewGuid().ToString("N"));
            this.folder = Path.Combine(this.root, Name);
            this.weproj = Path.Combine(this.folder, Name + ".weproj");
        }

        public void Dispose()
        {
            // Every test writes under folder before it can fail, so root exists here; otherwise
            // Directory.Delete would throw DirectoryNotFoundException.
            Directory.Delete(this.root, true);
        }

        [Fact]
        public async Task Upgrades_a_2_3_project_to_2_5()
        {
            this.CreateProject(2, 3, "2.3.1.32");
            // An asset info file beside a model; the upgrade is expected to delete it.
            this.Write("Content/hero.fbx.winfo", "<Asset xmlns=\"WaveEngine.Framework.Models\" />");
            // The text mixes the old ButtonState.Release with the already-correct Released, so the
            // rewrite must not turn Released into Releasedd.
            this.Write("SharedSource/Main/MyScene.cs",
                "if (b == ButtonState.Release || c == ButtonState.Released) { WaveServices.TaskScheduler.CreateTask(a); }");
            // Build output that must stay out of the backup and be gone after the upgrade.
            this.Write("Intermediate/cache.bin", "x");
            var service = new ProjectUpgraderService();

            Assert.True(service.IsObsoleteProjectFormat(this.weproj));
            // UpgradeProject returns the path of the report log, which is read below.
            var report = await service.UpgradeProject(this.weproj);

            Assert.Equal(new Version(2, 5, 0, 0), ReadVersion(this.weproj));
            Assert.Equal("2.5.0.39", XDocument.Load(this.weproj).Root.Element(Models + "WaveVersion").Value);
            Assert.False(service.IsObsoleteProjectFormat(this.weproj));

            // The 2.3 -> 2.4 step ran before the 2.4 -> 2.5 one.
            Assert.Equal(
                "if (b == ButtonState.Released || c == ButtonState.Released) { WaveEngine.Framework.Threading.WaveBackgroundTask.Run(a); }",
                File.ReadAllText(Path.Combine(this.folder, "SharedSource/Main/MyScene.cs")));
            Assert.False(File.Exists(Path.Combine(this.folder, "Content/hero.fbx.winfo")));
            var log = File.ReadAllText(report);
            Assert.Contains("Start upgrade to 2.4.0.0", log);
            Assert.Contains("Start upgrade to 2.5.0.0", log);

            // The backup holds the project as it was, cleaned of build output first.
            using (var zip = ZipFile.OpenRead(Path.Combine(this.folder, Name + ".backup.zip")))
            {
                // GetEntry(...).Open() gives a zip stream, which the Stream overload of
                // ReadVersion parses without extracting the entry.
                Assert.Equal(new Version(2, 3, 0, 0), ReadVersion(zip.GetEntry(Name + ".weproj").Open()));
                Assert.DoesNotContain(zip.Entries, e => e.FullName.StartsWith("Intermediate"));
            }

            // The Intermediate folder is removed from the project itself, not only left out of the
            // zip.
            Assert.False(Directory.Exists(Path.Combine(this.folder, "Intermediate")));
        }

        [Fact]
        public async Task Upgrades_a_2_4_project_to_2_5()
        {
            // A 2.4 project only runs the 2.4 -> 2.5 step.
            this.CreateProject(2, 4, "2.4.0.34");
            // A ModelRenderer on the AlphaLayer type name; it is expected to become a MeshRenderer
            // whose layer is given as layerId 2.
            this.Write("Content/Scenes/MyScene.wscene", Scene(
                "<d4p1:Component xmlns:d5p1=\"WaveEngine.Components.Graphics3D\" i:type=\"d5p1:ModelRenderer\">"
                + "<LayerTypeName xmlns=\"WaveEngine.Framework.Graphics\">WaveEngine.Framework.Graphics.AlphaLayer,WaveEngine.Framework</LayerTypeName>"
                + "</d4p1:Component>"));
            var service = new ProjectUpgraderService();

            Assert.True(service.IsObsoleteProjectFormat(this.weproj));
            await service.UpgradeProject(this.weproj);

            Assert.Equal(new Version(2, 5, 0, 0), ReadVersion(this.weproj));
            Assert.False(service.IsObsoleteProjectFormat(this.weproj));

            var scene = File.ReadAllText(Path.Combine(this.folder, "Content/Scenes/MyScene.wscene"));
            Assert.Contains("i:type=\"d5p1:MeshRenderer\"", scene);
            Assert.Contains("<layerId xmlns=\"WaveEngine.Framework.Graphics\">2</layerId>", scene);

            // Bullet joins the launcher's references, with its build targets for a Mono launcher.
            var csproj = XDocument.Load(Path.Combine(this.folder, "Launchers/Linux/Sample.csproj"));
            // Only HintPath elements in the MSBuild namespace are collected; CreateProject wrote
            // one with version 2.4.0.34.
            var hintPaths = csproj.Descendants(MsBuild + "HintPath").Select(h => h.Value).ToList();
            Assert.Contains(@"..\..\packages\WaveEngine.Common.2.5.0.39\lib\Mono\WaveEngine.Common.dll", hintPaths);
            Assert.Contains(@"..\..\packages\WaveEngine.Bullet.2.5.0.39\lib\Mono\WaveEngine.Bullet.dll", hintPaths);
            // Assert.Single also requires exactly one Import at the project root, since
            // CreateProject wrote none.
            Assert.Equal(
                @"..\..\packages\WaveEngine.Bullet.2.5.0.39\build\Mono\WaveEngine.Bullet.targets",
                Assert.Single(csproj.Root.Elements(MsBuild + "Import")).Attribute("Project").Value);

            var packages = XDocument.Load(Path.Combine(this.folder, "Launchers/Linux/packages.config"));
            // Assert.Equal compares the sequences in order: the existing Common entry is first,
            // updated in place, and Bullet is appended after it.
            Assert.Equal(
                new[] { "WaveEngine.Common 2.5.0.39", "WaveEngine.Bullet 2.5.0.39" },
                packages.Root.Elements().Select(p => p.Attribute("id").Value + " " + p.Attribute("version").Value));

            // The code files are left to the 2.3 -> 2.4 step, which a 2.4 project skips.
            Assert.Contains("ButtonState.Release;", File.ReadAllText(Path.Combine(this.folder, "SharedSource/Main/Game.cs")));

            using (var zip = ZipFile.OpenRead(Path.Combine(this.folder, Name + ".backup.zip")))
            {
                Assert.Equal(new Version(2, 4, 0, 0), ReadVersion(zip.GetEntry(Name + ".weproj").Open()));
            }
        }

        [Fact]
        public void A_2_5_project_is_not_obsolete()
        {
            // Only the version check runs here; no upgrade is attempted.
            this.CreateProject(2, 5, "2.5.0.39");

            Assert.False(new ProjectUpgraderService().IsObsoleteProjectFormat(this.weproj));
        }

        [Fact]
        public async Task A_project_without_its_content_folder_is_left_as_it_was()
        {
            this.CreateProject(2, 4, "2.4.0.34");
            // CreateProject made Content empty; deleting it leaves the 2.4 -> 2.5 step without its
            // content path.
            Directory.Delete(Path.Combine(this.folder, "Content"), true);
            var service = new ProjectUpgraderService();

            // The step stops at its "Content path doen't exists" check, before it writes anything.
            var report = await service.UpgradeProject(this.weproj);

            // Version, obsolete state and the launcher's package version are all unchanged, yet
            // the log still shows that the step started.
            Assert.Equal(new Version(2, 4, 0, 0), ReadVersion(this.weproj));
            Assert.True(service.IsObsoleteProjectFormat(this.weproj));
            Assert.Contains("2.4.0.34", File.ReadAllText(Path.Combine(this.folder, "Launchers/Linux/packages.config")));
            Assert.Contains("Start upgrade to 2.5.0.0", File.ReadAllText(report));
        }

        [Fact]
        public async Task Scene_and_prefab_components_take_the_2_5_form()
        {
            this.CreateProject(2, 4, "2.4.0.34");
            // Three components go in: a Model with ModelPath and ModelType, an Animation3D, and a
            // RigidBody3D with IsKinematic true and Mass 2.
            this.Write("Content/Scenes/MyScene.wscene", Scene(
                "<d4p1:Component xmlns:d5p1=\"WaveEngine.Components.Graphics3D\" i:type=\"d5p1:Model\">"
                + "<d5p1:ModelPath>Content/hero.wpk</d5p1:ModelPath><d5p1:ModelType>0</d5p1:ModelType></d4p1:Component>"
                + "<d4p1:Component xmlns:d5p1=\"WaveEngine.Components.Animation\" i:type=\"d5p1:Animation3D\">"
                + "<d5p1:ModelPath>Content/hero.wpk</d5p1:ModelPath></d4p1:Component>"
                + "<d4p1:Component xmlns:d5p1=\"WaveEngine.Framework.Physics3D\" i:type=\"d5p1:RigidBody3D\">"
                + "<d5p1:IsKinematic>true</d5p1:IsKinematic><d5p1:Mass>2</d5p1:Mass></d4p1:Component>"));
            // The prefab's components sit under an EntityModel element, with d3p1 and d4p1
            // prefixes instead of the scene's d4p1 and d5p1.
            this.Write("Content/Crate.wpref",
                "<Prefab xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"WaveEngine.Framework.Models.Assets\">"
                + "<Id xmlns=\"WaveEngine.Framework.Models\">prefab1</Id>"
                + "<EntityModel xmlns:d2p1=\"WaveEngine.Framework.Models.Entities\">"
                + "<d2p1:Name>crate</d2p1:Name><d2p1:SerializeChildrens />"
                + "<d2p1:SerializeComponents xmlns:d3p1=\"WaveEngine.Framework\">"
                + "<d3p1:Component xmlns:d4p1=\"WaveEngine.Components.Graphics3D\" i:type=\"d4p1:MaterialsMap\">"
                + "<d4p1:DefaultMaterialPath>Content/crate.wmat</d4p1:DefaultMaterialPath></d3p1:Component>"
                + "<d3p1:Component xmlns:d4p1=\"WaveEngine.Framework.Physics3D\" i:type=\"d4p1:RigidBody3D\">"
                + "<d4p1:Mass>1</d4p1:Mass></d3p1:Component>"
                + "</d2p1:SerializeComponents></EntityModel></Prefab>");

            await new ProjectUpgraderService().UpgradeProject(this.weproj);

            // Matches the d4p1:Component elements, because Scene binds d4p1 to
            // WaveEngine.Framework.
            var components = XDocument.Load(Path.Combine(this.folder, "Content/Scenes/MyScene.wscene"))
                .Descendants(XName.Get("Component", "WaveEngine.Framework")).ToList();
            // Only two of the three input components remain: the model as a FileMesh first, then
            // the rigid body.
            Assert.Equal(2, components.Count);
            var mesh = components[0];
            // The type attribute is matched by local name, whatever namespace it sits in.
            Assert.Equal("d5p1:FileMesh", mesh.Attributes().Single(a => a.Name.LocalName == "type").Value);
            Assert.Equal(Graphics3D, mesh.GetNamespaceOfPrefix("d5p1"));
            // The FileMesh keeps only ModelPath; ModelType is dropped.
            Assert.Equal(new[] { Graphics3D + "ModelPath" }, mesh.Elements().Select(e => e.Name));
            // IsKinematic true becomes PhysicBodyType "Kinematic", and Mass is dropped, since the
            // body keeps a single element.
            Assert.Equal("Kinematic", Assert.Single(components[1].Elements()).Value);
            Assert.Equal(Physics3D + "PhysicBodyType", components[1].Elements().Single().Name);

            // The prefab's entity has no type attribute; a body without IsKinematic becomes dynamic.
            var prefabComponents = XDocument.Load(Path.Combine(this.folder, "Content/Crate.wpref"))
                .Descendants(XName.Get("Component", "WaveEngine.Framework")).ToList();
            Assert.Null(prefabComponents[0].Attributes().FirstOrDefault(a => a.Name.LocalName == "replace"));
            // DefaultMaterialPath is renamed to MaterialPath with the same value.
            Assert.Equal("Content/crate.wmat", prefabComponents[0].Element(Graphics3D + "MaterialPath").Value);
            Assert.Equal("Dynamic", prefabComponents[1].Element(Physics3D + "PhysicBodyType").Value);
        }

        [Fact]
        public void The_2_1_step_gives_an_iOS_launcher_the_iOS_profile()
        {
            // A 2.0.6 project file with no Version element and no i: namespace, so ReadVersion is
            // not used on it.
            this.Write(Name + ".weproj",
                "<Project xmlns=\"WaveEngine.Framework.Models\"><Id>4f6c0a52-0d7e-4a43-9a7e-2b1d2f1f0c11</Id>"
                + "<ResourcesPath>Content</ResourcesPath><WaveVersion>2.0.6.0</WaveVersion></Project>");
            Directory.CreateDirectory(Path.Combine(this.folder, "Content"));
            // An empty iOS launcher folder is what should make the step write an iOS profile.
            Directory.CreateDirectory(Path.Combine(this.folder, "Launchers/iOS"));
            var step = new Upgrade_2_0_6_To_2_1_0();

            // ReadInFormat has to run first; WriteOutFormat writes the upgraded .weproj back to
            // the path that was read.
            step.ReadInFormat(this.weproj);
            step.WriteOutFormat();

            // Found by local name, so the namespace the step writes doesn't matter; Single
            // requires exactly one Profile.
            var profile = XDocument.Load(this.weproj).Descendants().Single(e => e.Name.LocalName == "Profile");
            Func<string, string> value = n => profile.Elements().Single(e => e.Name.LocalName == n).Value;
            Assert.Equal("iOS", value("Platform"));
            Assert.Equal("R5G6B5", value("AlphaCompressionFormat"));
            Assert.Equal("R4G4B4A4", value("NonAlphaCompressionFormat"));
        }

        [Fact]
        public void The_2_4_step_upgrades_the_engine_packages_of_a_project_json()
        {
            this.CreateProject(2, 3, "2.3.1.32");
            this.Write("Launchers/Linux/project.json",
                "{ \"dependencies\": { \"WaveEngine.Common\": \"2.3.1.32\", \"Newtonsoft.Json\": \"9.0.1\" } }");
            // Fully qualified because this step's namespace is not imported by the usings above.
            var step = new WaveEditor.ProjectUpgrader.Shared.Versions._2_4_0.Upgrade_2_3_0_To_2_4_0();

            step.ReadInFormat(this.weproj);
            step.WriteOutFormat();

            var dependencies = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(this.folder, "Launchers/Linux/project.json")))["dependencies"];
            Assert.Equal("2.4.0.34", (string)dependencies["WaveEngine.Common"]);
            Assert.Equal("9.0.1", (string)dependencies["Newtonsoft.Json"]);
        }

        private static Version ReadVersion(string path)
        {
            // The using block closes the file as soon as it has been parsed.
            using (var stream = File.OpenRead(path))
            {
                return ReadVersion(stream);
            }
        }

        private static Version ReadVersion(Stream stream)
        {
            // Requires a Version element in the Models namespace. Its children carry the
            // DataContract names of System.Version's fields, such as _Major.
            var version = XDocument.Load(stream).Root.Element(Models + "Version");
            // Each part is parsed as an int; for example, CreateProject(2, 4, ...) reads back as
            // 2.4.0.0.
            Func<string, int> part = n => int.Parse(version.Element(DcSystem + n).Value);
            return new Version(part("_Major"), part("_Minor"), part("_Build"), part("_Revision"));
        }

        private static string Scene(string components)
        {
            // Builds one entity, "hero", with d4p1 bound to WaveEngine.Framework and i to
            // XMLSchema-instance, so caller fragments must use d4p1:Component and i:type.
            return "<Scene xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"WaveEngine.Framework.Models\">"
                + "<Id>scene1</Id><Entities xmlns:d2p1=\"WaveEngine.Framework.Models.Entities\">"
                + "<d2p1:BaseEntityModel i:type=\"d2p1:EntityModel\"><d2p1:Name>hero</d2p1:Name><d2p1:SerializeChildrens />"
                + "<d2p1:SerializeComponents xmlns:d4p1=\"WaveEngine.Framework\">" + components + "</d2p1:SerializeComponents>"
                + "</d2p1:BaseEntityModel></Entities></Scene>";
        }

        /// <summary>
        /// A project as the editor saves it: the .weproj in DataContract XML, its Content folder,
        /// a Linux launcher with its code project and package list, and a shared code file.
        /// </summary>
        private void CreateProject(int major, int minor, string waveVersion)
        {
            // Build and Revision are always 0, so (2, 3) gives Version 2.3.0.0. The children are
            // in the alphabetical order DataContract writes.
            this.Write(Name + ".weproj",
                "<Project xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"WaveEngine.Framework.Models\">"
                + "<Id>4f6c0a52-0d7e-4a43-9a7e-2b1d2f1f0c11</Id><GameInfoPath>GameInfo.wgame</GameInfoPath>"
                + "<ResourcesPath>Content</ResourcesPath>"
                + "<Version xmlns:d2p1=\"http://schemas.datacontract.org/2004/07/System\">"
                + "<d2p1:_Build>0</d2p1:_Build><d2p1:_Major>" + major + "</d2p1:_Major>"
                + "<d2p1:_Minor>" + minor + "</d2p1:_Minor><d2p1:_Revision>0</d2p1:_Revision></Version>"
                + "<WaveVersion>" + waveVersion + "</WaveVersion></Project>");
            Directory.CreateDirectory(Path.Combine(this.folder, "Content"));
            // The reference and HintPath embed waveVersion, for example
            // WaveEngine.Common.2.4.0.34, which the upgrade is expected to rewrite.
            this.Write("Launchers/Linux/Sample.csproj",
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + "<Project ToolsVersion=\"4.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><ItemGroup>"
                + "<Reference Include=\"WaveEngine.Common, Version=" + waveVersion + ", Culture=neutral\">"
                + "<HintPath>..\\..\\packages\\WaveEngine.Common." + waveVersion + "\\lib\\Mono\\WaveEngine.Common.dll</HintPath>"
                + "</Reference></ItemGroup></Project>");
            this.Write("Launchers/Linux/packages.config",
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><packages>"
                + "<package id=\"WaveEngine.Common\" version=\"" + waveVersion + "\" targetFramework=\"net45\" /></packages>");
            // Holds the old ButtonState.Release, which only the 2.3 -> 2.4 step rewrites.
            this.Write("SharedSource/Main/Game.cs", "var released = ButtonState.Release;");
        }

        private void Write(string relativePath, string content)
        {
            var path = Path.Combine(this.folder, relativePath);
            // Creates any missing parent folders; WriteAllText replaces an existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
        }
    }
}
