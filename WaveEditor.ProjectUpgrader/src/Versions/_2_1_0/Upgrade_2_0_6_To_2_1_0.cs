/*
 * Converts a game project from the 2.0.6 file layout to 2.1.0 in two passes that share instance
 * state. ReadInFormat loads the .weproj XML and records its id, resource path and engine version.
 * It also notes which known platform folders sit under Launchers, collects each .csproj and
 * packages.config below the project, and parses each .winfo metadata file under the content folder
 * into a typed record keyed by its full path. WriteOutFormat then fills text templates from the
 * UpgradeTemplates folder: the new project file gets one profile block per launcher platform, the
 * C# project and package files get the resolved OutVersion, and each metadata file is overwritten
 * from the template that matches its record type. Placeholder tokens of the form $name$ link the
 * record fields to the template text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using static WaveEditor.ProjectUpgrader.Versions._2_1_0.Structures;

namespace WaveEditor.ProjectUpgrader.Versions._2_1_0
{
    /// <summary>
    /// Upgrades a project from the 2.0.6 layout to 2.1.0. ReadInFormat must run before
    /// WriteOutFormat, because the write step relies on the fields filled by the read step: paths,
    /// old project data, launchers, assets and the list of other files.
    /// </summary>
    public class Upgrade_2_0_6_To_2_1_0 : UpgradeStrategyBase
    {
        /// <summary>
        /// Full path of the .weproj given to ReadInFormat; WriteOutFormat overwrites this same file
        /// with the filled project template.
        /// </summary>
        private string projectWeprojPath;
        /// <summary>
        /// Folder that contains the .weproj. The Launchers folder, the csproj and packages.config
        /// search and the content folder are all resolved under it.
        /// </summary>
        private string projectFolderPath;
        private string projectName;

        /// <summary>
        /// Id, resource path and engine version read from the old project. The id and resource path
        /// are copied unchanged into the new project file, while the old version is read but
        /// replaced by OutVersion.
        /// </summary>
        private WeprojData oldWeprojData;

        /// <summary>
        /// Names of recognised platform folders found under Launchers, in directory enumeration
        /// order. Each name yields one profile block; an empty list makes the $profiles$ slot
        /// receive an empty string.
        /// </summary>
        private List<string> launchersList;
        /// <summary>
        /// Parsed metadata per .winfo file, keyed by the file's full path. The runtime type of each
        /// value decides which template WriteOutFormat writes back to that same path.
        /// </summary>
        private Dictionary<string, AssetData> winfoData;

        /// <summary>
        /// C# project and packages.config files found at any depth under the project folder; each
        /// is upgraded to OutVersion during the write step.
        /// </summary>
        private List<FileInfo> otherFiles;

        /// <summary>
        /// Compared against FileInfo.Extension, which includes the leading dot, so the match is
        /// exact and case sensitive: "Game.CSPROJ" is not collected.
        /// </summary>
        private static string CSPROJ = ".csproj";
        /// <summary>
        /// Matched against the whole file name, not the extension, at any folder depth, so launcher
        /// projects' package files are found too.
        /// </summary>
        private static string NUGET_CONF_FILE = "packages.config";
        /// <summary>
        /// Looked for only directly under the project folder; its immediate subfolders are then
        /// matched against the fixed platform names.
        /// </summary>
        private static string LaunchersFolderName = "Launchers";
        /// <summary>
        /// Includes the dot because FileInfo.Extension does, so ".winfo" matches a file such as
        /// "logo.png.winfo", whose extension is the last segment only.
        /// </summary>
        private static string WINFO = ".winfo";

        /// <summary>
        /// Holds ProjectTemplate.weproj, ProfileTemplate.txt and one .txt template per asset kind.
        /// GetProfileByPlatform and each Write method read their template file from here on every
        /// call.
        /// </summary>
        private static string TemplatesFolder = "UpgradeTemplates/_2_1_0";

        /// <summary>
        /// Placeholder tokens in the templates. ReplaceTemplateValues swaps each one for its paired
        /// value, so the token text here must match the template text character for character. $id$
        /// is used by the project template and by every asset template.
        /// </summary>
        private static string safeId = "$id$";
        private static string safeprofiles = "$profiles$";
        /// <summary>
        /// Filled with the old ResourcesPath, the same relative path that ReadInFormat combined
        /// with the project folder to find the content folder.
        /// </summary>
        private static string safeWeprojResources = "$resourcePath$";
        /// <summary>
        /// Filled with OutVersion, not with the WaveVersion read from the old project.
        /// </summary>
        private static string safeWeprojVersion = "$waveVersion$";

        //Profiles
        private static string safeProfileName = "$ProfileName$";
        /// <summary>
        /// In the profile template the profile name and platform name tokens both receive the
        /// launcher folder name.
        /// </summary>
        private static string safePlatformName = "$PlatformName$";
        /// <summary>
        /// Receives the alpha format of the per-platform pair that GetProfileByPlatform chooses;
        /// the next token receives the non-alpha format.
        /// </summary>
        private static string safeAlphaCompression = "$alphaCompression$";
        private static string safeNonAlphaCompression = "$nonAlphaCompression$";

        //Common
        private static string safeOutputFormat = "$outputformat$";

        //Texture
        private static string safeScaledHeight = "$scaledheight$";
        private static string safeScaledPercentage = "$scaledpercentage$";
        private static string safeScaledWidth = "$scaledwidth$";
        private static string safeScalingType = "$scalingtype$";
        /// <summary>
        /// Used by every asset template except the unknown one; each asset kind fills it from the
        /// ZipCompress of its own profile node.
        /// </summary>
        private static string safeZipCompress = "$zipcompress$";
        private static string safeAntialiasType = "$antialiastype$";
        private static string safeGenerateMipMaps = "$generatemipmaps$";
        /// <summary>
        /// Shared by the texture and sprite sheet templates. Textures take height and width from
        /// the asset node, sprite sheets from their atlas profile node.
        /// </summary>
        private static string safeHeight = "$height$";
        private static string safePremultipliedAlpha = "$premultipliedalpha$";
        private static string safeWidth = "$width$";
        /// <summary>
        /// Filled with the Thumbnail value read by GetNodeAsString from the document root, not with
        /// GetNodeValue like most settings.
        /// </summary>
        private static string safeThumbnail = "$thumbnail$";

        //Sound
        private static string safeAudioQuality = "$audioquality$";
        private static string safeChannelFormat = "$channelformat$";
        private static string safeBits = "$bits$";
        private static string safeChannels = "$channels$";
        private static string safeDuration = "$duration$";
        private static string safeSampleRate = "$samplerate$";

        //Spritesheet
        private static string safeForcesSquare = "$forcesquare$";
        private static string safeRequiresPowerOfTwo = "$requirespoweroftwo$";
        /// <summary>
        /// Used by both the sprite sheet and the model templates. The model value has its prefix
        /// renamed while reading; the sprite sheet value is kept as written.
        /// </summary>
        private static string safeAnimations = "$animations$";
        private static string safeKeepOrder = "$keeporder$";
        private static string safeMaxHeight = "$maxheight$";
        private static string safeMaxWidth = "$maxwidth$";
        private static string safePadding = "$padding$";
        /// <summary>
        /// Replaced with the Resources fragment of a sprite sheet, read from its asset node.
        /// </summary>
        private static string safeResources = "$resources$";
        /// <summary>
        /// Shared with the font template, which fills it from the font profile's Spacing, while
        /// sprite sheets fill it from the atlas profile.
        /// </summary>
        private static string safeSpacing = "$spacing$";
        /// <summary>
        /// Replaced with a fragment; sprite sheets whose old file lacks Static receive the default
        /// false element supplied in GetWinfoData.
        /// </summary>
        private static string safeStatic = "$static$";
        private static string safeStatus = "$status$";

        //Model
        private static string safeFullBoneWeights = "$fullboneweights$";
        private static string safeExportAnimations = "$exportanimations$";
        private static string safeFramesPerSeconds = "$framespersecond$";
        private static string safeGenerateTangentSpace = "$generatetangentspace$";
        private static string safeIsAnimated = "$isanimated$";
        /// <summary>
        /// Materials and meshes are substituted as whole fragments, so the template slot must sit
        /// where an element is allowed.
        /// </summary>
        private static string safeMaterials = "$materials$";
        private static string safeMeshes = "$meshes$";
        private static string safeNumFrames = "$numframes$";
        private static string safeSwapWindingOrder = "$swapwindingorder$";

        //Cubemap
        private static string safeSize = "$size$";

        //Font
        private static string safeCharacterSet = "$characterset$";
        /// <summary>
        /// Character set is element text, while the custom set and default character slots receive
        /// whole fragments read with GetNodeAsString.
        /// </summary>
        private static string safeCustomSet = "$customset$";
        private static string safeDefaultCharacter = "$defaultcharacter$";
        private static string safeFontFamily = "$fontfamily$";
        private static string safeFontSize = "$fontsize$";
        private static string safeInnerSpacing = "$innerspacing$";

        /// <summary>
        /// Resolves OutVersion once, when the instance is created. The same value is later written
        /// into the project file and passed to the csproj and packages.config upgrades.
        /// </summary>
        public Upgrade_2_0_6_To_2_1_0()
        {
            // Asks the NuGet repository for the published package version matching 2.1.0; if none
            // is found, a fixed build number is used so the upgrade can still run.
            var version = GetNugetPackageVersions(NUGET_REPOSITORY, new System.Version(2, 1, 0, 0));
            if (string.IsNullOrEmpty(version))
            {
                OutVersion = "2.1.1.25";
            }
            else
            {
                OutVersion = version;
            }

            // Mandatory, unlike the generic upgrade, because the project and asset file formats
            // change at this step.
            Mandatory = true;
        }

        /// <summary>
        /// Gathers all the state WriteOutFormat needs and writes no file, so a failure here, such
        /// as a missing content folder or malformed XML, leaves the project unchanged. Calling it
        /// again replaces every gathered field.
        /// </summary>
        public override void ReadInFormat(string projectWeprojPath)
        {
            // Rejects null or empty input before any Path call; a path made only of spaces passes
            // this check and fails later.
            if (string.IsNullOrEmpty(projectWeprojPath))
            {
                throw new System.Exception("project path empty or null");
            }

            this.projectWeprojPath = projectWeprojPath;
            // The project folder is the root for launchers, the content path and the csproj and
            // packages.config search.
            this.projectFolderPath = Path.GetDirectoryName(projectWeprojPath);
            this.projectName = Path.GetFileNameWithoutExtension(projectWeprojPath);

            // XDocument.Load throws for a missing file or malformed XML, which ends the read after
            // only the three path fields have been set.
            XDocument doc = XDocument.Load(projectWeprojPath);

            // Namespace of the old model elements. The same string is declared again inside
            // GetWinfoData for the Asset, Id and Thumbnail lookups.
            string xmlModelsNameSpace = "WaveEngine.Framework.Models";
            this.oldWeprojData = new WeprojData();
            // GetNodeValue is called with the namespace that the old .weproj serializes its model
            // under, so these lookups depend on that namespace being unchanged.
            this.oldWeprojData.id = GetNodeValue(doc.Root, xmlModelsNameSpace, "Id");
            this.oldWeprojData.resourcePath = GetNodeValue(doc.Root, xmlModelsNameSpace, "ResourcesPath");
            this.oldWeprojData.waveVersion = GetNodeValue(doc.Root, xmlModelsNameSpace, "WaveVersion");

            // The Launchers folder is optional; without it launchersList stays empty and no
            // profile blocks are generated.
            string launcherFolder = Path.Combine(this.projectFolderPath, LaunchersFolderName);
            this.launchersList = new List<string>();
            if (Directory.Exists(launcherFolder))
            {
                DirectoryInfo info = new DirectoryInfo(launcherFolder);
                // Only direct children are considered. GetDirectories returns them in file system
                // order, and that order becomes the order of profile blocks in the new project
                // file.
                foreach (var item in info.GetDirectories())
                {
                    // Only these six folder names become build profiles; the comparison is case
                    // sensitive, so a folder named "IOS" is skipped.
                    if (item.Name == "Android" || item.Name == "iOS" || item.Name == "Linux" || item.Name == "MacOS" || item.Name == "Windows" || item.Name == "UWP")
                    {
                        this.launchersList.Add(item.Name);
                    }
                }
            }

            var projectInfo = new DirectoryInfo(this.projectFolderPath);
            // Searches all subfolders, so csproj and packages.config files inside launcher folders
            // are collected too.
            var files = projectInfo.GetFiles("*.*", SearchOption.AllDirectories);
            // Keeps files whose extension is exactly ".csproj" or whose name is exactly
            // "packages.config"; both are ordinal, case sensitive comparisons.
            this.otherFiles = files.Where(f => f.Extension == CSPROJ || f.Name == NUGET_CONF_FILE).ToList();

            // resourcePath is relative to the project folder. If the old project has no
            // ResourcesPath, the content check below fails and the upgrade stops before anything
            // is written.
            string contentFolder = Path.Combine(this.projectFolderPath, this.oldWeprojData.resourcePath);
            if (!Directory.Exists(contentFolder))
            {
                throw new System.Exception("Content path doen't exists");
            }

            DirectoryInfo sourceFolderInfo = new DirectoryInfo(contentFolder);
            if (sourceFolderInfo == null)
            {
                throw new System.Exception("Is not possible to read Content folder");
            }

            // Only files whose extension is exactly ".winfo" are read; the extension comparison is
            // case sensitive.
            List<FileInfo> assetFiles = sourceFolderInfo.GetFiles("*.*", SearchOption.AllDirectories).Where(f => f.Extension == WINFO).ToList();
            this.winfoData = new Dictionary<string, AssetData>();
            // Each metadata file is parsed on its own. A malformed one makes XDocument.Load throw
            // and stops the read partway, with this.winfoData only partly filled.
            foreach (var assetFile in assetFiles)
            {
                // Reuses the doc variable that held the project file, which is no longer needed at
                // this point.
                doc = XDocument.Load(assetFile.FullName);
                // GetWinfoData looks up the same Asset node again from the document it is given.
                var assetNode = GetNode(doc.Root, xmlModelsNameSpace, "Asset");
                // The xsi:type attribute is read only when the Asset node has text content; an
                // empty Asset node yields a null type and is then treated as an unknown asset.
                var assetType = !string.IsNullOrEmpty(assetNode.Value) ? assetNode.Attribute(XName.Get("type", "http://www.w3.org/2001/XMLSchema-instance")).Value : null;

                // This local winfoData shadows the field of the same name, which is why the
                // dictionary is reached through this.winfoData below.
                var winfoData = GetWinfoData(assetType, doc);
                if (winfoData != null)
                {
                    // Keyed by full path, so each metadata file is rewritten in place later. A
                    // path cannot repeat, so Add does not throw for duplicates here.
                    this.winfoData.Add(assetFile.FullName, winfoData);
                }
            }
        }

        /// <summary>
        /// Builds the typed data for one asset from its old .winfo document. The type strings carry
        /// the "d2p1" prefix exactly as it appears in the old files, so a file that uses a
        /// different prefix falls through to UnknownData.
        /// </summary>
        private AssetData GetWinfoData(string assetType, XDocument xdoc)
        {
            AssetData data = null;
            // Three namespaces are in play: the root model for Asset, Id and Thumbnail; the assets
            // model for asset-level fields and the Profiles container; the profiles model for each
            // profile element and its settings.
            string xmlModelsNameSpace = "WaveEngine.Framework.Models";
            string xmlModelsAssetsNameSpace = "WaveEngine.Framework.Models.Assets";
            string xmlModelsProfilesNameSpace = "WaveEngine.Framework.Models.Profiles";

            // Found again from the document root, independently of the lookup the caller made for
            // the type attribute.
            var assetNode = GetNode(xdoc.Root, xmlModelsNameSpace, "Asset");

            // Type strings are compared ordinally, so both case and prefix must match exactly for
            // a branch to be taken.
            if (assetType == "d2p1:Texture")
            {
                var textureData = new TextureData();
                // Height and width sit on the asset itself, while compression, mipmap, scaling and
                // output options sit on its texture profile.
                textureData.height = GetNodeValue(assetNode, xmlModelsAssetsNameSpace, "Height");
                textureData.width = GetNodeValue(assetNode, xmlModelsAssetsNameSpace, "Width");

                // The Profiles container is in the assets namespace, but the profile element
                // inside it and that element's settings are in the profiles namespace.
                var profilesNode = GetNode(assetNode, xmlModelsAssetsNameSpace, "Profiles");
                // Settings are taken only from the first matching profile node, because the 2.0.6
                // format held a single profile per asset.
                var textureProfileNode = GetNode(profilesNode, xmlModelsProfilesNameSpace, "TextureProfile");
                textureData.zipCompress = GetNodeValue(textureProfileNode, xmlModelsProfilesNameSpace, "ZipCompress");
                textureData.antialiasType = GetNodeValue(textureProfileNode, xmlModelsProfilesNameSpace, "AntialiasType");
                textureData.generateMipmaps = GetNodeValue(textureProfileNode, xmlModelsProfilesNameSpace, "GenerateMipMaps");
                textureData.outputFormat = GetNodeValue(textureProfileNode, xmlModelsProfilesNameSpace, "OutputFormat");
                textureData.premultipliedAlpha = GetNodeValue(textureProfileNode, xmlModelsProfilesNameSpace, "PremultipliedAlpha");
                textureData.scaledHeight = GetNodeValue(textureProfileNode, xmlModelsProfilesNameSpace, "ScaledHeight");
                textureData.scalePercentage = GetNodeValue(textureProfileNode, xmlModelsProfilesNameSpace, "ScaledPercentage");
                textureData.scaledWidth = GetNodeValue(textureProfileNode, xmlModelsProfilesNameSpace, "ScaledWidth");
                textureData.scalingType = GetNodeValue(textureProfileNode, xmlModelsProfilesNameSpace, "ScalingType");
                data = textureData;
            }
            else if (assetType == "d2p1:Sound")
            {
                var soundData = new SoundData();
                // Bits, channels, duration and sample rate describe the source audio and come from
                // the asset node; only zip compression, audio quality and channel format come from
                // the profile.
                soundData.bits = GetNodeValue(assetNode, xmlModelsAssetsNameSpace, "Bits");
                soundData.channels = GetNodeValue(assetNode, xmlModelsAssetsNameSpace, "Channels");
                soundData.duration = GetNodeValue(assetNode, xmlModelsAssetsNameSpace, "Duration");
                soundData.sampleRate = GetNodeValue(assetNode, xmlModelsAssetsNameSpace, "SampleRate");

                var profilesNode = GetNode(assetNode, xmlModelsAssetsNameSpace, "Profiles");
                var soundProfileNode = GetNode(profilesNode, xmlModelsProfilesNameSpace, "SoundProfile");
                soundData.zipCompress = GetNodeValue(soundProfileNode, xmlModelsProfilesNameSpace, "ZipCompress");
                soundData.audioQuality = GetNodeValue(soundProfileNode, xmlModelsProfilesNameSpace, "AudioQuality");
                soundData.channelFormat = GetNodeValue(soundProfileNode, xmlModelsProfilesNameSpace, "ChannelFormat");
                data = soundData;
            }
            else if (assetType == "d2p1:Model")
            {
                var modelData = new ModelData();
                // Frame rate and the animated flag come from the asset node, while the frame count
                // and the export options come from the model profile.
                modelData.framesPerSecond = GetNodeValue(assetNode, xmlModelsAssetsNameSpace, "FramesPerSecond");
                modelData.isAnimated = GetNodeValue(assetNode, xmlModelsAssetsNameSpace, "IsAnimated");
                // Materials, meshes and similar nodes are kept as whole XML fragments and pasted
                // into the new template unchanged, not parsed field by field.
                modelData.materialsNode = GetNodeAsString(assetNode, xmlModelsAssetsNameSpace, "Materials");
                modelData.meshesNode = GetNodeAsString(assetNode, xmlModelsAssetsNameSpace, "Meshes");

                var profilesNode = GetNode(assetNode, xmlModelsAssetsNameSpace, "Profiles");
                var modelProfileNode = GetNode(profilesNode, xmlModelsProfilesNameSpace, "ModelProfile");
                modelData.zipCompress = GetNodeValue(modelProfileNode, xmlModelsProfilesNameSpace, "ZipCompress");
                // The profile's Animations element is taken whole, child elements included, so
                // that it can be pasted back as a fragment.
                var animationsString = GetNodeAsString(modelProfileNode, xmlModelsProfilesNameSpace, "Animations");
                // In the old file the animations fragment carries the d3p1 prefix. It is renamed
                // to d2p1 so that it matches the prefix used at the place where it is pasted in
                // the new template.
                modelData.animationsNode = animationsString.Replace("d3p1:Animations", "d2p1:Animations");
                modelData.exportAnimations = GetNodeValue(modelProfileNode, xmlModelsProfilesNameSpace, "ExportAnimations");
                modelData.fullBoneWeights = GetNodeValue(modelProfileNode, xmlModelsProfilesNameSpace, "FullBoneWeights");
                modelData.generateTangentSpace = GetNodeValue(modelProfileNode, xmlModelsProfilesNameSpace, "GenerateTangentSpace");
                modelData.numFrames = GetNodeValue(modelProfileNode, xmlModelsProfilesNameSpace, "NumFrames");
                modelData.swapWindingOrder = GetNodeValue(modelProfileNode, xmlModelsProfilesNameSpace, "SwapWindingOrder");
                data = modelData;
            }
            else if (assetType == "d2p1:SpriteSheet")
            {
                var spriteSheetData = new SpriteSheetData();
                // Unlike the model branch, this Animations fragment comes from the asset node and
                // keeps its prefix as written.
                spriteSheetData.animationsNode = GetNodeAsString(assetNode, xmlModelsAssetsNameSpace, "Animations");

                var profilesNode = GetNode(assetNode, xmlModelsAssetsNameSpace, "Profiles");
                var atlasProfileNode = GetNode(profilesNode, xmlModelsProfilesNameSpace, "AtlasProfile");
                // All packing options, size limits and the output format come from the atlas
                // profile; only animations, resources, static and status come from the asset node.
                spriteSheetData.zipCompress = GetNodeValue(atlasProfileNode, xmlModelsProfilesNameSpace, "ZipCompress");
                spriteSheetData.forceSquare = GetNodeValue(atlasProfileNode, xmlModelsProfilesNameSpace, "ForceSquare");
                spriteSheetData.generateMipMaps = GetNodeValue(atlasProfileNode, xmlModelsProfilesNameSpace, "GenerateMipMaps");
                spriteSheetData.height = GetNodeValue(atlasProfileNode, xmlModelsProfilesNameSpace, "Height");
                spriteSheetData.keepOrder = GetNodeValue(atlasProfileNode, xmlModelsProfilesNameSpace, "KeepOrder");
                spriteSheetData.maxHeight = GetNodeValue(atlasProfileNode, xmlModelsProfilesNameSpace, "MaxHeight");
                spriteSheetData.maxWidth = GetNodeValue(atlasProfileNode, xmlModelsProfilesNameSpace, "MaxWidth");
                spriteSheetData.outputFormat = GetNodeValue(atlasProfileNode, xmlModelsProfilesNameSpace, "OutputFormat");
                spriteSheetData.padding = GetNodeValue(atlasProfileNode, xmlModelsProfilesNameSpace, "Padding");
                spriteSheetData.requiresPowerOfTwo = GetNodeValue(atlasProfileNode, xmlModelsProfilesNameSpace, "RequiresPowerOfTwo");
                spriteSheetData.spacing = GetNodeValue(atlasProfileNode, xmlModelsProfilesNameSpace, "Spacing");
                spriteSheetData.width = GetNodeValue(atlasProfileNode, xmlModelsProfilesNameSpace, "Width");

                spriteSheetData.ResourcesNode = GetNodeAsString(assetNode, xmlModelsAssetsNameSpace, "Resources");
                // Older sprite sheets may lack a Static node; this default fragment makes it false
                // rather than leaving a gap in the template.
                spriteSheetData.@static = GetNodeAsString(assetNode, xmlModelsAssetsNameSpace, "Static", "<d2p1:Static>false</d2p1:Static>");
                // Status is read as element text, unlike the neighbouring Resources and Static,
                // which are fragments.
                spriteSheetData.status = GetNodeValue(assetNode, xmlModelsAssetsNameSpace, "Status");
                data = spriteSheetData;
            }
            else if (assetType == "d2p1:CubeMap")
            {
                // Cube maps take every own setting from their profile; only the shared id and
                // thumbnail come from the document root after the branch.
                var cubemapData = new CubemapData();
                var profilesNode = GetNode(assetNode, xmlModelsAssetsNameSpace, "Profiles");
                var cubeMapProfileNode = GetNode(profilesNode, xmlModelsProfilesNameSpace, "CubeMapProfile");
                cubemapData.zipCompress = GetNodeValue(cubeMapProfileNode, xmlModelsProfilesNameSpace, "ZipCompress");
                cubemapData.antialiasType = GetNodeValue(cubeMapProfileNode, xmlModelsProfilesNameSpace, "AntialiasType");
                cubemapData.outputFormat = GetNodeValue(cubeMapProfileNode, xmlModelsProfilesNameSpace, "OutputFormat");
                cubemapData.size = GetNodeValue(cubeMapProfileNode, xmlModelsProfilesNameSpace, "Size");
                data = cubemapData;
            }
            else if (assetType == "d2p1:Font")
            {
                var fontData = new FontData();
                var profilesNode = GetNode(assetNode, xmlModelsAssetsNameSpace, "Profiles");
                var fontProfileNode = GetNode(profilesNode, xmlModelsProfilesNameSpace, "FontProfile");
                fontData.zipCompress = GetNodeValue(fontProfileNode, xmlModelsProfilesNameSpace, "ZipCompress");
                fontData.characterSet = GetNodeValue(fontProfileNode, xmlModelsProfilesNameSpace, "CharacterSet");
                // Custom set and default character are kept as fragments, so their template slots
                // receive whole elements; the remaining font settings are plain text.
                fontData.customSet = GetNodeAsString(fontProfileNode, xmlModelsProfilesNameSpace, "CustomSet");
                fontData.defaultCharacter = GetNodeAsString(fontProfileNode, xmlModelsProfilesNameSpace, "DefaultCharacter");
                fontData.fontFamily = GetNodeValue(fontProfileNode, xmlModelsProfilesNameSpace, "FontFamily");
                fontData.fontSize = GetNodeValue(fontProfileNode, xmlModelsProfilesNameSpace, "FontSize");
                fontData.innerSpacing = GetNodeValue(fontProfileNode, xmlModelsProfilesNameSpace, "InnerSpacing");
                fontData.spacing = GetNodeValue(fontProfileNode, xmlModelsProfilesNameSpace, "Spacing");
                data = fontData;
            }
            else
            {
                // Any other type, including a null one, still gets an id so its .winfo can be
                // rewritten from the generic template.
                data = new UnknownData();
            }

            // data is never null at this point, since every branch above assigns it, so this check
            // always passes.
            if (data != null)
            {
                // Id and Thumbnail sit directly under the document root in the root model
                // namespace for every asset kind, so they are set once after the branch. For
                // UnknownData they are the only fields filled.
                data.id = GetNodeValue(xdoc.Root, xmlModelsNameSpace, "Id");
                data.thumbnail = GetNodeAsString(xdoc.Root, xmlModelsNameSpace, "Thumbnail");
            }

            return data;
        }

        /// <summary>
        /// Writes the project file first, then the C# project and package files, then every asset's
        /// metadata file. Each file is overwritten in place with no backup, so a failure part way
        /// leaves the project half upgraded.
        /// </summary>
        public override void WriteOutFormat()
        {
            // Starts empty; with no recognised launchers the project template's profiles slot is
            // filled with this empty string.
            string profilesData = string.Empty;

            foreach (var launchPlatform in this.launchersList)
            {
                // The launcher list only ever holds "iOS", so this mapping has no effect; the
                // profile is written with the "iOS" spelling that the platform type reads.
                var platform = launchPlatform == "IOS" ? "iOS" : launchPlatform;
                // Each block is followed by a newline. For launchers Windows then Android the
                // result is the Windows block, a newline, the Android block and another newline.
                profilesData += this.GetProfileByPlatform(platform) + "\n";
            }

            // Template paths are relative, so they resolve against the process working directory,
            // not the project.
            string weprojContent = File.ReadAllText(Path.Combine(TemplatesFolder, "ProjectTemplate.weproj"));
            // Each tuple pairs a template token with its replacement text; ReplaceTemplateValues
            // applies the whole list to the loaded template.
            var weprojValues = new List<Tuple<string, string>>
            {
                new Tuple<string, string>(safeId, this.oldWeprojData.id),
                new Tuple<string, string>(safeWeprojResources, this.oldWeprojData.resourcePath),
                new Tuple<string, string>(safeprofiles, profilesData),
                new Tuple<string, string>(safeWeprojVersion, OutVersion)
            };

            // The id and resource path are copied from the old project; only the profiles and the
            // version are new.
            weprojContent = ReplaceTemplateValues(weprojContent, weprojValues);
            File.WriteAllText(this.projectWeprojPath, weprojContent);

            // Every file here matched one of the two tests in ReadInFormat, so each one takes
            // exactly one of the branches below.
            foreach (var file in this.otherFiles)
            {
                if (file.Extension == CSPROJ)
                {
                    // UpgradeCSPROJFile and UpgradeNugetConfigFile come from the base class; both
                    // receive the same resolved OutVersion.
                    this.UpgradeCSPROJFile(file, OutVersion);
                }
                else if (file.Name == NUGET_CONF_FILE)
                {
                    this.UpgradeNugetConfigFile(file, OutVersion);
                }
            }

            // The dictionary is only read inside the loop, so enumerating its keys while indexing
            // it does not throw; writes follow its enumeration order.
            foreach (var assetPath in winfoData.Keys)
            {
                var asset = winfoData[assetPath];
                // Dispatches on the record's runtime type; a record that matches none of the
                // checks is skipped and its .winfo stays as it was.
                if (asset is TextureData)
                {
                    var textureData = asset as TextureData;
                    this.WriteTextureWinfo(textureData, assetPath);
                }
                else if (asset is SoundData)
                {
                    var soundData = asset as SoundData;
                    this.WriteSoundWinfo(soundData, assetPath);
                }
                else if (asset is SpriteSheetData)
                {
                    var spriteSheetData = asset as SpriteSheetData;
                    this.WriteSpriteSheetWinfo(spriteSheetData, assetPath);
                }
                else if (asset is ModelData)
                {
                    var modelData = asset as ModelData;
                    this.WriteModelWinfo(modelData, assetPath);
                }
                else if (asset is CubemapData)
                {
                    var cubemapData = asset as CubemapData;
                    this.WriteCubemapWinfo(cubemapData, assetPath);
                }
                else if (asset is FontData)
                {
                    var fontData = asset as FontData;
                    this.WriteFontWinfo(fontData, assetPath);
                }
                else if (asset is UnknownData)
                {
                    var unknownData = asset as UnknownData;
                    this.WriteUnknownWinfo(unknownData, assetPath);
                }
            }
        }

        /// <summary>
        /// Rewrites a texture .winfo from its template. Each placeholder takes the raw text read
        /// from the old file.
        /// </summary>
        private void WriteTextureWinfo(TextureData oldData, string filePath)
        {
            // The template is read from disk on every call, once per texture asset.
            string assetContent = File.ReadAllText(Path.Combine(TemplatesFolder, "TextureTemplate.txt"));

            var valuesTemplate = new List<Tuple<string, string>>
            {
                new Tuple<string, string>(safeId, oldData.id),
                new Tuple<string, string>(safeOutputFormat, oldData.outputFormat),
                new Tuple<string, string>(safeScaledHeight, oldData.scaledHeight),
                new Tuple<string, string>(safeScaledPercentage, oldData.scalePercentage),
                new Tuple<string, string>(safeScaledWidth, oldData.scaledWidth),
                new Tuple<string, string>(safeScalingType, oldData.scalingType),
                new Tuple<string, string>(safeZipCompress, oldData.zipCompress),
                new Tuple<string, string>(safeAntialiasType, oldData.antialiasType),
                new Tuple<string, string>(safeGenerateMipMaps, oldData.generateMipmaps),
                new Tuple<string, string>(safeHeight, oldData.height),
                new Tuple<string, string>(safePremultipliedAlpha, oldData.premultipliedAlpha),
                new Tuple<string, string>(safeWidth, oldData.width),
                new Tuple<string, string>(safeThumbnail, oldData.thumbnail)
            };

            // The filled text replaces the old .winfo at the same full path it was read from, so
            // its name and folder stay the same.
            assetContent = ReplaceTemplateValues(assetContent, valuesTemplate);
            File.WriteAllText(filePath, assetContent);
        }

        private void WriteSoundWinfo(SoundData oldData, string filePath)
        {
            // This template is given no thumbnail value.
            string assetContent = File.ReadAllText(Path.Combine(TemplatesFolder, "SoundTemplate.txt"));

            // Apart from the id and zip compression tokens, every token in this list is used only
            // by the sound template.
            var valuesTemplate = new List<Tuple<string, string>>
            {
                new Tuple<string, string>(safeId, oldData.id),
                new Tuple<string, string>(safeAudioQuality, oldData.audioQuality),
                new Tuple<string, string>(safeChannelFormat, oldData.channelFormat),
                new Tuple<string, string>(safeZipCompress, oldData.zipCompress),
                new Tuple<string, string>(safeBits, oldData.bits),
                new Tuple<string, string>(safeChannels, oldData.channels),
                new Tuple<string, string>(safeDuration, oldData.duration),
                new Tuple<string, string>(safeSampleRate, oldData.sampleRate),
            };

            assetContent = ReplaceTemplateValues(assetContent, valuesTemplate);
            File.WriteAllText(filePath, assetContent);
        }

        private void WriteSpriteSheetWinfo(SpriteSheetData oldData, string filePath)
        {
            string assetContent = File.ReadAllText(Path.Combine(TemplatesFolder, "SpriteSheetTemplate.txt"));

            // Animations, Resources and Static are inserted as raw XML fragments; the other values
            // are inserted as element text.
            var valuesTemplate = new List<Tuple<string, string>>
            {
                new Tuple<string, string>(safeId, oldData.id),
                new Tuple<string, string>(safeOutputFormat, oldData.outputFormat),
                new Tuple<string, string>(safeForcesSquare, oldData.forceSquare),
                new Tuple<string, string>(safeRequiresPowerOfTwo, oldData.requiresPowerOfTwo),
                new Tuple<string, string>(safeZipCompress, oldData.zipCompress),
                new Tuple<string, string>(safeGenerateMipMaps, oldData.generateMipMaps),
                new Tuple<string, string>(safeHeight, oldData.height),
                new Tuple<string, string>(safeWidth, oldData.width),
                new Tuple<string, string>(safeAnimations, oldData.animationsNode),
                new Tuple<string, string>(safeKeepOrder, oldData.keepOrder),
                new Tuple<string, string>(safeMaxHeight, oldData.maxHeight),
                new Tuple<string, string>(safeMaxWidth, oldData.maxWidth),
                new Tuple<string, string>(safePadding, oldData.padding),
                new Tuple<string, string>(safeResources, oldData.ResourcesNode),
                new Tuple<string, string>(safeSpacing, oldData.spacing),
                new Tuple<string, string>(safeStatic, oldData.@static),
                new Tuple<string, string>(safeStatus, oldData.status),
                new Tuple<string, string>(safeThumbnail, oldData.thumbnail)

            };

            assetContent = ReplaceTemplateValues(assetContent, valuesTemplate);
            File.WriteAllText(filePath, assetContent);
        }

        private void WriteModelWinfo(ModelData oldData, string filePath)
        {
            string assetContent = File.ReadAllText(Path.Combine(TemplatesFolder, "ModelTemplate.txt"));

            // Materials, meshes and the renamed animations fragment go in as XML; the remaining
            // slots take element text.
            var valuesTemplate = new List<Tuple<string, string>>
            {
                new Tuple<string, string>(safeId, oldData.id),
                new Tuple<string, string>(safeFullBoneWeights, oldData.fullBoneWeights),
                new Tuple<string, string>(safeZipCompress, oldData.zipCompress),
                new Tuple<string, string>(safeAnimations, oldData.animationsNode),
                new Tuple<string, string>(safeExportAnimations, oldData.exportAnimations),
                new Tuple<string, string>(safeFramesPerSeconds, oldData.framesPerSecond),
                new Tuple<string, string>(safeGenerateTangentSpace, oldData.generateTangentSpace),
                new Tuple<string, string>(safeIsAnimated, oldData.isAnimated),
                new Tuple<string, string>(safeMaterials, oldData.materialsNode),
                new Tuple<string, string>(safeMeshes, oldData.meshesNode),
                new Tuple<string, string>(safeNumFrames, oldData.numFrames),
                new Tuple<string, string>(safeSwapWindingOrder, oldData.swapWindingOrder),
                new Tuple<string, string>(safeThumbnail, oldData.thumbnail)

            };

            assetContent = ReplaceTemplateValues(assetContent, valuesTemplate);
            File.WriteAllText(filePath, assetContent);
        }

        private void WriteCubemapWinfo(CubemapData oldData, string filePath)
        {
            string assetContent = File.ReadAllText(Path.Combine(TemplatesFolder, "CubemapTemplate.txt"));

            // Cube maps reuse the texture tokens for output format, zip compression and
            // antialiasing, plus their own size token.
            var valuesTemplate = new List<Tuple<string, string>>
            {
                new Tuple<string, string>(safeId, oldData.id),
                new Tuple<string, string>(safeOutputFormat, oldData.outputFormat),
                new Tuple<string, string>(safeSize, oldData.size),
                new Tuple<string, string>(safeZipCompress, oldData.zipCompress),
                new Tuple<string, string>(safeAntialiasType, oldData.antialiasType),
                new Tuple<string, string>(safeThumbnail, oldData.thumbnail)
            };

            assetContent = ReplaceTemplateValues(assetContent, valuesTemplate);
            File.WriteAllText(filePath, assetContent);
        }

        private void WriteFontWinfo(FontData oldData, string filePath)
        {
            string assetContent = File.ReadAllText(Path.Combine(TemplatesFolder, "FontTemplate.txt"));

            // Font records also carry a thumbnail from GetWinfoData, but it is not among these
            // values.
            var valuesTemplate = new List<Tuple<string, string>>
            {
                new Tuple<string, string>(safeId, oldData.id),
                new Tuple<string, string>(safeZipCompress, oldData.zipCompress),
                new Tuple<string, string>(safeCharacterSet, oldData.characterSet),
                new Tuple<string, string>(safeCustomSet, oldData.customSet),
                new Tuple<string, string>(safeDefaultCharacter, oldData.defaultCharacter),
                new Tuple<string, string>(safeFontFamily, oldData.fontFamily),
                new Tuple<string, string>(safeFontSize, oldData.fontSize),
                new Tuple<string, string>(safeInnerSpacing, oldData.innerSpacing),
                new Tuple<string, string>(safeSpacing, oldData.spacing)
            };

            assetContent = ReplaceTemplateValues(assetContent, valuesTemplate);
            File.WriteAllText(filePath, assetContent);
        }

        /// <summary>
        /// Keeps only the id; any other settings of an unrecognised asset are dropped.
        /// </summary>
        private void WriteUnknownWinfo(UnknownData oldData, string filePath)
        {
            string assetContent = File.ReadAllText(Path.Combine(TemplatesFolder, "UnknownTemplate.txt"));

            // Id is the only value; an UnknownData built for an asset with no type still has the
            // id read from the document root.
            var valuesTemplate = new List<Tuple<string, string>>
            {
                new Tuple<string, string>(safeId, oldData.id)
            };

            assetContent = ReplaceTemplateValues(assetContent, valuesTemplate);
            File.WriteAllText(filePath, assetContent);
        }

        /// <summary>
        /// Builds one profile XML block. Profile name and platform name are the same string, for
        /// example "Windows" gives the pair R8G8B8A8 and DXT5.
        /// </summary>
        private string GetProfileByPlatform(string platformName)
        {
            // Read from disk once per platform, so a project with four launchers reads this
            // template four times.
            var profileTemplate = File.ReadAllText(Path.Combine(TemplatesFolder, "ProfileTemplate.txt"));

            var valuesList = new List<Tuple<string, string>>();
            // Both tokens get the same string; for instance "Android" fills the profile name and
            // the platform name alike.
            valuesList.Add(new Tuple<string, string>(safeProfileName, platformName));
            valuesList.Add(new Tuple<string, string>(safePlatformName, platformName));

            // Used for any platform not listed below.
            string alphaCompression = "R8G8B8A8";
            string nonAlphaCompression = "R8G8B8A8";
            // Comparisons are exact and case sensitive, so a name that matches no branch keeps the
            // R8G8B8A8 pair set above.
            if (platformName == "Windows")
            {
                alphaCompression = "R8G8B8A8";
                nonAlphaCompression = "DXT5";
            }
            else if (platformName == "Android")
            {
                // Android pairs R4G4B4A4 in the alpha slot with ETC1RGB8 in the non-alpha slot.
                alphaCompression = "R4G4B4A4";
                nonAlphaCompression = "ETC1RGB8";
            }
            else if (platformName == "iOS")
            {
                // iOS pairs R5G6B5 in the alpha slot with R4G4B4A4 in the non-alpha slot.
                alphaCompression = "R5G6B5";
                nonAlphaCompression = "R4G4B4A4";
            }
            else if (platformName == "Linux")
            {
                // Linux and MacOS end with the same R8G8B8A8 pair as the default.
                alphaCompression = "R8G8B8A8";
                nonAlphaCompression = "R8G8B8A8";
            }
            else if (platformName == "MacOS")
            {
                alphaCompression = "R8G8B8A8";
                nonAlphaCompression = "R8G8B8A8";
            }
            else if (platformName == "UWP")
            {
                // UWP differs from Windows only in the alpha slot: DXT1 instead of R8G8B8A8, with
                // DXT5 in the non-alpha slot for both.
                alphaCompression = "DXT1";
                nonAlphaCompression = "DXT5";
            }

            // The chosen pair fills the two compression tokens of the profile template.
            valuesList.Add(new Tuple<string, string>(safeAlphaCompression, alphaCompression));
            valuesList.Add(new Tuple<string, string>(safeNonAlphaCompression, nonAlphaCompression));

            // Returns the filled block with no trailing newline; WriteOutFormat adds one after
            // each block.
            profileTemplate = ReplaceTemplateValues(profileTemplate, valuesList);
            return profileTemplate;
        }
    }
}
