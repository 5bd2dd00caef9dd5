using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.Messages;
using WaveEngine.Common;
using WaveEngine.Common.Attributes;
using WaveEngine.Framework;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;
using WaveEngine.Framework.Threading;
using WaveEngine.Materials;

namespace WaveEditor.Core.ViewModels
{
    /// <summary>
    /// Asset Folder ViewModel
    /// </summary>
    public class AssetFolderVM : FileVM<AssetFolderModel>
    {
        /// <summary>
        /// The special fonts folder
        /// </summary>
        public static string SpecialFontFolder = "_Fonts";

        /// <summary>
        /// The sub folders
        /// </summary>
        private List<AssetFolderVM> foldersVM;

        /// <summary>
        /// The assets
        /// </summary>
        private List<AssetVM> assetsVM;

        /// <summary>
        /// The scenes
        /// </summary>
        private List<SceneVM> scenesVM;

        /// <summary>
        /// The scene files found in the folder
        /// </summary>
        private List<FileInfo> sceneFilesCollection;

        /// <summary>
        /// The prefabs
        /// </summary>
        private List<PrefabVM> prefabsVM;

        /// <summary>
        /// The materials
        /// </summary>
        private List<MaterialVM> materialsVM;

        /// <summary>
        /// The parent folder
        /// </summary>
        private AssetFolderVM parentFolder;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetFolderVM"/> class.
        /// </summary>
        /// <param name="folderPath">The folder path</param>
        public AssetFolderVM(string folderPath)
            : base(new AssetFolderModel())
        {
            this.name = Path.GetFileName(folderPath);
            this.FullPath = FileUtils.GetFullPath(folderPath);
            this.foldersVM = new List<AssetFolderVM>();
            this.assetsVM = new List<AssetVM>();
            this.scenesVM = new List<SceneVM>();
            this.sceneFilesCollection = new List<FileInfo>();
            this.prefabsVM = new List<PrefabVM>();
            this.materialsVM = new List<MaterialVM>();
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="AssetFolderVM"/> class.
        /// </summary>
        ~AssetFolderVM()
        {
        }

        /// <summary>
        /// Name of the folder
        /// </summary>
        public override string Name
        {
            get
            {
                return base.Name;
            }

            // The directory is renamed on disk only if it exists. If the target name is already
            // taken, an ArgumentException is thrown before anything is changed. If the directory
            // is missing, only the name is updated.
            set
            {
                string newFullName = FileUtils.PathCombine(Path.GetDirectoryName(this.FullPath), value);
                if (Directory.Exists(this.FullPath))
                {
                    if (!Directory.Exists(newFullName))
                    {
                        Directory.Move(this.FullPath, newFullName);

                        this.Name = value;

                        this.DirtyPath = true;
                    }
                    else
                    {
                        throw new ArgumentException("There is already a directory with the same name");
                    }
                }

                base.Name = value;
            }
        }        

        /// <summary>
        /// Gets or sets the FullPath property.
        /// </summary>
        public override string FullPath
        {
            // The path is rebuilt lazily from the parent after a rename or move marks it dirty.
            // Children are then flagged so that each of them rebuilds its own path the next time
            // it is read. A folder with no parent keeps its stored path.
            get
            {
                if (this.DirtyPath)
                {
                    // Update the folder fullpath following the parent fullpath
                    if (this.parentFolder != null)
                    {
                        string parentFullPath = this.parentFolder.FullPath;
                        this.FullPath = FileUtils.PathCombine(parentFullPath, this.Name);

                        // Set dirty the FullPath Property for all assets of this folder and sub folders
                        foreach (var subfolder in this.foldersVM)
                        {
                            subfolder.DirtyPath = true;
                        }
                        foreach (var asset in this.assetsVM)
                        {
                            asset.DirtyPath = true;
                        }
                        foreach (var scene in this.scenesVM)
                        {
                            scene.DirtyPath = true;
                        }
                    }

                    this.DirtyPath = false;
                }

                return base.FullPath;
            }
        }

        /// <summary>
        /// Gets prefab's list
        /// </summary>
        public List<PrefabVM> PrefabsVM
        {
            get
            {
                return this.prefabsVM;
            }
        }

        /// <summary>
        /// Gets material's list
        /// </summary>
        public List<MaterialVM> MaterialsVM
        {
            get
            {
                return this.materialsVM;
            }
        }

        /// <summary>
        /// Gets the actual file list of folders
        /// </summary>
        public List<AssetFolderVM> FoldersVM
        {
            get
            {
                return this.foldersVM;
            }
        }

        /// <summary>
        /// Gets the actual file list of assets
        /// </summary>
        public List<AssetVM> AssetsVM
        {
            get
            {
                return this.assetsVM;
            }
        }

        /// <summary>
        /// Gets the actual file list of scenes
        /// </summary>
        public List<SceneVM> ScenesVM
        {
            get
            {
                return this.scenesVM;
            }
        }
        
        /// <summary>
        /// Gets the parent folder view model.
        /// </summary>
        public AssetFolderVM ParentFolder
        {
            get
            {
                return this.parentFolder;
            }

            protected set
            {
                this.parentFolder = value;
            }
        }
                        
        /// <summary>
        /// Async refresh list of asset files on directory specified by FullPath recursively.
        /// </summary>
        /// <param name="assetFilter">Type of assets to refresh.</param>
        /// <returns>A Task.</returns>
        public async Task RefreshAssetsMaterialsPrefabs(AssetFilter assetFilter = AssetFilter.AllExtended)
        {
            if (Directory.Exists(this.FullPath))
            {
                DirectoryInfo root = new DirectoryInfo(this.FullPath);
                if (root != null)
                {
                    // Hidden files never become assets or metadata.
                    var files = root.GetFiles().Where((f) => (f.Attributes & FileAttributes.Hidden) == 0).ToList();
                    // Directories whose name has an extension are treated as single assets, such
                    // as cubemap and sprite sheet folders, and join the file list. The Hidden
                    // attribute is not checked here, so hidden asset folders are still included.
                    // Plain extensionless directories are handled as subfolders in
                    // RefreshAssetsAndMaterialsSubdirectories.
                    var directories = root.GetDirectories().Where((f) => !string.IsNullOrEmpty(Path.GetExtension(f.Name))).ToList();

                    List<FileSystemInfo> allFiles = new List<FileSystemInfo>();
                    foreach (var file in files)
                    {
                        allFiles.Add(file);
                    }

                    foreach (var dir in directories)
                    {
                        allFiles.Add(dir);
                    }

                    // The filters run in a fixed order because each step removes the entries it
                    // handles from allFiles. Assets take their metadata and source files, then
                    // materials, prefabs and scenes take theirs, and CreateUnknownAssets gets only
                    // what is left. Reordering these steps would make files be claimed twice.
                    if ((assetFilter & AssetFilter.Asset) == AssetFilter.Asset)
                    {
                        await this.RefreshAssetFiles(allFiles);
                    }

                    // Material and prefab view models are built on the foreground task.
                    await WaveForegroundTask.Run(() =>
                    {
                        if ((assetFilter & AssetFilter.Material) == AssetFilter.Material)
                        {
                            this.RefreshMaterialFiles(allFiles);
                        }

                        if ((assetFilter & AssetFilter.Material) == AssetFilter.Material)
                        {
                            this.RefreshPrefabFiles(allFiles);
                        }
                    });
                   
                    // This step only collects scene files. Scene view models are built later by
                    // RefreshScenes.
                    if ((assetFilter & AssetFilter.Scene) == AssetFilter.Scene)
                    {
                        this.CollectionSceneFiles(allFiles);
                    }

                    if ((assetFilter & AssetFilter.Unknow) == AssetFilter.Unknow)
                    {
                        await this.CreateUnknownAssets(allFiles);
                    }

                    // go through subfolders
                    await this.RefreshAssetsAndMaterialsSubdirectories(root, assetFilter);
                }
            }
        }

        /// <summary>
        /// Async refresh list of scene files on directory specified by FullPath 
        /// </summary>
        /// <returns>A Task.</returns>
        public async Task RefreshScenes()
        {
            this.scenesVM.Clear();

            foreach (var wscene in this.sceneFilesCollection)
            {
                ProjectVM projectManager = WaveEditorServices.ProjectService.CurrentProject;

                // check if the scene need to be recover from auto saved scene caused by an a editor crash.    
                this.CheckAutobackScene(wscene);

                string id = WaveEditorServices.SerializationService.GetID(wscene.FullName);
                // A scene without a readable ID is skipped and reported to the user. It is not
                // added to scenesVM.
                if (!string.IsNullOrEmpty(id))
                {
                    await WaveForegroundTask.Run(delegate 
                    {                        
                        SceneVM sceneVM = null;
                        // A scene the project already knows by this ID is reused, so every open
                        // reference keeps pointing to the same view model. A new SceneVM is
                        // created only when no project is open or the ID is unknown.
                        if (projectManager == null || !projectManager.Scenes.TryGetValue(id, out sceneVM))
                        {
                            sceneVM = new SceneVM(wscene.FullName);
                        }

                        sceneVM.ParentFolder = this;

                        this.scenesVM.Add(sceneVM);
                    });
                }
                else
                {
                    WaveEditorServices.MessengerService.Send(new UserPromptMessage(this.GetType().Name, "An error occurred loading the scene: " + wscene.Name, UserPromptMessage.MessageType.Error));
                }
            }

            foreach (var folderVM in this.foldersVM)
            {
                await folderVM.RefreshScenes();
            }
        }

        /// <summary>
        /// Creates asset view models for the remaining files of the folder
        /// </summary>
        /// <param name="files">List of file system info</param>
        private async Task CreateUnknownAssets(List<FileSystemInfo> files)
        {
            if (files.Count > 0)
            {
                // The remaining files only can be assets files or extension not identified
                foreach (var file in files)
                {
                    try
                    {
                        // These are files left over from earlier steps, for example metadata that
                        // was not consumed because no project was open. They must not become
                        // assets. "generate.info" is always skipped.
                        if (file.Name == "generate.info" ||
                            file.Extension == AssetVM.MetaExtension ||
                            file.Extension == MaterialVM.MetaExtension ||
                            file.Extension == PrefabVM.MetaExtension ||
                            file.Extension == SceneVM.MetaExtension)
                        {
                            continue;
                        }

                        AssetVM asset = new AssetVM(file.FullName, this);
                        // A plain file always becomes an asset. A directory is kept only when it
                        // resolves to an asset, and otherwise is passed to Delete(true).
                        if (asset.Asset != null || !Directory.Exists(file.FullName))
                        {
                            await asset.ExportAsset();
                            this.assetsVM.Add(asset);
                        }
                        else
                        {
                            asset.Delete(true);
                        }
                    }
                    catch (System.Exception)
                    {
                        WaveEditorServices.LogService.TraceError("UnknownAsset", string.Format("Error while load {0} file", file.FullName));
                    }
                }
            }
        }

        /// <summary>
        /// Refreshs the this AssetFolderVM
        /// </summary>
        /// <param name="assetFilter">Type of assets to refresh.</param>
        /// <returns>A Task.</returns>
        public async Task Refresh(AssetFilter assetFilter = AssetFilter.AllExtended)
        {
            await this.RefreshAssetsMaterialsPrefabs(assetFilter);
            // Properties are initialized only after the whole subtree has been refreshed, and then
            // recursively for every subfolder.
            this.InitializeAssetProperties();
        }

        /// <summary>
        /// Refresh list of material files on directory specified by FullPath
        /// </summary>
        /// <param name="files">List of file system info</param>
        private void RefreshMaterialFiles(List<FileSystemInfo> files)
        {
            ProjectVM projectManager = WaveEditorServices.ProjectService.CurrentProject;
            // With no project open, this leaves the current list untouched and the material files
            // stay in the list.
            if (projectManager == null)
            {
                return;
            }

            // The list is rebuilt from the files on disk. A material already known to the project
            // by ID is reused, and it is reloaded only when the file's write time differs from
            // ModifiedDate.
            this.materialsVM.Clear();

            // Check material file from file system
            foreach (FileInfo file in files.Where(f => f.Extension == MaterialVM.MetaExtension).ToList())
            {
                try
                {
                    string id = WaveEditorServices.SerializationService.GetID(file.FullName);
                    MaterialVM materialVM;
                    projectManager.Materials.TryGetValue(id, out materialVM);

                    if (materialVM == null)
                    {
                        materialVM = new MaterialVM(file.FullName);
                        materialVM.ParentFolder = this;
                    }
                    else if (file.LastWriteTimeUtc != materialVM.ModifiedDate)
                    {
                        materialVM.Model = FileVM<MaterialModel>.GetModelFromFile(file.FullName);
                        materialVM.ModifiedDate = file.LastWriteTimeUtc;
                        materialVM.ParentFolder = this;

                        materialVM.Refresh(null);
                    }

                    this.materialsVM.Add(materialVM);
                }
                catch (System.Exception)
                {
                    WaveEditorServices.LogService.TraceError("Material", string.Format("Error while load {0} file", file.FullName));
                }
                finally
                {
                    // The file is taken off the list even on failure, so it is never retried as an
                    // unknown asset.
                    files.Remove(file);
                }
            }
        }

        /// <summary>
        /// Refresh list of prefab files on directory specified by FullPath
        /// </summary>
        /// <param name="files">List of file system info</param>
        public void RefreshPrefabFiles(List<FileSystemInfo> files)
        {
            ProjectVM projectManager = WaveEditorServices.ProjectService.CurrentProject;
            if (projectManager == null)
            {
                return;
            }

            this.prefabsVM.Clear();           

            // Check prefab file from file systems
            foreach (FileInfo file in files.Where(f => f.Extension == PrefabVM.MetaExtension).ToList())
            {
                try
                {
                    string id = WaveEditorServices.SerializationService.GetID(file.FullName);
                    PrefabVM prefabVM;
                    // A known prefab is reused as is. Unlike materials, it is never reloaded on a
                    // date change.
                    projectManager.Prefabs.TryGetValue(id, out prefabVM);

                    if (prefabVM == null)
                    {
                        prefabVM = new PrefabVM(file.FullName, null);
                        prefabVM.ParentFolder = this;
                    }

                    this.prefabsVM.Add(prefabVM);
                }
                catch (System.Exception)
                {
                    WaveEditorServices.LogService.TraceError("Prefab", string.Format("Error while load {0} file", file.FullName));
                }
                finally
                {
                    // Same rule as for materials: the prefab file leaves the list whatever the
                    // outcome.
                    files.Remove(file);
                }
            }
        }

        /// <summary>
        /// Refresh all properties of the asset view model.
        /// </summary>
        private void InitializeAssetProperties()
        {
            // Initialize to check whether an asset can support the special effect editor
            foreach (var materialVM in this.materialsVM)
            {
                materialVM.InitializeProperties();
            }

            // Initialize to check whether an asset can support the special effect editor
            foreach (var prefabVM in this.prefabsVM)
            {
                prefabVM.InitializeProperties();
            }

            // go through subfolders
            foreach (var subfolder in this.foldersVM)
            {
                subfolder.InitializeAssetProperties();
            }
        }

        /// <summary>
        /// Refresh list of asset files on directory specified by FullPath
        /// </summary>
        /// <param name="files">List of file system info</param>
        private async Task RefreshAssetFiles(List<FileSystemInfo> files)
        {
            ProjectVM projectManager = WaveEditorServices.ProjectService.CurrentProject;
            if (projectManager == null)
            {
                return;
            }

            this.assetsVM.Clear();

            // Check asset file from file system
            var tasks = files.Where(f => f.Extension == AssetVM.MetaExtension).ToList().Select(x => this.RefreshAssetFile(files, projectManager, (FileInfo)x));
            var assets = await Task.WhenAll(tasks);            
            this.assetsVM.AddRange(assets.Where(x => x != null));
        }

        private async Task<AssetVM> RefreshAssetFile(List<FileSystemInfo> files, ProjectVM projectManager, FileInfo file)
        {
            FileSystemInfo original = null;

            try
            {
                string id = WaveEditorServices.SerializationService.GetID(file.FullName);
                AssetVM assetVM;
                bool hasCreated = false;
                projectManager.Assets.TryGetValue(id, out assetVM);

                if (assetVM == null)
                {
                    assetVM = new AssetVM(file.FullName, this);
                    await assetVM.ExportAsset();
                    hasCreated = true;
                }

                string assetFullPath = assetVM.FullPath;
                // The source file is matched against the asset's FullPath, which uses forward
                // slashes, so the FileSystemInfo names are compared in that form. The tasks
                // of the folder's other assets remove from files meanwhile, so it is read under its lock.
                lock (files)
                {
                    original = files.Where(f => FileUtils.ToForwardSlash(f.FullName) == assetFullPath).FirstOrDefault();
                }

                if (!hasCreated)
                {
                    // Check is original file has been modified
                    if (file.LastWriteTimeUtc > assetVM.ModifiedDate ||
                        original.LastWriteTimeUtc > assetVM.ModifiedDate)
                    {
                        assetVM.Model = FileVM<AssetModel>.GetModelFromFile(file.FullName);

                        // Update the date of the last source file modification
                        assetVM.ModifiedDate = file.LastWriteTimeUtc > original.LastWriteTimeUtc ? file.LastWriteTimeUtc : original.LastWriteTimeUtc;

                        assetVM.ParentFolder = this;

                        await assetVM.RefreshThumbnail();

                        await assetVM.ExportAsset();
                    }
                }

                return assetVM;
            }
            catch (Exception)
            {
                WaveEditorServices.LogService.TraceError("Asset", string.Format("Error while load {0} file", file.FullName));
                return null;
            }
            finally
            {
                lock (files)
                {
                    files.Remove(file);

                    if (original != null)
                    {
                        files.Remove(original);
                    }
                    else
                    {
                        // This is the fallback when no source was found through the view model. The
                        // source path is taken as the metadata path with its last extension stripped:
                        // for "Textures\wall.png" plus the metadata extension, this looks for
                        // "Textures\wall.png".
                        string originalPath = FileUtils.PathCombine(Path.GetDirectoryName(file.FullName), Path.GetFileNameWithoutExtension(file.FullName));
                        original = files.Where(f => f.FullName == originalPath).FirstOrDefault();

                        if (original != null)
                        {
                            files.Remove(original);
                        }
                    }
                }
            }
        }

        private async Task RefreshAssetsAndMaterialsSubdirectories(DirectoryInfo root, AssetFilter assetFilter)
        {
            // Only visible directories without an extension count as subfolders. Paths are kept in
            // forward-slash form so they compare equal to vm.FullPath.
            var directories = root.GetDirectories().Where((d) => ((d.Attributes & FileAttributes.Hidden) == 0) && string.IsNullOrEmpty(Path.GetExtension(d.Name))).Select((d) => FileUtils.ToForwardSlash(d.FullName)).ToList();

            List<AssetFolderVM> removeList = new List<AssetFolderVM>();
            List<Task> taskList = new List<Task>();
            // Existing folder view models are refreshed in parallel, and each matched path is
            // taken off the list. Folders no longer on disk are queued for removal, and the paths
            // still listed afterwards are new folders.
            foreach (var vm in this.foldersVM)
            {
                var fullPath = vm.FullPath;
                if (directories.Contains(fullPath))
                {
                    taskList.Add(vm.RefreshAssetsMaterialsPrefabs(assetFilter));
                    directories.Remove(fullPath);
                }
                else
                {
                    removeList.Add(vm);
                }
            }

            // Wait for upate sub folders
            await Task.WhenAll(taskList);

            // Remove of of date elements
            foreach (var item in removeList)
            {
                item.Delete();
                this.foldersVM.Remove(item);
            }

            // Added new folders
            List<Task> afterAddTask = new List<Task>();
            foreach (var dirPath in directories)
            {
                AssetFolderVM assetFolderVM = new AssetFolderVM(dirPath);
                assetFolderVM.ParentFolder = this;
                // A new folder is added to foldersVM only after its own refresh finishes.
                afterAddTask.Add(assetFolderVM.RefreshAssetsMaterialsPrefabs(assetFilter).ContinueWith(async x =>
                {
                    await x;
                    this.foldersVM.Add(assetFolderVM);
                }));
            }

            // Wait for all folder updated
            await Task.WhenAll(afterAddTask);
        }

        /// <summary>
        /// Collects the scene files on directory specified by FullPath
        /// </summary>
        /// <param name="files">List of file system info</param>
        private void CollectionSceneFiles(List<FileSystemInfo> files)
        {
            this.sceneFilesCollection.Clear();

            // Collect scene files
            foreach (FileInfo file in files.Where(f => f.Extension == SceneVM.MetaExtension).ToList())
            {
                this.sceneFilesCollection.Add(file);
                files.Remove(file);
            }
        }

        /// <summary>
        /// Adds a new folder to the AssetFolderVM
        /// </summary>
        /// <param name="folderName">Name of the new folder</param>
        /// <returns>The new folder</returns>
        public async Task<AssetFolderVM> AddNewFolder(string folderName)
        {
            string newFolderFullPath;
            // A null or empty name falls back to "New Folder".
            if (string.IsNullOrEmpty(folderName))
            {                
                newFolderFullPath = FileUtils.PathCombine(this.FullPath, "New Folder");
            }
            else
            {                
                newFolderFullPath = FileUtils.PathCombine(this.FullPath, folderName);
            }

            if (!Directory.Exists(newFolderFullPath))
            {
                Directory.CreateDirectory(newFolderFullPath);
                AssetFolderVM folderVM = new AssetFolderVM(newFolderFullPath);
                folderVM.ParentFolder = this;
                await folderVM.RefreshAssetsMaterialsPrefabs();
                await folderVM.RefreshScenes();

                this.foldersVM.Add(folderVM);
                return folderVM;
            }
            else
            {
                // When the directory already exists, a view model with that name is reused or
                // created. A new one here is not refreshed. If both the directory and the view
                // model exist, the user is warned and null is returned.
                AssetFolderVM folderVM = this.FoldersVM.Find((f) => f.name == Path.GetFileName(newFolderFullPath));
                if (folderVM == null)
                {
                    folderVM = new AssetFolderVM(newFolderFullPath);
                    folderVM.ParentFolder = this;
                    this.foldersVM.Add(folderVM);
                    return folderVM;
                }

                WaveEditorServices.MessengerService.Send(new UserPromptMessage("Folder Name issue", "Exists a folder with the same name", UserPromptMessage.MessageType.Warning));                
                return null;
            }
        }

        /// <summary>
        /// Adds a new external folder
        /// </summary>
        /// <param name="folderPath">The full window path to the folder</param>
        /// <returns>The new folder</returns>
        public async Task<AssetFolderVM> AddExternalFolder(string folderPath)
        {
            if (Directory.Exists(folderPath))
            {
                string folderName = Path.GetFileName(folderPath);
                string newFolderFullPath = FileUtils.PathCombine(this.FullPath, folderName);
                // The whole tree is copied. Files that already exist at the destination make
                // CopyTo throw, because overwrite is false.
                this.DirectoryCopy(folderPath, newFolderFullPath, true);

                AssetFolderVM folderVM = new AssetFolderVM(newFolderFullPath);
                folderVM.ParentFolder = this;
                await folderVM.RefreshAssetsMaterialsPrefabs();
                await folderVM.RefreshScenes();

                this.foldersVM.Add(folderVM);
                return folderVM;
            }
            else
            {
                throw new ArgumentException("There isn't a folder with name " + folderPath);
            }
        }

        /// <summary>
        /// Checks for any subfolders on the disk that aren't reflected on the FoldersVM list and add them
        /// Executed after a Revert to Saved Scene to ensure the folder structure is updated
        /// Needed to display special effects within the subfolders
        /// </summary>
        /// <returns>A Task.</returns>
        public async Task CollectAdditionalSubfolders()
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(this.FullPath);
            DirectoryInfo[] subFolders = directoryInfo.GetDirectories().Where((d) => ((d.Attributes & FileAttributes.Hidden) == 0) && string.IsNullOrEmpty(Path.GetExtension(d.Name))).ToArray();

            foreach (var subfolder in subFolders)
            {
                // Subfolders are matched by name only. Any new one is fully refreshed and
                // announced with an AddFolderMessage.
                var existsOnVM = this.foldersVM.Where(f => f.Name == subfolder.Name).FirstOrDefault();
                if (existsOnVM == null)
                {
                    AssetFolderVM newSubfolderVM = new AssetFolderVM(subfolder.FullName);
                    newSubfolderVM.ParentFolder = this;
                    await newSubfolderVM.RefreshAssetsMaterialsPrefabs();
                    await newSubfolderVM.RefreshScenes();

                    this.foldersVM.Add(newSubfolderVM);

                    WaveEditorServices.MessengerService.Send(new AddFolderMessage(newSubfolderVM));
                }
            }
        }

