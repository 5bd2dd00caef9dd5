/*
 * Represents the open project file and the state tied to it. That state covers Id-keyed lookups of
 * scenes, assets, materials and prefabs, filled as those view models are constructed, plus the
 * resources folder tree, the game info file and the platform's solution file next to the project.
 * Setup happens in stages. The constructor checks that the file exists, finds the solution and
 * creates the intermediate directory. Load then reads the model and fills in missing defaults,
 * saving if any were added. CheckResourceFolder and CheckGameInfo finally build the folder tree
 * and the game info. Lookups walk the folder tree depth-first, and Refresh rescans it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Shared.ViewModels;
using WaveEngine.Common;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Settings;
using WaveEngine.Framework.Models.Settings.Categories;
using WaveEngine.Framework.Services;

namespace WaveEditor.Core.ViewModels
{    
    public class ProjectVM : FileVM<ProjectModel>
    {
        /// <summary>
        /// Joined to the solution file's directory to form IntermediateDirectory.
        /// </summary>
        private const string IntermediatePath = "Intermediate/";

        private Dictionary<string, SceneVM> scenes;
        private Dictionary<string, AssetVM> assets;
        private Dictionary<string, MaterialVM> materials;
        private Dictionary<string, PrefabVM> prefabs;

        private AssetFolderVM resourceFolder;        

        private string slnPath;

        /// <summary>
        /// Starts false; no code here sets it to true.
        /// </summary>
        private bool madeChanges;

        public string IntermediateDirectory { get; private set; }

        public bool IsRefreshing { get; private set; }
        
        /// <summary>
        /// Null until CheckGameInfo has created GameInfo with settings.
        /// </summary>
        public List<RenderLayerDescription> RenderLayers
        {
            get
            {
                return this.GameInfo?.Settings?.RenderLayers;
            }
        }

        public string WaveVersion
        {
            get
            {
                return this.model.WaveVersion;
            }

            private set
            {
                this.model.WaveVersion = value;
            }
        }

        public string AbsoluteResourcesPath { get; private set; }

        public string AbsoluteGameInfoPath { get; private set; }

        public string SolutionDirectory { get; private set; }        

        /// <summary>
        /// The indexer throws if no "Profiles" category exists, and the as-cast gives null if that
        /// category has another type.
        /// </summary>
        public ProfilesData ProfilesData
        {
            get
            {
                return this.Settings.Categories["Profiles"] as ProfilesData;
            }
        }        

        public string ResourcesPath
        {
            get
            {
                return this.model.ResourcesPath;
            }

            private set
            {
                this.model.ResourcesPath = value;
            }
        }

        public string GameInfoPath
        {
            get
            {
                return this.model.GameInfoPath;
            }

            private set
            {
                this.model.GameInfoPath = value;
            }
        }

        public AssetFolderVM ResourceFolder
        {
            get
            {
                return this.resourceFolder;
            }
            set
            {
                this.resourceFolder = value;
            }
        }        

        public ProjectSettings Settings
        {
            get
            {
                return this.model.Settings;
            }
            set
            {
                this.model.Settings = value;
            }
        }

        public GameInfoVM GameInfo { get; private set; }

        public Dictionary<string, SceneVM> Scenes
        {
            get
            {
                return this.scenes;
            }
        }

        public Dictionary<string, PrefabVM> Prefabs
        {
            get
            {
                return this.prefabs;
            }
        }

        public Dictionary<string, AssetVM> Assets
        {
            get
            {
                return this.assets;
            }
        }

        /// <summary>
        /// Intentionally empty: the project file is never deleted through this view model.
        /// </summary>
        public override void Delete()
        {
        }

        /// <summary>
        /// The project file stays where it is, as with Delete.
        /// </summary>
        public override void MoveTo(AssetFolderVM newParentFolder)
        {
        }

        public Dictionary<string, MaterialVM> Materials
        {
            get
            {
                return this.materials;
            }
        }

        public string SlnPath
        {
            get
            {
                return this.slnPath;
            }

            set
            {
                this.slnPath = value;
            }
        }

        public bool MadeChanges
        {
            get
            {
                return this.madeChanges;
            }

            set
            {
                this.madeChanges = value;
            }
        }

        /// <summary>
        /// Throws ArgumentException if the file is missing. The lookup dictionaries are created
        /// first so asset view models can register in them. If no solution file is found,
        /// SolutionDirectory, Name and IntermediateDirectory stay unset, but construction still
        /// succeeds.
        /// </summary>
        public ProjectVM(string projectPath)
            : base(new ProjectModel())
        {
            if (File.Exists(projectPath))
            {
                this.FullPath = FileUtils.ToForwardSlash(projectPath);
                this.slnPath = string.Empty;
                this.scenes = new Dictionary<string, SceneVM>();
                this.assets = new Dictionary<string, AssetVM>();
                this.materials = new Dictionary<string, MaterialVM>();
                this.prefabs = new Dictionary<string, PrefabVM>();

                this.SlnPath = GetSlnFilePath(projectPath);
                if (!string.IsNullOrEmpty(this.slnPath))
                {
                    this.SolutionDirectory = FileUtils.ToForwardSlash(Path.GetDirectoryName(this.SlnPath));

                    this.Name = Path.GetFileNameWithoutExtension(this.FullPath);

                    this.IntermediateDirectory = GetTempPath(this.slnPath);

                    this.madeChanges = false;
                }
            }
            else
            {
                throw new ArgumentException(projectPath + " does not exist");
            }
        }

        /// <summary>
        /// Succeeds when path/name does not exist or is an empty directory; error is then null. A
        /// folder containing even one file or subfolder returns false with "Project folder not
        /// empty".
        /// </summary>
        public static bool CheckPath(string path, string name, out string error)
        {
            string completePath = Path.Combine(path, name);
            error = null;

            if (Directory.Exists(completePath))
            {
                string[] files = Directory.GetFiles(completePath);
                string[] dirs = Directory.GetDirectories(completePath);

                if (files.Length != 0 || dirs.Length != 0)
                {
                    error = "Project folder not empty";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Must run after the constructor, since it reads FullPath and uses Name for the default
        /// game info file. A newly generated Id does not on its own mark the model as modified.
        /// </summary>
        public void Load()
        {
            using (FileStream wePorjFile = new FileStream(this.FullPath, FileMode.Open))
            {
                this.Model = WaveEditorServices.SerializationService.Deserialize<ProjectModel>(wePorjFile);
            }

            if (string.IsNullOrEmpty(this.model.Id))
            {
                this.model.Id = Guid.NewGuid().ToString();
            }

            if (string.IsNullOrEmpty(this.WaveVersion))
            {
                // The converter is asked for the version first; if it returns null, the first
                // known version is used.
                var waveVersion = WaveEditorServices.ConverterService.ProjectWaveVersion(this.FullPath);
                if (waveVersion == null)
                {
                    waveVersion = WaveEditorServices.ProjectService.Versions.FirstOrDefault();
                }

                this.WaveVersion = waveVersion;
            }

            // The settings consistency check decides the initial value of modified, and the path
            // defaults below can only add to it.
            bool modified = this.Settings.CheckConsistency();
            if (string.IsNullOrEmpty(this.ResourcesPath))
            {
                this.ResourcesPath = "Resources";
                modified = true;
            }

            // Relative paths resolve against the project file's directory. For example,
            // "C:/Games/Demo/Demo.weproj" with "Resources" gives "C:/Games/Demo/Resources".
            this.AbsoluteResourcesPath = FileUtils.PathCombine(Path.GetDirectoryName(this.FullPath), this.ResourcesPath);

            if (string.IsNullOrEmpty(this.GameInfoPath))
            {
                // A project named "Demo" with no game info path gets "Demo.wgame".
                this.GameInfoPath = $"{this.Name}.wgame";
                modified = true;
            }

            this.AbsoluteGameInfoPath = FileUtils.PathCombine(Path.GetDirectoryName(this.FullPath), this.GameInfoPath);
            
            if (modified)
            {
                this.Save();
            }
        }

        /// <summary>
        /// Needs AbsoluteResourcesPath from Load. The folder is created when missing, and a fresh
        /// tree then replaces any earlier one.
        /// </summary>
        public void CheckResourceFolder()
        {
            if (!Directory.Exists(this.AbsoluteResourcesPath))
            {
                WaveEditorServices.ProjectService.CreateResources(this.AbsoluteResourcesPath);
            }

            this.resourceFolder = new AssetFolderVM(this.AbsoluteResourcesPath);
        }

        /// <summary>
        /// Needs AbsoluteGameInfoPath from Load. Each call replaces GameInfo with a newly loaded
        /// instance.
        /// </summary>
        public void CheckGameInfo(bool loadServices)
        {
            this.GameInfo = new GameInfoVM(this.AbsoluteGameInfoPath);
            this.GameInfo.Load(loadServices);
        }

        /// <summary>
        /// Searches depth-first from baseFolder, or from the resource folder when none is given,
        /// comparing FullPath as an exact string. The first match is returned, or null if there is
        /// none. Without a baseFolder, CheckResourceFolder must have run.
        /// </summary>
        public AssetFolderVM GetFolderByPath(string folderPath, AssetFolderVM baseFolder = null)
        {
            var root = baseFolder != null ? baseFolder : this.resourceFolder;            

            AssetFolderVM result = null;
            if (root.FullPath == folderPath)
            {
                result = root;
            }
            else
            {
                foreach (var folderVM in root.FoldersVM)
                {
                    result = this.GetFolderByPath(folderPath, folderVM);

                    if (result != null)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the same depth-first search as GetFolderByPath, matching on the folder Id.
        /// </summary>
        public AssetFolderVM GetFolderById(string id, AssetFolderVM baseFolder = null)
        {
            var root = baseFolder != null ? baseFolder : this.resourceFolder;            

            AssetFolderVM result = null;
            if (root.Id == id)
            {
                result = root;
            }
            else
            {
                foreach (var folderVM in root.FoldersVM)
                {
                    result = this.GetFolderById(id, folderVM);

                    if (result != null)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// For each folder, it checks the folder itself, then its assets, materials, prefabs and
        /// scenes, and only then recurses into subfolders. The first match wins, and null means the
        /// Id was not found.
        /// </summary>
        public IFileVM GetFileVMById(string id, AssetFolderVM baseFolder = null)
        {
            AssetFolderVM folder = baseFolder ?? resourceFolder;

            if (folder.Id == id)
            {
                return folder;
            }

            foreach (var assetVM in folder.AssetsVM)
            {
                if (assetVM.Id == id)
                {
                    return assetVM;
                }
            }

            foreach (var materialVM in folder.MaterialsVM)
            {
                if (materialVM.Id == id)
                {
                    return materialVM;
                }
            }

            foreach (var prefabVM in folder.PrefabsVM)
            {
                if (prefabVM.Id == id)
                {
                    return prefabVM;
                }
            }

            foreach (var sceneVM in folder.ScenesVM)
            {
                if (sceneVM.Id == id)
                {
                    return sceneVM;
                }
            }

            IFileVM result = null;
            foreach (var folderVM in folder.FoldersVM)
            {
                result = this.GetFileVMById(id, folderVM);

                if (result != null)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// The default filter covers all four kinds. Scenes need a separate RefreshScenes pass
        /// after the folder refresh, and settings are rechecked at the end.
        /// </summary>
        public async Task Refresh(AssetFilter assetFilter = AssetFilter.Assets | AssetFilter.Materials | AssetFilter.Prefabs | AssetFilter.Scenes)
        {
            await this.resourceFolder.Refresh(assetFilter);
            if ((assetFilter & AssetFilter.Scenes) == AssetFilter.Scenes)
            {
                await this.resourceFolder.RefreshScenes();
            }

            this.Settings.CheckConsistency();
        }

        /// <summary>
        /// Reads the project file on its own, separately from Load, to find the profiles. The
        /// expected name is "&lt;project&gt;_&lt;profile&gt;.sln" beside the project file, so
        /// "Demo.weproj" with profile "Windows" needs "Demo_Windows.sln". If that file is missing,
        /// an error prompt is sent and an empty string is returned.
        /// </summary>
        private static string GetSlnFilePath(string weprojPath)
        {
            string slnName = string.Empty;

            string nameWithoutExtension = Path.GetFileNameWithoutExtension(weprojPath);
            string weProjDirectory = Path.GetDirectoryName(weprojPath);

            using (var stream = File.OpenRead(weprojPath))
            {
                var projectModel = WaveEditorServices.SerializationService.Deserialize<ProjectModel>(stream);

                var profilesData = projectModel.Settings.Categories["Profiles"] as ProfilesData;
                var currentPlatform = WaveEngine.Framework.Services.WaveServices.Platform.PlatformType;

                // Uses the profile whose platform matches the running editor; with none, the
                // profile name is left empty and the missing solution is reported below.
                var selectedBuildProfile = profilesData.Profiles.Find(p => p.Platform == currentPlatform);

                string slnFile = FileUtils.PathCombine(weProjDirectory, string.Format("{0}_{1}.sln", nameWithoutExtension, selectedBuildProfile?.Name));
                if (File.Exists(slnFile))
                {
                    slnName = slnFile;
                }
                else
                {
                    WaveEditorServices.MessengerService.Send(new UserPromptMessage("Load project error", "Sln file for this specify platform doesn't exist: " + slnFile, UserPromptMessage.MessageType.Error));
                }
            }

            return slnName;
        }

        /// <summary>
        /// Creates "Intermediate/" beside the file passed in when it does not exist, and returns
        /// that path.
        /// </summary>
        private static string GetTempPath(string weprojPath)
        {
            string tempPath = string.Empty;

            tempPath = FileUtils.PathCombine(Path.GetDirectoryName(weprojPath), IntermediatePath);

            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            return tempPath;
        }

        public void Close()
        {
        }

        /// <summary>
        /// Game info is saved before the project file. The info log entry is written whether or not
        /// the base save succeeded.
        /// </summary>
        public override bool Save()
        {
            if (this.GameInfo != null)
            {
                this.GameInfo.Save();
            }

            bool success = base.Save();

            WaveEditorServices.LogService.WriteInfo(this.GetType().Name, string.Format("The {0} project was saved", this.name));

            return success;
        }

        /// <summary>
        /// Delegates to the converter with the solution directory, project name and Wave version.
        /// SolutionDirectory is unset if no solution file was found.
        /// </summary>
        public void AddProfile(ProfileModel profile)
        {
            WaveEditorServices.ConverterService.AddProfile(this.SolutionDirectory, this.name, this.WaveVersion, profile);
        }

        public void RemoveProfile(ProfileModel profile)
        {
            WaveEditorServices.ConverterService.RemoveProfile(this.SolutionDirectory, this.name, profile.Name);
        }

    }
}
