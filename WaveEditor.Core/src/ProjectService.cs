/*
 * Keeps the editor's one open project, with its current scene or prefab, and drives loading,
 * saving, building, running and closing it through the shared WaveEditorServices. LoadProject
 * resolves a .sln or .weproj path to a .weproj, upgrades an old format, builds the ProjectVM,
 * optionally restores NuGet packages and loads the code, then refreshes assets, picks a scene and
 * starts a file watcher on scene files. SaveProject, BuildProject and RunProject assume a loaded
 * project, and RunProject launches whatever path the last BuildProject stored. The watcher, the
 * current scene and prefab, and the events are all tied to the project's lifetime, and
 * CloseProject tears them down. Asset lookups search the loaded project's asset tables by several
 * kinds of path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.Messages;
using WaveEditor.Core.ViewModels;
using WaveEngine.Common;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Serialization;
using WaveEngine.Framework;

namespace WaveEditor.Core
{
    /// <summary>
    /// Service to load a project
    /// </summary>
    public class ProjectService
    {
        private const string PROJECTTEMPLATEPATH = "Templates/WindowsTemplate/Project";
        private const string RESOURCESTEMPLATEPATH = "Templates/WindowsTemplate/Resources";
        private const string PROJECTSERVICENAME = "PROJECTSERVICE";
        /// <summary>
        /// Subfolder under the intermediate directory; IntermediateDirectory joins it on to give
        /// TempWPKDirectory.
        /// </summary>
        private const string EditorAssetsDirectory = "Tmp/";

        private ProjectVM currentProject;
        /// <summary>
        /// Holds the pending fetch started by GetWaveVersions, so WaitWaveVersions can await it; it
        /// is null when no fetch is running.
        /// </summary>
        private Task versionsTask;
        /// <summary>
        /// True only while RunProject awaits the running game; CheckRunning kills processes only
        /// while this is set.
        /// </summary>
        private bool isRunning;
        /// <summary>
        /// Guards LoadProject against a second load starting while the first is still awaiting; the
        /// finally block of LoadProject always clears it.
        /// </summary>
        private bool isLoadingProject;
        private SceneVM currentScene;
        private PrefabVM currentPrefab;
        private AssetFolderVM assetFolder;
        private string intermediateDirectory;
        private string tempWPKDirectory;
        /// <summary>
        /// Created by EnableSceneFilesWatcher when a project loads and dropped by
        /// DisableSceneFilesWatcher when it closes; it is null while no project is open.
        /// </summary>
        private FileSystemWatcher sceneFilesWatcher;
        private bool disableSceneFileWatcher;

        /// <summary>
        /// Occurs when a project is loading
        /// </summary>
        public event EventHandler OnProjectLoading;

        /// <summary>
        /// Occurs when a project is loaded.
        /// </summary>
        public event EventHandler OnProjectLoaded;

        /// <summary>
        /// Occurs when a project is closed
        /// </summary>
        public event EventHandler OnProjectClosed;

        /// <summary>
        /// Occurs when the scene has changed
        /// </summary>
        public event EventHandler OnSceneChanged;

        /// <summary>
        /// Occurs when the project has been saved or not
        /// </summary>
        public event EventHandler<bool> OnMadeChanges;

        public static readonly string TemporalFolder = Path.GetTempPath();

        public static PlatformType Platform = PlatformType.Windows;

        /// <summary>
        /// Gets list of WaveEngine versions.
        /// </summary>
        /// <value>The versions.</value>
        public List<string> Versions { get; private set; }

        /// <summary>
        /// Gets or sets the current prefab.
        /// </summary>
        /// <value>
        /// The current prefab.
        /// </value>
        public PrefabVM CurrentPrefab
        {
            get
            {
                return this.currentPrefab;
            }
            set
            {
                // Assigning the prefab that is already current does nothing, so it is not saved
                // again and no event is raised.
                if (this.currentPrefab != value)
                {
                    if (this.currentPrefab != null)
                    {
                        this.currentPrefab.Save();
                    }

                    // Sent before the field changes; a null value switches prefab mode off.
                    WaveEditorServices.MessengerService.Send(new PrefabModeMessage(value != null));

                    this.currentPrefab = value;
                    if (this.OnSceneChanged != null)
                    {
                        this.OnSceneChanged(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the current scene.
        /// </summary>
        /// <value>The current scene.</value>
        public SceneVM CurrentScene
        {
            get
            {
                return this.currentScene;
            }
            set
            {
                // Scenes are told apart by Id rather than by reference, and a value whose Id is
                // null is ignored.
                string currentScenePath = value.Id;
                if (currentScenePath != null)
                {
                    if (this.currentScene?.Id != currentScenePath)
                    {
                        // The outgoing scene is saved before the switch.
                        if (this.currentScene != null)
                        {
                            this.currentScene.Save();
                        }

                        this.currentScene = value;
                        // Recorded in user preferences, so the next LoadProject reopens this
                        // scene.
                        WaveEditorServices.UserPreferencesService.SceneId = currentScenePath;
                        
                        if (this.OnSceneChanged != null)
                        {
                            this.OnSceneChanged(this, new EventArgs());
                        }
                    }
                }
            }
        }

        public string IntermediateDirectory
        {
            get
            {
                return this.intermediateDirectory;
            }
            set
            {
                this.intermediateDirectory = value;
                // The derived temp WPK path is recomputed on every set, so the two paths always
                // agree.
                this.tempWPKDirectory = FileUtils.PathCombine(this.intermediateDirectory, EditorAssetsDirectory);
            }
        }

        /// <summary>
        /// Gets the temp WPK directory.
        /// </summary>
        /// <value>
        /// The temporal WPK directory.
        /// </value>
        public string TempWPKDirectory
        {
            get
            {
                return this.tempWPKDirectory;
            }
        }

        /// <summary>
        /// Gets the current project.
        /// </summary>
        /// <value>The current project.</value>
        public ProjectVM CurrentProject { get { return this.currentProject; } }

        /// <summary>
        /// Gets the resource folder.
        /// </summary>
        /// <value>
        /// The resource folder.
        /// </value>
        public AssetFolderVM AssetFolder
        {
            get
            {
                // With a project loaded, the folder lives on the project; the private field is
                // used only when no project is open.
                if (currentProject != null)
                {
                    return this.currentProject.ResourceFolder;
                }

                return this.assetFolder;
            }
            set
            {
                if (currentProject != null)
                {
                    this.currentProject.ResourceFolder = value;
                }
                else
                {
                    this.assetFolder = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [made changes].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [made changes]; otherwise, <c>false</c>.
        /// </value>
        public bool MadeChanges
        {
            get
            {
                // Reads false when no project is open.
                return this.currentProject != null && this.currentProject.MadeChanges;
            }

            set
            {
                // Does nothing without a project or when the value is unchanged, so OnMadeChanges
                // fires only on a real change.
                if (this.currentProject != null && this.currentProject.MadeChanges != value)
                {
                    this.currentProject.MadeChanges = value;
                    if (this.OnMadeChanges != null)
                    {
                        this.OnMadeChanges(this, value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [disable scene file watcher].
        /// </summary>
        /// <value>
        /// <c>true</c> if [disable scene file watcher]; otherwise, <c>false</c>.
        /// </value>
        public bool DisableSceneFileWatcher
        {
            get
            {
                return this.disableSceneFileWatcher;
            }

            set
            {
                // The watcher reports on another thread after the write; it stops watching while
                // disabled, so the editor's own writes are not reported once it is enabled again.
                this.disableSceneFileWatcher = value;
                if (this.sceneFilesWatcher != null)
                {
                    this.sceneFilesWatcher.EnableRaisingEvents = !value;
                }
            }
        }

        /// <summary>
        /// Path of the game executable returned by the last build; RunProject launches it and
        /// CheckRunning kills processes by its file name.
        /// </summary>
        private string runningProcessName = string.Empty;
        /// <summary>
        /// Working directories saved by ToAssetEnvironment; each push must be matched by one
        /// ToEditorEnvironment pop.
        /// </summary>
        private Stack<string> directoryStack = new Stack<string>();

        /// <summary>Initializes a new instance of the <see cref="ProjectService" /> class.</summary>
        public ProjectService()
        {
          
        }
        
        /// <summary>
        /// Creates the new project.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="directory">The directory.</param>
        /// <param name="version">The version.</param>
        /// <param name="platforms">The platforms.</param>
        public async Task NewProject(string name, string directory, string version, List<PlatformType> platforms)
        {
            // The folder name comes from the sanitized name, so the log shows the path the
            // converter is expected to create.
            string projectName = this.CheckProjectName(name);
            string newProjectPath = FileUtils.PathCombine(directory, projectName);

            WaveEditorServices.LogService.WriteInfo("Project", $"Creating new project {projectName} in '{newProjectPath}'.");

            try
            {                
                string projFile = WaveEditorServices.ConverterService.CreateProject(directory, projectName, version, platforms);
                // LoadProject catches its own errors, so a failed load ends up here without an
                // exception.
                await this.LoadProject(projFile);
                WaveEditorServices.LogService.WriteInfo("Project", "Project created succesfully.");

                // One analytics event is tagged per target platform, each carrying a single
                // "Platforms" entry.
                foreach (var platform in platforms)
                {
                    var dic = new Dictionary<string, string>(1);
                    dic.Add("Platforms", platform.ToString());
                    WaveEditorServices.AnalyticsService.TagEvent("Create Project", dic);
                }

            }
            catch (Exception ex)
            {              
                WaveEditorServices.LogService.WriteWarning("Project", ex.Message);              
            }
        }

        /// <summary>
        /// Checks the project name so that only ascii names valid for C# namespaces are allowed. Otherwise, 
        /// it corrects the name, if possible.
        /// </summary>
        /// <param name="newProjectName">New name of the project.</param>
        /// <returns>The name of the project checked.</returns>
        public string CheckProjectName(string newProjectName)
        {
            // Each character in this class becomes a space; the space runs are then collapsed
            // below.
            string regexSearch = "[\\.,~#%&*{}()/:<>?|\"-]";
            string replacement = " ";
            var regex = new System.Text.RegularExpressions.Regex(regexSearch);
            // Every run of whitespace becomes one underscore, so "My-Game.v2" becomes "My Game v2"
            // and then "My_Game_v2".
            string newName = System.Text.RegularExpressions.Regex.Replace(regex.Replace(newProjectName, replacement), @"\s+", "_");

            // We don't start by numbers
            if (System.Text.RegularExpressions.Regex.IsMatch(newName, @"^\d"))
            {
                // For example "3D Game" becomes "3D_Game" and then "_3D_Game".
                newName = $"_{newName}";
            }

            return newName;
        }

        public async Task ReloadProject()
        {
            if (this.currentProject == null)
            {
                return;
            }

            // The path is captured first because CloseProject clears currentProject.
            string origProject = this.currentProject.FullPath;

            this.CloseProject();

            await this.LoadProject(origProject);
        }

        /// <summary>
        /// Loads a project
        /// </summary>
        /// <param name="fileName">The project fileName</param>
        public async Task LoadProject(string fileName, bool mustCompile = true, AssetFilter assetFilter = AssetFilter.Material | AssetFilter.Texture3D | AssetFilter.Texture)
        {
            // A call made while another load is still awaiting is refused with a warning prompt
            // and changes nothing.
            if (this.isLoadingProject)
            {
                WaveEditorServices.MessengerService.Send(new UserPromptMessage("Another project is loading", "You need to wait that another project is loaded", UserPromptMessage.MessageType.Warning));
                return;
            }

            this.isLoadingProject = true;

            try
            {
                WaveEditorServices.MessengerService.Send(new BusyMessage(true, true));

                // Serializer caches are cleared before anything from the new project is read.
                SerializerFactory.CleanAllCaches();

                // Going through the property saves any open prefab and leaves prefab mode before
                // the project is replaced.
                this.CurrentPrefab = null;

                string fileNameProcessed = FileUtils.ToForwardSlash(fileName);
                string extension = Path.GetExtension(fileNameProcessed).ToLower();
                string weprojFilePath = string.Empty;
                if (extension == ".sln")
                {
                    // Ugh! The user has loaded old .sln without opening weproj
                    string slnFileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileNameProcessed);
                    // The name is cut at its last underscore, so "Game_Windows.sln" looks for
                    // "Game.weproj" anywhere below the .sln folder. A name with no underscore
                    // makes Substring throw, and more than one match makes SingleOrDefault throw;
                    // the catch below logs either one.
                    int endOfName = slnFileNameWithoutExtension.LastIndexOf("_");
                    string weprojFileName = slnFileNameWithoutExtension.Substring(0, endOfName);

                    // Find project
                    DirectoryInfo directoryInfo = new DirectoryInfo(Path.GetDirectoryName(fileNameProcessed));
                    var weprojInfo = directoryInfo.GetFiles($"{weprojFileName}.weproj", SearchOption.AllDirectories).SingleOrDefault();
                    if (weprojInfo != null)
                    {
                        weprojFilePath = FileUtils.ToForwardSlash(weprojInfo.FullName);
                    }
                    else
                    {
                        throw new ArgumentException($"weproj file associated to {fileNameProcessed} not found");
                    }
                }
                else if (extension == ".weproj")
                {
                    weprojFilePath = fileNameProcessed;
                }
                else
                {
                    throw new ArgumentException($"Don't recognizer project file extension ({extension})");
                }

                // A project of an older format is upgraded in place, with a backup beside it, before
                // it is read; one that the upgrade leaves obsolete is not opened.
                var upgrader = WaveEditorServices.ProjectUpgraderService;
                if (File.Exists(weprojFilePath) && upgrader.IsObsoleteProjectFormat(weprojFilePath))
                {
                    string upgradeLog = await upgrader.UpgradeProject(weprojFilePath);
                    // The format is checked again after the upgrade, and a project that is still
                    // obsolete fails the load.
                    if (upgrader.IsObsoleteProjectFormat(weprojFilePath))
                    {
                        throw new InvalidOperationException($"Project {weprojFilePath} could not be upgraded: see {upgradeLog}");
                    }

                    WaveEditorServices.LogService.WriteInfo(PROJECTSERVICENAME, $"Project {weprojFilePath} upgraded to the current format: see {upgradeLog}");
                }

                // From here currentProject is set, so failures caught below must clear it again.
                this.currentProject = new ProjectVM(weprojFilePath);

                // Without a solution directory or a name the load stops here, before any loading
                // event; the finally block still clears the busy state.
                if (string.IsNullOrEmpty(this.currentProject.SolutionDirectory) || string.IsNullOrEmpty(this.currentProject.Name))
                {
                    return;
                }

                // Going through the property also sets TempWPKDirectory, which ToAssetEnvironment
                // depends on.
                this.IntermediateDirectory = this.currentProject.IntermediateDirectory;

                if (this.OnProjectLoading != null)
                {
                    // Raised before the project reads its contents, so listeners see the new
                    // project before it is filled.
                    this.OnProjectLoading(this, new EventArgs());
                }

                this.currentProject.Load();

                this.currentProject.CheckResourceFolder();

                WaveEditorServices.UserPreferencesService.Load();

                if (mustCompile)
                {
                    // Code is loaded and the type caches are reset only after the packages
                    // restore.
                    bool restored = await WaveEditorServices.BuildService.RestoreNugetPackages();

                    if (restored)
                    {
                        await WaveEditorServices.RoslynService.LoadProject();
                        WaveEditorServices.SerializationService.IsDirty = true;
                        SerializationUtils.CleanWaveTypesCache();
                    }
                    else
                    {
                        string error = "Error restoring NuGet packages";
                        string desc = $"Cannot restore packages on loaded solution: {this.currentProject.SlnPath}.\n" +
                            $"Try to restore the NuGet packages using your favourite IDE (Visual Studio, Xamarin Studio, etc...)";

                        WaveEditorServices.MessengerService.Send(new UserPromptMessage(error, desc, UserPromptMessage.MessageType.Error));
                        // On a failed restore the load is abandoned and no project stays open; the
                        // return still passes through the finally block.
                        this.currentProject = null;
                        return;
                    }
                }

                // Runs on both paths, and is told whether the project was compiled.
                this.currentProject.CheckGameInfo(mustCompile);

                await this.currentProject.Refresh(assetFilter);
                
                WaveEditorServices.ConfigurationService.AddRecentProject(fileNameProcessed);

                // Assigned through the field, so no previous scene is saved and OnSceneChanged is
                // not raised; OnProjectLoaded follows instead.
                if (this.currentProject.Scenes.Count > 0)
                {
                    string sceneId = WaveEditorServices.UserPreferencesService.SceneId;
                    if (!string.IsNullOrEmpty(sceneId) && this.currentProject.Scenes.ContainsKey(sceneId))
                    {
                        this.currentScene = this.currentProject.Scenes[sceneId];
                    }
                    else
                    {
                        // load default scene
                        this.currentScene = this.currentProject.Scenes.First().Value;
                        // With no remembered scene, the first entry of Scenes is taken and its Id
                        // and default mode are stored as the new preference.
                        WaveEditorServices.UserPreferencesService.SceneId = this.currentScene.Id;
                        WaveEditorServices.UserPreferencesService.SceneMode = this.currentScene.DefaultSceneMode;
                    }
                }

                // Started only after the asset folder is known, because the watcher roots itself
                // at AssetFolder.FullPath.
                this.EnableSceneFilesWatcher();

                if (this.OnProjectLoaded != null)
                {
                    this.OnProjectLoaded(this, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                // Any failure leaves no project open; the error is traced rather than rethrown to
                // the caller.
                this.currentProject = null;
                WaveEditorServices.LogService.TraceError(GetType().Name, ex.ToString());
            }
            finally
            {
                // Always clears the busy indicator and the loading guard, on success, early return
                // or failure.
                WaveEditorServices.MessengerService.Send(new BusyMessage(false, true));
                this.isLoadingProject = false;
            }
        }

        public void CreateResources(string assetPath)
        {
            WaveEditorServices.ConverterService.AddResources(assetPath);
        }


        /// <summary>
        /// Saves the project
        /// </summary>
        public void SaveProject()
        {
            // A project without a scene file path is treated as having no project, and nothing is
            // saved.
            if (this.currentProject == null || this.currentScene == null ||
                string.IsNullOrEmpty(this.currentScene.FullPath))
            {
                WaveEditorServices.LogService.WriteWarning(GetType().Name, "There isn't a project detected");
                return;
            }

            // The open prefab is saved first and apart from the result checked below.
            if (this.currentPrefab != null)
            {
                this.currentPrefab.Save();
            }

            // The watcher is turned off so the editor's own scene write is not reported as an
            // outside change.
            this.DisableSceneFileWatcher = true;

            try
            {
                var projectSaved = this.currentProject.Save();
                var sceneSaved = this.currentScene.Save();

                // The unsaved flag and the recovery marker are cleared only when both the project
                // and the scene saved.
                if (projectSaved && sceneSaved)
                {
                    WaveEditorServices.MessengerService.Send(new SaveProjectMessage());
                    WaveEditorServices.UserPreferencesService.Save();
                    this.MadeChanges = false;
                    WaveEditorServices.AutoSaveService.RemoveRecoverIndicator();
                }
            }
            finally
            {
                // Runs even when a save throws, so the watcher is never left off.
                this.DisableSceneFileWatcher = false;
            }
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void CloseProject()
        {
            if (this.currentProject != null)
            {
                WaveEditorServices.UserPreferencesService.Save();
                this.currentProject.Close();
                // Cleared through the field, so the scene is not saved again and no event is
                // raised for it.
                this.currentScene = null;
                // Through the property, so an open prefab is saved, prefab mode ends and
                // OnSceneChanged is raised.
                this.CurrentPrefab = null;
                this.currentProject = null;

                // The watcher is stopped before OnProjectClosed is raised.
                this.DisableSceneFilesWatcher();

                if (this.OnProjectClosed != null)
                {
                    this.OnProjectClosed(this, null);
                }
            }
        }

        /// <summary>
        /// Gets the asset by path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Asset by path</returns>
        public AssetVM GetAssetByPath(string path)
        {
            int index;
            return this.GetAssetByPath(path, out index);
        }

        /// <summary>
        /// Gets the asset by path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="index">The index inside asset exported bundle.</param>
        /// <returns>Asset by path</returns>
        public AssetVM GetAssetByPath(string path, out int index)
        {
            AssetVM assetVM = null;
            index = -1;

            // For a null or empty path, the result is null with index -1.
            if (!string.IsNullOrEmpty(path))
            {
                foreach (var asset in this.currentProject.Assets.Values)
                {
                    // A direct match on the info, full or relative path returns at once with index
                    // -1; otherwise each export path is tried, and a match sets index to its
                    // position.
                    if (asset.InfoPath == path || asset.FullPath == path || asset.RelativePath == path)
                    {
                        assetVM = asset;
                        break;
                    }

                    if (asset.ExportPaths != null)
                    {
                        int i = 0;
                        foreach (var output in asset.ExportPaths)
                        {
                            if (output.Path == path)
                            {
                                assetVM = asset;
                                index = i;
                                break;
                            }

                            i++;
                        }
                    }

                    // Setting index means an export path matched and ended the inner loop, so the
                    // outer loop stops too.
                    if (index >= 0)
                    {
                        break;
                    }
                }

                // The fallback runs only when the file name, without its extension, has no second
                // extension: "Textures/wall.png" passes this test and "Textures/wall.png.wpk" does
                // not.
                if (assetVM == null && string.IsNullOrEmpty(Path.GetExtension(Path.GetFileNameWithoutExtension(path))))
                {
                    foreach (var asset in this.currentProject.Assets.Values)
                    {
                        if (asset.ExportPaths != null)
                        {
                            int i = 0;
                            foreach (var output in asset.ExportPaths)
                            {
                                string dir1 = Path.GetDirectoryName(path);
                                string dir2 = Path.GetDirectoryName(output.Path);

                                if (dir1 == dir2)
                                {
                                    // Two extensions are stripped from the export path, so
                                    // "Textures/wall.png.wpk" gives "wall" and matches a path
                                    // "Textures/wall.jpg" in the same folder.
                                    string fileName = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(output.Path));
                                    if (Path.GetFileNameWithoutExtension(path) == fileName)
                                    {
                                        assetVM = asset;
                                        index = i;
                                        break;
                                    }
                                }

                                i++;
                            }
                        }

                        if (index >= 0)
                        {
                            break;
                        }
                    }
                }
            }

            return assetVM;
        }

        /// <summary>
        /// Gets the material by path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>the material VM</returns>
        public MaterialVM GetMaterialByPath(string path, bool exportPath = false)
        {
            return this.currentProject.Materials.Values.Where(a => path == a.ExportPath).FirstOrDefault();
        }
        
        /// <summary>
        /// Gets the prefab by path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>prefab by path</returns>
        public PrefabVM GetPrefabByPath(string path, bool exportPath = false)
        {
            return this.currentProject.Prefabs.Values.Where(a => path == a.RelativePath).FirstOrDefault();
        }

        /// <summary>
        /// Gets the dependency by path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>dependency by path</returns>
        public IDependencyAsset GetDependencyByPath(string path, AssetType assetType)
        {
            switch (assetType)
            {
                case AssetType.Material:
                    return this.GetMaterialByPath(path);
                case AssetType.Prefab:
                    return this.GetPrefabByPath(path);
                case AssetType.Scene:
                    // For scene dependencies the path is treated as an entity path in the current
                    // scene.
                    return this.currentScene.FindEntity(path);
                default:
                    return this.GetAssetByPath(path);
            }
        }

        /// <summary>
        /// Builds the project.
        /// </summary>
        public async Task BuildProject()
        {
            if (this.currentProject == null)
            {
                WaveEditorServices.LogService.TraceError(GetType().Name, "There isn't a project detected");
                return;
            }

            // The scene's cameras are active only while the scene is saved, and are disabled
            // again right after.
            this.currentScene?.ActiveDefaultCamera();
            this.SaveProject();
            this.currentScene?.DisableDefaultCamera();

            // An empty list clears the entity selection before the build.
            WaveEditorServices.MessengerService.Send(this, new SelectEntityMessage(new List<string>()));

            if (!string.IsNullOrEmpty(this.currentProject.SlnPath))
            {
                // A game still running from an earlier run is killed first.
                this.CheckRunning();

                // Any TempBuild folder left in the system temp folder is deleted with its contents
                // before building.
                DirectoryInfo tempBuildFolder = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "TempBuild"));

                if (tempBuildFolder.Exists)
                {
                    tempBuildFolder.Delete(true);
                }

                // The returned executable path is stored for RunProject and CheckRunning.
                this.runningProcessName = await WaveEditorServices.BuildService.Build(this.currentProject.SlnPath, "Debug", true);

                WaveEditorServices.AnalyticsService.TagEvent("Build Project", null);
            }
            else
            {
                WaveEditorServices.LogService.WriteWarning(PROJECTSERVICENAME, "Solution sln file not found");
            }
        }
        
        private void CheckRunning()
        {
            if (this.isRunning && !string.IsNullOrWhiteSpace(this.runningProcessName))
            {
                // Processes are matched by executable name without extension, so
                // "bin/Debug/Game.exe" kills every process named "Game".
                foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(this.runningProcessName)))
                {
                    p.Kill();
                    p.Close();
                }
            }
        }

        /// <summary>
        /// Runs the project.
        /// </summary>
        public async Task RunProject()
        {
            if (this.runningProcessName == null)
            {
                WaveEditorServices.MessengerService.Send(new UserPromptMessage("Build Failed", "Build Failed", UserPromptMessage.MessageType.Error));
                return;
            }

            if (this.currentProject == null)
            {
                WaveEditorServices.LogService.TraceError(PROJECTSERVICENAME, "There isn't a project detected");
                return;
            }

            // The project is saved again, but not rebuilt, before launching.
            this.SaveProject();

            if (!string.IsNullOrEmpty(this.currentProject.SlnPath))
            {
                this.CheckRunning();

                // Set only for the time RunApp is awaited, so a build started meanwhile can kill
                // this game.
                this.isRunning = true;

                await WaveEditorServices.ProcessService.RunApp(this.runningProcessName, string.Empty);

                this.isRunning = false;

                WaveEditorServices.LogService.WriteInfo(PROJECTSERVICENAME, "Closed Game Window");
            }
            else
            {
                WaveEditorServices.LogService.WriteWarning(GetType().Name, "Solution sln file not found");
            }
        }

        /// <summary>
        /// Only refresh assets and materials, no whole project recompilation.
        /// </summary>
        public async Task RefreshOnlyAssetsAndMaterials()
        {
            // The asset folder is refreshed with the same default filter that LoadProject uses,
            // and the project is not recompiled.
            WaveEditorServices.MessengerService.Send(new BusyMessage(true, true));

            var assetPath = this.AssetFolder.FullPath;
            await this.AssetFolder.Refresh(AssetFilter.Material | AssetFilter.Texture3D | AssetFilter.Texture);

            WaveEditorServices.MessengerService.Send(new BusyMessage(false, true));
        }

        /// <summary>
        /// Enables the asset working directory.
        /// </summary>
        public void ToAssetEnvironment()
        {
            // The current directory is pushed so ToEditorEnvironment can restore it; assets then
            // resolve relative to TempWPKDirectory.
            this.directoryStack.Push(Environment.CurrentDirectory);
            Environment.CurrentDirectory = this.TempWPKDirectory;
        }

        /// <summary>
        /// Disables the asset working directory.
        /// </summary>
        public void ToEditorEnvironment()
        {
            // Calling this without a matching ToAssetEnvironment pops an empty stack, which throws
            // InvalidOperationException.
            Environment.CurrentDirectory = this.directoryStack.Pop();
        }

        public async Task GetWaveVersionsAsync()
        {
            var storedVersions = WaveEditorServices.ConfigurationService.WaveVersions;

            List<string> versions = await WaveEditorServices.BuildService.GetLatestWaveVersions();

            // A null or empty result from the fetch keeps the stored list; a fresh list replaces
            // the stored configuration.
            if (versions == null || versions.Count == 0)
            {
                versions = storedVersions;
            }
            else
            {
                WaveEditorServices.ConfigurationService.WaveVersions = versions;
            }

            this.Versions = versions;
        }

        public async void GetWaveVersions()
        {
            // The task is stored before it is awaited, so WaitWaveVersions can join a fetch that
            // is already running.
            this.versionsTask = this.GetWaveVersionsAsync();

            await this.versionsTask;
            this.versionsTask = null;
        }

        public async Task WaitWaveVersions()
        {
            // Returns at once when no fetch is pending.
            if (this.versionsTask != null)
            {
                await this.versionsTask;
            }
        }

        /// <summary>
        /// Finds the entity.
        /// </summary>
        /// <param name="entityPath">The entity path.</param>
        /// <returns>
        /// Entity
        /// </returns>
        public EntityVM FindEntity(string entityPath)
        {
            // An open prefab takes precedence over the scene when resolving entity paths.
            if (currentPrefab != null)
            {
                return currentPrefab.FindEntity(entityPath);
            }

            if (currentScene != null)
            {
                return currentScene.FindEntity(entityPath);
            }

            return null;
        }

        #region Private Methods

        private void EnableSceneFilesWatcher()
        {
            // Watches scene meta files anywhere under the asset folder; only Changed events are
            // handled.
            this.sceneFilesWatcher = new FileSystemWatcher()
            {
                IncludeSubdirectories = true,
                Filter = $"*{SceneVM.MetaExtension}",
                Path = this.AssetFolder.FullPath
            };

            this.sceneFilesWatcher.Changed += this.SceneFilesWatcher_Changed;
            this.sceneFilesWatcher.EnableRaisingEvents = true;
        }

        private void SceneFilesWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // The flag is checked again here as well as in the watcher, because the watcher raises
            // its events on another thread.
            if (this.DisableSceneFileWatcher)
            {
                return;
            }

            string sceneName = Path.GetFileName(e.FullPath);
            WaveEditorServices.LogService.WriteInfo(GetType().Name, $"{sceneName} scene was changed outsite of Editor (eventType: {e.ChangeType.ToString()})");
            WaveEditorServices.MessengerService.Send(new SceneChangedOutsiteMessage(sceneName));
        }

        private void DisableSceneFilesWatcher()
        {
            if (this.sceneFilesWatcher == null)
            {
                return;
            }

            // Events are stopped and the handler is detached before the reference is dropped, so a
            // late event does not reach this service.
            this.sceneFilesWatcher.EnableRaisingEvents = false;
            this.sceneFilesWatcher.Changed -= this.SceneFilesWatcher_Changed;
            this.sceneFilesWatcher = null;
        }

        #endregion
    }
}