        /// <summary>
        /// Adds the new asset.
        /// </summary>
        /// <param name="filePath">Folder Path of Source extern Asset</param>
        /// <returns>The new asset</returns>
        public async Task<AssetVM> AddNewAsset(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("FilePath parameter is null or empty");
            }

            string extensionFile = Path.GetExtension(filePath);
            // The extension is lowercased on the copy. For example, "Logo.PNG" is stored as
            // "Logo.png". File.Copy throws if the target already exists.
            extensionFile = extensionFile.ToLowerInvariant();

            string newFilePath = FileUtils.PathCombine(this.FullPath, Path.GetFileNameWithoutExtension(filePath)) + extensionFile;
            File.Copy(filePath, newFilePath);
            AssetVM copyAsset = new AssetVM(newFilePath, this);
            await copyAsset.ExportAsset();
            this.assetsVM.Add(copyAsset);
            return copyAsset;
        }

        /// <summary>
        /// Add a new scene file into this folder
        /// </summary>
        /// <param name="name">Scene name</param>
        /// <returns>The new scene view model</returns>
        public SceneVM AddNewScene(string name)
        {
            // The scene file watcher is switched off while CreateScene writes the file and
            // switched back on afterwards. If CreateScene throws, the watcher stays disabled.
            WaveEditorServices.ProjectService.DisableSceneFileWatcher = true;

            SceneVM newScene = SceneVM.CreateScene(name, this.FullPath);
            newScene.ParentFolder = this;
            this.scenesVM.Add(newScene);

            WaveEditorServices.ProjectService.MadeChanges = true;
            WaveEditorServices.ProjectService.DisableSceneFileWatcher = false;

            return newScene;
        }        

        /// <summary>
        /// Add a new prefab file into this folder
        /// </summary>
        /// <param name="entity">_prefab Content</param>
        /// <returns>New prefab</returns>
        public PrefabVM AddNewPrefab(EntityVM entity)
        {
            if (entity == null)
            {
                throw new ArgumentException("Entity parameter is null");
            }

            if (string.IsNullOrEmpty(entity.Name))
            {
                throw new ArgumentException("name parameter is null or empty");
            }

            // Prefabs that contain prefab instances are refused with a warning and null is
            // returned. No file is created.
            if (entity.ContainPrefabs)
            {
                WaveEditorServices.MessengerService.Send(new UserPromptMessage("Create prefab", "Couldn't create the prefab because it contains nested prefab instances", UserPromptMessage.MessageType.Warning));
                return null;
            }

            // NameService picks a prefab file name that is free in this folder.
            string newName = WaveEditorServices.NameService.NewAssetName(string.Format("{0}{1}", entity.Name, PrefabVM.MetaExtension), this);
            string newFilePath = FileUtils.PathCombine(this.FullPath, newName);
            PrefabVM prefabVM = new PrefabVM(newFilePath, entity);            
            prefabVM.ParentFolder = this;
            prefabVM.InitializeProperties();

            this.prefabsVM.Add(prefabVM);
            return prefabVM;
        }

        /// <summary>
        /// Add a new cubemap file into this folder
        /// </summary>
        /// <returns>A Task.</returns>
        public async Task<AssetVM> AddNewCubemap()
        {
            string cubemapName = WaveEditorServices.NameService.NewAssetName("Cubemap.cubemap", this);

            if (string.IsNullOrEmpty(cubemapName))
            {
                throw new ArgumentException("Name parameter is null or empty");
            }

            string dirPath = FileUtils.PathCombine(this.FullPath, string.Format("{0}", cubemapName));
            if (Directory.Exists(dirPath))
            {
                throw new ArgumentException("That cubemap already exists");
            }
            else
            {
                // The template folder is resolved relative to the process working directory.
                this.DirectoryCopy(FileUtils.PathCombine("Templates", "CubemapTemplate"), dirPath, true);
                var folderInfo = new DirectoryInfo(dirPath);
                // Marking the cubemap folder Hidden keeps it out of the subfolder scan. The asset
                // scan at the top of RefreshAssetsMaterialsPrefabs still picks it up as an asset.
                folderInfo.Attributes = FileAttributes.Hidden | FileAttributes.Directory;

                AssetVM asset = new AssetVM(dirPath, this);
                await asset.ExportAsset();
                this.assetsVM.Add(asset);

                return asset;
            }
        }

        /// <summary>
        /// Add a new sprite sheet file into this folder
        /// </summary>
        /// <returns>A Task.</returns>
        public async Task<AssetVM> AddNewSpriteSheet()
        {
            string newTextureAtlasName = WaveEditorServices.NameService.NewAssetName("SpriteSheet.spritesheet", this);

            if (string.IsNullOrEmpty(newTextureAtlasName))
            {
                throw new ArgumentException("Name parameter is null or empty");
            }

            string dirPath = FileUtils.PathCombine(this.FullPath, newTextureAtlasName);
            if (Directory.Exists(dirPath))
            {
                throw new ArgumentException("That sprite sheet already exists");
            }
            else
            {                
                var folder = Directory.CreateDirectory(dirPath);
                // Hidden for the same reason as the cubemap folder: it is an asset, not a
                // browsable subfolder.
                folder.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
                
                AssetVM asset = new AssetVM(dirPath, this);
                await asset.ExportAsset();
                this.assetsVM.Add(asset);

                return asset;
            }
        }

        /// <summary>
        /// Adds the new font.
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="fontPath">The font path.</param>
        /// <param name="fontFamily">The font family.</param>
        /// <param name="size">The size.</param>
        /// <returns>A new font asset</returns>
        public async Task<AssetVM> AddNewFont(string folderPath, string fontPath, string fontFamily, int size)
        {
            if (string.IsNullOrEmpty(fontPath))
            {
                throw new ArgumentException("FilePath parameter is null or empty");
            }

            string extensionFile = Path.GetExtension(fontPath);
            // The target name joins the family, size and original extension. For example, "Arial",
            // 12 and ".ttf" give "Arial_12.ttf", and the asset file becomes "Arial_12" plus the
            // metadata extension. The file is written in folderPath, not in this folder's path.
            // File.Copy throws if that font file already exists.
            string newFilePath = FileUtils.PathCombine(folderPath, string.Format("{0}_{1}{2}", fontFamily, size, extensionFile));
            File.Copy(fontPath, newFilePath);

            // Creates a new asset file
            AssetModel model = new AssetModel();
            FontModel fontAsset = new FontModel()
            {
                FontFamily = fontFamily,
                FontSize = size,
                Spacing = 0,
                InnerSpacing = 0,
                ZipCompress = true,
                CharacterSet = FontModel.FontSet.ASCII,
                DefaultCharacter = '*',
            };

            // The font model gets one default profile.
            fontAsset.Profiles.Add(new FontProfileModel());
            model.Asset = fontAsset;

            // Serialize the new asset
            string assetFilePath = FileUtils.PathCombine(folderPath, string.Format("{0}{1}", Path.GetFileNameWithoutExtension(newFilePath), AssetVM.MetaExtension));
            // FileMode.Create overwrites an existing asset file with the same name.
            using (FileStream writer = new FileStream(assetFilePath, FileMode.Create))
            {
                WaveEditorServices.SerializationService.Serialize(writer, model);
            }

            // Add the new asset to the folder
            AssetVM fontAssetVM = new AssetVM(assetFilePath, this);
            this.assetsVM.Add(fontAssetVM);
            await fontAssetVM.ExportAsset();

            WaveEditorServices.ProjectService.MadeChanges = true;

            return fontAssetVM;
        }

        /// <summary>
        /// Add a duplicate of an existed asset into this folder
        /// </summary>
        /// <param name="asset">The source asset</param>
        /// <returns>A Task.</returns>
        public async Task<AssetVM> AddCopyAssetVM(AssetVM asset)
        {
            // The duplicate is written under this folder's path and exported before it is listed.
            AssetVM copyAsset = asset.Duplicate(this.FullPath) as AssetVM;
            copyAsset.ParentFolder = this;
            await copyAsset.ExportAsset();
            this.assetsVM.Add(copyAsset);
            return copyAsset;
        }

        /// <summary>
        /// Add a duplicate of an existed scene into this folder
        /// </summary>
        /// <param name="scene">The source scene</param>
        /// <returns>The new scene view model</returns>
        public SceneVM AddCopySceneVM(SceneVM scene)
        {
            SceneVM copyScene = scene.Duplicate(this.FullPath) as SceneVM;
            copyScene.ParentFolder = this;
            this.scenesVM.Add(copyScene);
            return copyScene;
        }

        /// <summary>
        /// Add a duplicate of an existed material into this folder
        /// </summary>
        /// <param name="material">The source material</param>
        /// <returns>The new material view model cloned</returns>
        public MaterialVM AddCopyMaterialVM(MaterialVM material)
        {
            MaterialVM copyMaterial = material.Duplicate(this.FullPath) as MaterialVM;
            copyMaterial.ParentFolder = this;
            this.materialsVM.Add(copyMaterial);
            return copyMaterial;
        }

        /// <summary>
        /// Add a duplicate of an existed prefab into this folder
        /// </summary>
        /// <param name="prefab">The source prefab</param>
        /// <returns>The new created prefab</returns>
        public PrefabVM AddCopyPrefabVM(PrefabVM prefab)
        {
            PrefabVM copyPrefab = prefab.Duplicate(this.FullPath) as PrefabVM;
            copyPrefab.ParentFolder = this;
            this.prefabsVM.Add(copyPrefab);
            return copyPrefab;
        }

        /// <summary>
        /// Add a duplicate of an existed folder into this folder
        /// </summary>
        /// <param name="folder">The original folder</param>
        /// <returns>The folder</returns>
        public async Task<AssetFolderVM> AddCopyAssetFolderVM(AssetFolderVM folder)
        {
            AssetFolderVM copyFolder = await folder.Duplicate(this.FullPath) as AssetFolderVM;
            // The copy is linked to this folder before it is added to the list.
            copyFolder.ParentFolder = this;
            this.foldersVM.Add(copyFolder);

            return copyFolder;
        }

        /// <summary>
        /// Duplicate a folder and all its content
        /// </summary>
        /// <param name="newFolderPath">The folder path</param>
        /// <returns>An asset file vm</returns>
        public async Task<IFileVM> Duplicate(string newFolderPath)
        {
            // GetNewName picks a name that does not clash inside newFolderPath, so duplicating
            // into the same parent gives a distinct folder.
            string newFolderName = GetNewName(this.name, string.Empty, newFolderPath);
            string newFolderFullPath = FileUtils.PathCombine(newFolderPath, newFolderName);
            Directory.CreateDirectory(newFolderFullPath);
            var copyFolderVM = new AssetFolderVM(newFolderFullPath);
            await this.DuplicateContent(copyFolderVM);
            return copyFolderVM;
        }

        private async Task DuplicateContent(AssetFolderVM folderVM)
        {
            // The subfolder list is copied before copying starts. When the destination lies inside
            // this folder, AddCopyAssetFolderVM adds the new copy to this folder's own list, and
            // iterating the live list would break or copy the copy.
            List<AssetFolderVM> cloneFolderList = new List<AssetFolderVM>(this.foldersVM.Count);
            foreach (var folder in this.foldersVM)
            {
                cloneFolderList.Add(folder);
            }

            // Copy Assets
            foreach (var asset in this.assetsVM)
            {
                await folderVM.AddCopyAssetVM(asset);
            }

            // Copy materials
            foreach (var material in this.materialsVM)
            {
                folderVM.AddCopyMaterialVM(material);
            }

            // Copy prefabs
            foreach (var prefab in this.prefabsVM)
            {
                folderVM.AddCopyPrefabVM(prefab);
            }

            // Copy scenes
            foreach (var scene in this.scenesVM)
            {
                folderVM.AddCopySceneVM(scene);
            }

            // Copy folders
            foreach (var folder in cloneFolderList)
            {
                await folderVM.AddCopyAssetFolderVM(folder);
            }
        }

        /// <summary>
        /// Checks whether exists an asset whith selected name
        /// </summary>
        /// <param name="assetName">Asset name</param>
        /// <returns>True if exists, or false if not</returns>
        public bool Exists(string assetName)
        {
            // Matching is by exact name. A null or empty name always gives false.
            bool exists = false;
            if (!string.IsNullOrEmpty(assetName))
            {
                foreach (var asset in this.assetsVM)
                {
                    if (asset.Name == assetName)
                    {
                        exists = true;
                        break;
                    }
                }
            }

            return exists;
        }

        /// <summary>
        /// Checks whether exists a scene whith selected name in the folder
        /// </summary>
        /// <param name="sceneName">Scene name</param>
        /// <returns>True if exists, or false if not</returns>
        public bool SceneExists(string sceneName)
        {
            bool exists = false;
            if (!string.IsNullOrEmpty(sceneName))
            {
                foreach (var scene in this.scenesVM)
                {
                    if (scene.Name == sceneName)
                    {
                        exists = true;
                        break;
                    }
                }
            }

            return exists;
        }

        /// <summary>
        /// This does nothing when the target is null or already the parent. Otherwise it moves the
        /// directory first and then relinks the view models, and the path is rebuilt on the next
        /// read through DirtyPath.
        /// </summary>
        public override void MoveTo(AssetFolderVM newParentFolder)
        {
            if (newParentFolder != null && newParentFolder != this.parentFolder)
            {
                var oldFullPath = this.FullPath;
                var newFullPath = FileUtils.PathCombine(newParentFolder.FullPath, this.Name);

                Directory.Move(oldFullPath, newFullPath);

                // A current parent is required here.
                this.parentFolder.FoldersVM.Remove(this);
                this.parentFolder = newParentFolder;
                this.parentFolder.FoldersVM.Add(this);
                this.DirtyPath = true;
            }
        }

        public override void Delete()
        {
            this.Delete(0);
        }

        /// <summary>
        /// recursiveLevel is 0 only for the folder the delete started on. Only that folder detaches
        /// itself from its parent, because for nested folders the parent clears its own foldersVM
        /// afterwards. Children are cleared before the recursive Directory.Delete removes the whole
        /// tree.
        /// </summary>
        public void Delete(int recursiveLevel)
        {            
            // The lists are iterated over a copy because each Delete call removes the item from
            // the live list.
            foreach (var asset in this.assetsVM.ToList())
            {
                this.DeleteAsset(asset);
            }

            this.assetsVM.Clear();

            foreach (var prefab in this.prefabsVM.ToList())
            {
                this.DeletePrefab(prefab);
            }

            this.prefabsVM.Clear();

            foreach (var material in this.materialsVM.ToList())
            {
                this.DeleteMaterial(material);
            }

            this.materialsVM.Clear();

            foreach (var vm in this.scenesVM.ToList())
            {
                this.DeleteScene(vm);
            }

            this.scenesVM.Clear();

            int level = recursiveLevel;            
            foreach (var subfolder in this.foldersVM)
            {
                level++;
                subfolder.Delete(level++);
            }

            this.foldersVM.Clear();

            if (recursiveLevel == 0 && this.parentFolder != null)
            {
                this.parentFolder.FoldersVM.Remove(this);
            }

            Directory.Delete(this.FullPath, true);
        }

        /// <summary>
        /// Removes the child asset
        /// </summary>
        /// <param name="childAsset">The child asset to remove</param>
        public void DeleteAsset(AssetVM childAsset)
        {
            if (this.assetsVM.Contains(childAsset))
            {
                this.assetsVM.Remove(childAsset);
            }
        }

        /// <summary>
        /// Removes the child asset by name
        /// </summary>
        /// <param name="assetName">The name of the asset to remove</param>
        public void DeleteAssetByName(string assetName)
        {
            if (!string.IsNullOrEmpty(assetName))
            {
                foreach (var asset in this.assetsVM)
                {
                    // Only the first asset with this name is deleted.
                    if (asset.Name == assetName)
                    {
                        asset.Delete();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the child prefab
        /// </summary>
        /// <param name="childPrefab">The child prefab to remove</param>
        public void DeletePrefab(PrefabVM childPrefab)
        {
            if (this.prefabsVM.Contains(childPrefab))
            {
                this.prefabsVM.Remove(childPrefab);
            }
        }

        /// <summary>
        /// Removes the child material
        /// </summary>
        /// <param name="childMaterial">The child material to remove</param>
        public void DeleteMaterial(MaterialVM childMaterial)
        {
            if (this.materialsVM.Contains(childMaterial))
            {
                this.materialsVM.Remove(childMaterial);
            }
        }

        /// <summary>
        /// Remove a scene from this folder
        /// </summary>
        /// <param name="childScene">Scene to remove</param>
        public void DeleteScene(SceneVM childScene)
        {
            if (this.scenesVM.Contains(childScene))
            {
                this.scenesVM.Remove(childScene);
            }
        }

        private void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = FileUtils.PathCombine(destDirName, file.Name);
                // Overwrite is false, so an existing destination file throws an IOException.
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location. 
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = FileUtils.PathCombine(destDirName, subdir.Name);
                    this.DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Checks the file for recover a scene files from autosacked scenes.
        /// </summary>
        /// <param name="wscene">The wscene file</param>
        private void CheckAutobackScene(FileInfo wscene)
        {
            try
            {
                // E.G. c:/autoback/project/scene/scene.wscene
                string projectName = WaveEditorServices.ProjectService.CurrentProject.Name;
                string sceneName = Path.GetFileNameWithoutExtension(wscene.FullName);
                string autobackFile = WaveEditorServices.AutoSaveService.GetAutobackSceneFilePath(projectName, sceneName);

                if (!string.IsNullOrEmpty(autobackFile) && File.Exists(autobackFile))
                {
                    // delete the wscene
                    File.Delete(wscene.FullName);

                    // copy the wscene
                    File.Copy(autobackFile, wscene.FullName);

                    WaveEditorServices.AutoSaveService.RemoveRecoverIndicator();

                    string logMsg = string.Format("Recoverd {0} scene file from {1}", sceneName, autobackFile);
                    WaveEditorServices.LogService.WriteInfo(this.GetType().Name, logMsg);

                    string msg = string.Format("The scene was not saved correctly the last time it was modified, so that the current {0} scene has been recovered from {1}", sceneName, autobackFile);
                    WaveEditorServices.MessengerService.Send(new UserPromptMessage("Recover scene", msg, UserPromptMessage.MessageType.Warning));
                }
            }
            catch (Exception ex)
            {
                WaveEditorServices.LogService.TraceError(this.GetType().Name, ex.Message);
            }
        }
    }
}
