/*
 * Keeps one editor asset file in step with an AssetModel stored in a sidecar file next to it,
 * named after the asset file with ".winfo" appended. The path constructor does one of two things:
 * it loads an existing sidecar and finds the file it tracks, or it preprocesses a new file and
 * writes its sidecar. For a model asset that has a parent folder, it also creates resource folders
 * and material files. Either constructor registers the asset by Id in the open project.
 * ExportAsset compiles the sidecar into the project's temporary package directory and keeps the
 * outputs as paths relative to that directory, and GetPath hands those paths to dependents.
 * Renaming, moving and deleting update the file, its sidecar and those outputs together, then
 * notify dependents through RefreshDependencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using WaveEngine.Common;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Services;
using WaveEditor.Core.Helpers;
using WaveEngine.Common.Graphics;
using WaveEditor.Core.Services;
using WaveEngine.Common.Attributes;
using WaveEngine.Framework.Animation;
using WaveEngine.Framework.Resources;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Managers;
using WaveEngine.Materials;
using WaveEditor.Exporter.Utils;
using WaveEditor.Core.Messages;

namespace WaveEditor.Core.ViewModels
{
    public class AssetVM : DependencyAssetVM<AssetModel>
    {
        /// <summary>
        /// Folder that holds this asset in the tree. FullPath is rebuilt from this folder's path
        /// when DirtyPath is set, and a null parent makes GenerateAdditionalFiles do nothing.
        /// </summary>
        private AssetFolderVM parentFolder;

        /// <summary>
        /// Appended to the whole file name rather than replacing its extension, so "rock.png" gets
        /// "rock.png.winfo". The constructor compares it against a lowercased extension.
        /// </summary>
        public static string MetaExtension = ".winfo";

        /// <summary>
        /// Extension of compiled package files; it is excluded when the constructor guesses the
        /// tracked file for a name that has no extension.
        /// </summary>
        public static string CompileExtension = ".wpk";

        /// <summary>
        /// Outputs of the last export that produced any, with paths relative to the temp package
        /// directory. It is null until then, which is why several callers substitute an empty list.
        /// </summary>
        private List<AssetOutput> exportPaths;

        public const string AnimationPostfix = "_animation";

        public byte[] Thumbnail
        {
            get
            {
                return this.model.Thumbnail;
            }
            set
            {
                this.model.Thumbnail = value;
            }
        }

        public string InfoPath
        {
            get
            {
                // Derived from FullPath each time it is read, e.g. "Assets/rock.png" gives
                // "Assets/rock.png.winfo", so changing FullPath moves where the sidecar is looked
                // for.
                return FileUtils.PathCombine(Path.GetDirectoryName(this.FullPath), string.Format("{0}{1}", Path.GetFileName(this.FullPath), AssetVM.MetaExtension));
            }
        }

        public object Instance
        {
            get
            {
                return this.model;
            }
        }

        public override string Name
        {
            get
            {
                return base.Name;
            }

            set
            {
                // Captured first so the old sidecar can still be found once the name has changed.
                var oldInfoPath = this.InfoPath;

                base.Name = value;

                RenamePath(oldInfoPath, value, true);

                if (this.exportPaths != null)
                {
                    foreach (var assetOutput in this.exportPaths)
                    {
                        // Each output file under the temp package directory is renamed on disk
                        // first, then its stored relative path is updated to the renamed form.
                        RenamePath(FileUtils.PathCombine(WaveEditorServices.ProjectService.TempWPKDirectory, assetOutput.Path), value, true);
                        assetOutput.Path = RenamePath(assetOutput.Path, value, false);
                    }
                }

                // Sends a refresh message for every output and lets registered dependents re-read
                // this asset under its new name.
                this.Refresh();
            }
        }

        public override string FullPath
        {
            get
            {
                // Rebuilt lazily after MoveTo sets DirtyPath, as the parent folder's path plus
                // Name. With no parent the stored path stays as it is and only the flag is
                // cleared.
                if (this.DirtyPath)
                {
                    if (this.parentFolder != null)
                    {
                        var parentPath = this.parentFolder.FullPath;
                        this.FullPath = FileUtils.PathCombine(parentPath, this.Name);
                    }

                    this.DirtyPath = false;
                }

                return base.FullPath;
            }
        }

        public List<AssetOutput> ExportPaths
        {
            get
            {
                return this.exportPaths;
            }
        }

        public Object Asset
        {
            get
            {
                return this.model.Asset;
            }
        }

        public bool AsRaw
        {
            get
            {
                return this.model.AsRaw;
            }

            set
            {
                this.model.AsRaw = value;
            }
        }

        public bool HasDependencies
        {
            get
            {
                if (this.dependencies.Count() > 0)
                {
                    return true;
                }

                return false;
            }
        }

        public override AssetType AssetType
        {
            get
            {
                // Order matters: cube maps and sprite sheets are tested before TextureModel, so a
                // type deriving from it is not reported as a plain texture. A file of no kind the
                // exporter knows (no asset element, e.g. a tiled map or a skeleton) is a generic
                // asset; other unknown assets give None.
                var asset = this.model.Asset;

                if (asset == null)
                {
                    return AssetType.Generic;
                }
                else if (asset is SoundModel)
                {
                    return AssetType.Sound;
                }
                else if (asset is CubeMapModel)
                {
                    return AssetType.CubeTexture;
                }
                else if (asset is SpriteSheetModel)
                {
                    return AssetType.SpriteSheet;
                }
                else if (asset is TextureModel)
                {
                    return AssetType.Texture;
                }
                else if (asset is FontModel)
                {
                    return AssetType.Font;
                }
                else if (asset is ModelAssetModel)
                {
                    return AssetType.Model;
                }

                return AssetType.None;
            }
        }

        public AssetFolderVM ParentFolder
        {
            get
            {
                return this.parentFolder;
            }

            set
            {
                this.parentFolder = value;
            }
        }

        /// <summary>
        /// Builds the view model from a path on disk. A path that is neither a file nor a directory
        /// leaves the empty model in place and registers nothing in the project.
        /// </summary>
        public AssetVM(string filePath, AssetFolderVM parentFolder)
            : base(new AssetModel())
        {
            this.parentFolder = parentFolder;

            if (File.Exists(filePath) || Directory.Exists(filePath))
            {
                var fileName = Path.GetFileName(filePath);
                var directoryPath = Path.GetDirectoryName(filePath);

                // Lowercased, so a sidecar written with an upper-case extension is still
                // recognised as one.
                var extension = Path.GetExtension(filePath).ToLowerInvariant();

                // winfo file
                if (extension == MetaExtension)
                {
                    try
                    {
                        // The sidecar is the entry point here, and the name is the tracked file's
                        // name, e.g. "rock.png.winfo" gives "rock.png".
                        this.model = WaveEditorServices.SerializationService.Deserialize<AssetModel>(filePath);
                        this.name = Path.GetFileNameWithoutExtension(fileName);
                        this.modifiedDate = new FileInfo(filePath).LastWriteTimeUtc;

                        var asset = this.model.Asset;
                        string[] directoryAssets;

                        // Sprite sheets and cube maps track a directory rather than a single file,
                        // so sibling directories are searched instead of files.
                        if (asset is SpriteSheetModel || asset is CubeMapModel)
                        {
                            directoryAssets = Directory.GetDirectories(directoryPath);
                        }
                        else
                        {
                            directoryAssets = Directory.GetFiles(directoryPath);
                        }

                        var trackedFileExtension = Path.GetExtension(this.name);

                        // An exact match on the full name, skipping sidecars, picks the tracked
                        // file.
                        var trackedFilePath = directoryAssets.Where(f => Path.GetFileName(f) == this.name && Path.GetExtension(f) != AssetVM.MetaExtension).FirstOrDefault();

                        if (trackedFilePath != null)
                        {
                            this.FullPath = FileUtils.ToForwardSlash(trackedFilePath);
                        }
                        else if (String.IsNullOrEmpty(trackedFileExtension))
                        {
                            // Assets without extension not supported but..
                            var similarFiles = directoryAssets.Where(f => Path.GetFileNameWithoutExtension(f) == this.name && Path.GetExtension(f) != AssetVM.MetaExtension && Path.GetExtension(f) != CompileExtension);

                            if (similarFiles.Count() == 1)
                            {
                                trackedFilePath = similarFiles.First();
                                // Example: a sidecar "rock.winfo" with one sibling "rock.png"
                                // points FullPath at "rock.png", and the sidecar is then moved to
                                // "rock.png.winfo" so that InfoPath finds it.
                                this.FullPath = FileUtils.ToForwardSlash(trackedFilePath);

                                // Fix winfo asset name
                                File.Move(filePath, this.InfoPath);
                            }
                            else
                            {
                                this.FullPath = FileUtils.ToForwardSlash(filePath); // Tracked file not found
                            }
                        }
                        else
                        {
                            this.FullPath = FileUtils.ToForwardSlash(filePath); // Tracked file not found
                        }

                        // If the asset id is empty, generate a new one
                        if (string.IsNullOrEmpty(this.model.Id))
                        {
                            // Written back at once so the generated Id is kept on the next load;
                            // the project dictionary is keyed on it.
                            this.model.Id = Guid.NewGuid().ToString();
                            WaveEditorServices.SerializationService.Serialize<AssetModel>(filePath, this.model);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed load only logs a warning. The asset keeps whatever model and
                        // path were set so far and is still registered below if a project is open.
                        WaveEditorServices.LogService.WriteWarning(this.GetType().Name, string.Format("Could not load asset {0} error message:{1}", filePath, ex.Message));
                    }
                }
                // track other files
                else
                {
                    // Any other file is treated as a new asset: it becomes the tracked file and a
                    // fresh model and sidecar are made for it.
                    this.name = fileName;

                    this.model = new AssetModel();
                    this.model.Path = filePath;

                    // Preprocess the asset
                    WaveEditorServices.ExportService.PreprocessAsset(this.model, WaveEditorServices.ProjectService?.IntermediateDirectory);

                    // Serializar el modelo para generar el WINFO correspondiente
                    using (var fs = new FileStream(FileUtils.PathCombine(Path.GetDirectoryName(filePath), string.Format("{0}{1}", Path.GetFileName(filePath), AssetVM.MetaExtension)), FileMode.Create))
                    {
                        // FileMode.Create replaces any sidecar already present for this file.
                        WaveEditorServices.SerializationService.Serialize(fs, this.model);
                    }

                    // Not awaited, so folder and material creation can still be running after the
                    // constructor returns.
                    this.GenerateAdditionalFiles();
                }

                // Add the asset to the project assets if the project is opened
                if (WaveEditorServices.ProjectService.CurrentProject != null)
                {
                    // Registered under the model's Id; FindMaterialTexture later searches this
                    // collection for textures.
                    WaveEditorServices.ProjectService.CurrentProject.Assets.Add(this.Id, this);
                }
            }
        }

        /// <summary>
        /// For a model asset, makes sure each embedded resource's directory exists as a subfolder
        /// of the parent. It also writes a standard material file for each imported material the
        /// parent folder does not already list.
        /// </summary>
        private async void GenerateAdditionalFiles()
        {
            // Folders and material files are created relative to the parent folder, so nothing is
            // generated without one.
            if (this.parentFolder == null)
            {
                return;
            }

            // Generate the safe material if is needed
            if (this.model.Asset is ModelAssetModel)
            {
                var modelAsset = this.model.Asset as ModelAssetModel;

                // Create and/or refresh embeded resources directories
                foreach (var resource in modelAsset.EmbeddedResources)
                {
                    var resourceDir = Path.GetDirectoryName(resource);
                    // Only the directory part of each resource path is compared, and only against
                    // the parent's direct subfolder names.
                    var assetResourcedir = this.parentFolder.FoldersVM.FirstOrDefault(f => f.Name == resourceDir);
                    if (assetResourcedir == null)
                    {
                        assetResourcedir = await this.parentFolder.AddNewFolder(resourceDir);

                        WaveEditorServices.MessengerService.Send(new AddFolderMessage(assetResourcedir));
                        // A new folder is announced first and then scanned so its assets,
                        // materials and prefabs appear.
                        await assetResourcedir.RefreshAssetsMaterialsPrefabs(AssetFilter.All);
                    }
                }

                foreach (var material in modelAsset.Materials)
                {
                    // Compare with materialvms and not tracked materialvms fields
                    if (!this.parentFolder.MaterialsVM.Exists(m => m.NameWithoutExtension == material.Name))
                    {
                        // Find the textures first; a material names a texture by its exported
                        // file, as the property panel's texture rows write it
                        var diffuseTexture = this.FindMaterialTexture(material.DiffuseTextureFile);
                        var emissiveTexture = this.FindMaterialTexture(material.EmissiveTextureFile);
                        var normalTexture = this.FindMaterialTexture(material.NormalTextureFile);

                        var newMaterialModel = new MaterialModel { Id = Guid.NewGuid().ToString() };
                        // Texture paths are each texture's first exported output, so an unexported
                        // texture yields null. Opacity 1 gives a lit material on the opaque layer;
                        // any other opacity gives an unlit one on the alpha layer.
                        var newMaterial = new StandardMaterial
                        {
                            Alpha = material.Opacity,
                            Diffuse1Path = diffuseTexture != null ? diffuseTexture.GetPath(0, null) : string.Empty,
                            DiffuseColor = diffuseTexture != null ? Color.White : material.DiffuseColor, // If the texture exists, we need to have the color in white.
                            NormalPath = normalTexture != null ? normalTexture.GetPath(0, null) : string.Empty,
                            EmissivePath = emissiveTexture != null ? emissiveTexture.GetPath(0, null) : string.Empty,
                            AmbientColor = material.AmbientColor,
                            EmissiveColor = material.EmissiveColor,
                            LightingEnabled = material.Opacity == 1 ? true : false,
                            LayerId = material.Opacity == 1 ? DefaultLayers.Opaque : DefaultLayers.Alpha,
                        };

                        newMaterialModel.Material = newMaterial;

                        // The "Materials" subfolder is looked up for each material and created the
                        // first time it is missing.
                        var materialsDir = this.parentFolder.FoldersVM.FirstOrDefault(f => f.Name == "Materials");
                        string materialPath = null;

                        if (materialsDir == null)
                        {
                            materialsDir = await this.parentFolder.AddNewFolder("Materials");

                            WaveEditorServices.MessengerService.Send(new AddFolderMessage(materialsDir));
                        }

                        // Example: a material "Wood" is written to the Materials folder as "Wood"
                        // plus the material extension defined by MaterialVM.
                        materialPath = FileUtils.PathCombine(materialsDir.FullPath,  $"{material.Name}{MaterialVM.MetaExtension}");
                        // An existing file is left untouched even when the folder's view models
                        // did not list it, so user edits are not overwritten.
                        if (!File.Exists(materialPath))
                        {
                            newMaterialModel.Path = materialPath;
                            WaveEditorServices.SerializationService.Serialize(materialPath, newMaterialModel);

                            var assetMaterial = new MaterialVM(newMaterialModel);
                            assetMaterial.ParentFolder = materialsDir;
                            materialsDir.MaterialsVM.Add(assetMaterial);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares file names without extensions, e.g. "tex/wood.png" matches a texture asset
        /// "wood.jpg". It returns the first match, or null for an empty name or no match. A project
        /// must be open.
        /// </summary>
        private AssetVM FindMaterialTexture(string textureName)
        {
            AssetVM texture = null;
            if (!String.IsNullOrEmpty(textureName))
            {
                var diffuseTextureName = Path.GetFileNameWithoutExtension(textureName);
                texture = WaveEditorServices.ProjectService.CurrentProject.Assets.Where(a => a.Value.AssetType == AssetType.Texture && a.Value.NameWithoutExtension == diffuseTextureName).FirstOrDefault().Value;
            }

            return texture;
        }

        /// <summary>
        /// Rewrites the sidecar from the current model, deletes the previous outputs from the temp
        /// directory, then exports again so the outputs reflect the model.
        /// </summary>
        public async Task UpdateWinfo()
        {
            // Serializar el modelo para generar el WINFO correspondiente
            using (var fs = new FileStream(FileUtils.PathCombine(Path.GetDirectoryName(this.FullPath), string.Format("{0}{1}", Path.GetFileName(this.FullPath), AssetVM.MetaExtension)), FileMode.Create))
            {
                WaveEditorServices.SerializationService.Serialize(fs, this.model);
            }

            foreach(var file in this.exportPaths ?? new List<AssetOutput>())
            {
                try
                {
                    // A file that cannot be deleted is skipped so the re-export below still runs.
                    File.Delete(FileUtils.PathCombine(WaveEditorServices.ProjectService.TempWPKDirectory, file.Path));
                }
                catch (Exception e)
                {
                }
            }

            await this.ExportAsset();
        }

        /// <summary>
        /// Used for models whose sidecar is already written, such as duplicates. The name and
        /// modified date both come from the model's Path.
        /// </summary>
        public AssetVM(AssetModel model) : base(model)
        {
            this.name = Path.GetFileName(this.model.Path);
            this.modifiedDate = new FileInfo(this.model.Path).LastWriteTimeUtc;

            // Add the asset to the project assets if the project is opened
            if (WaveEditorServices.ProjectService.CurrentProject != null)
            {
                WaveEditorServices.ProjectService.CurrentProject.Assets.Add(this.Id, this);
            }
        }

        /// <summary>
        /// Exports the sidecar into a temp directory that mirrors the asset's folder, then stores
        /// every output path relative to the temp package directory so GetPath and MoveTo can
        /// rebase them.
        /// </summary>
        public async Task ExportAsset()
        {
            var relativePath = FileUtils.GetRelativePath(Path.GetDirectoryName(this.FullPath), null); // Export the file to the proper directory according to the hierarchy of files.
            var exportPath = FileUtils.PathCombine(WaveEditorServices.ProjectService.TempWPKDirectory, relativePath); // Create the directory temp where export the file
            ExportResult exportResult = null;

            try
            {
                var assetsPath = WaveEditorServices.ProjectService.AssetFolder.FullPath;
                var intermediatePath = WaveEditorServices.ProjectService.IntermediateDirectory;

                exportResult = await WaveEditorServices.ExportService.ExportFile(this.InfoPath, exportPath, ProjectService.Platform, null, inplace: false, sourcesDirectory: assetsPath, intermediateDirectory: intermediatePath);
                // An export with no outputs keeps the previous exportPaths.
                if (exportResult != null && exportResult.Outputs.Count > 0)
                {
                    this.exportPaths = exportResult.Outputs;

                    foreach (var assetOutput in this.exportPaths)
                    {
                        assetOutput.Path = FileUtils.GetRelativePath(assetOutput.Path, WaveEditorServices.ProjectService.TempWPKDirectory);
                    }

                    // Only a fresh export logs and notifies dependents; a cached result only
                    // updates the stored paths.
                    if (!exportResult.Cached)
                    {
                        WaveEditorServices.LogService.WriteDebug(this.GetType().Name, string.Format("Exported {0}", Path.GetFileName(this.InfoPath)));

                        if (this.exportPaths.Count > 0)
                        {
                            this.RefreshDependencies();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so callers that await this method continue
                // as if it succeeded.
                WaveEditorServices.LogService.TraceError(this.GetType().Name, e.Message);
            }
        }

        public void Refresh()
        {
            this.RefreshDependencies();
        }

        /// <summary>
        /// A null thumbnail leaves the model unchanged. Otherwise the sidecar is rewritten and the
        /// asset re-exported through UpdateWinfo.
        /// </summary>
        public virtual async Task RefreshThumbnail()
        {
            var newThumbnail = WaveEditorServices.ExportService.GenerateThumbnail(this.FullPath);

            if (newThumbnail != null)
            {
                this.model.Thumbnail = newThumbnail;
                await this.UpdateWinfo();
            }
        }

        /// <summary>
        /// Broadcasts one RefreshAssetMessage per exported output, then lets the base class notify
        /// each registered dependency.
        /// </summary>
        protected override void RefreshDependencies()
        {
            foreach (var path in this.ExportPaths ?? new List<AssetOutput>())
            {
                WaveEditorServices.MessengerService.Send(new RefreshAssetMessage(path));
            }

            base.RefreshDependencies();
        }

        /// <summary>
        /// Writes a lit standard material with a random gray diffuse color into a "Materials"
        /// folder beside the asset, unless a file of that name already exists.
        /// </summary>
        private void CreateMeshMaterial(string materialName)
        {
            // Generate material in folder
            var rootPath = Path.GetDirectoryName(this.FullPath);

            var filename = $"{materialName}.wmat";
            var materialPath = FileUtils.PathCombine(rootPath, "Materials", filename);

            // Check if material does not already exists
            if (!File.Exists(materialPath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(materialPath));

                var materialModel = new MaterialModel();
                materialModel.Material = new StandardMaterial()
                {
                    LightingEnabled = true,
                    DiffuseColor = RandomColor()
                };

                WaveEditorServices.SerializationService.Serialize(materialPath, materialModel);
            }
        }

        /// <summary>
        /// All three channels share one random value, so the result is always an opaque gray.
        /// </summary>
        public static Color RandomColor()
        {
            float gray = WaveServices.Random.Next(180, 255);
            return new Color(gray, gray, gray, 1.0f);
        }

        /// <summary>
        /// Moves the file, its sidecar and each exported output into the new folder; outputs go to
        /// the temp directory's mirror of the folder's relative path. It then re-parents the view
        /// model. A null or unchanged folder does nothing.
        /// </summary>
        public override void MoveTo(AssetFolderVM newParentFolder)
        {
            if (newParentFolder != null && newParentFolder != parentFolder)
            {
                var newPath = newParentFolder.FullPath;

                MoveFile(this.FullPath, newPath);
                MoveFile(this.InfoPath, newPath);

                foreach (var assetOutput in this.exportPaths ?? new List<AssetOutput>())
                {
                    var path = FileUtils.PathCombine(WaveEditorServices.ProjectService.TempWPKDirectory, assetOutput.Path);
                    var tempPath = FileUtils.PathCombine(WaveEditorServices.ProjectService.TempWPKDirectory, newParentFolder.RelativePath);
                    string moveResult = MoveFile(path, tempPath);
                    // Stored relative to the temp directory again, the same form ExportAsset
                    // records.
                    assetOutput.Path = FileUtils.GetRelativePath(moveResult, WaveEditorServices.ProjectService.TempWPKDirectory);
                }

                if (parentFolder != null)
                {
                    parentFolder.AssetsVM.Remove(this);
                }

                this.parentFolder = newParentFolder;
                this.parentFolder.AssetsVM.Add(this);

                // Set only after every move, because FullPath and InfoPath must still resolve to
                // the old location while files are moved. The next FullPath read rebuilds the path
                // from the new parent.
                this.DirtyPath = true;

                this.Refresh();
            }
        }

        /// <summary>
        /// Keeps the name and extension and replaces an existing destination file. It creates the
        /// folder if needed and moves either a file or a directory. It returns the destination even
        /// when the source is missing, e.g. "a/rock.png" into "b" gives "b/rock.png".
        /// </summary>
        private static string MoveFile(string path, string folder)
        {
            var filename = Path.GetFileNameWithoutExtension(path);
            string newPath = FileUtils.PathCombine(folder, filename) + Path.GetExtension(path);
            if (File.Exists(newPath))
            {
                File.Delete(newPath);
            }

            if (!Directory.Exists(folder))
            { 
                Directory.CreateDirectory(folder);
            }

            if (File.Exists(path)  )
            {
                File.Move(path, newPath);
            }
            else if (Directory.Exists(path))
            {
                Directory.Move(path, newPath);
            }

            return newPath;
        }

        public override void Delete()
        {
            this.Delete(false);
        }

        /// <summary>
        /// Always notifies dependents and removes the sidecar and any outputs still on disk. The
        /// asset file or directory, the folder entry and the project registration are removed only
        /// when infoOnly is false, which also requires an open project.
        /// </summary>
        public void Delete(bool infoOnly)
        {
            base.Delete();

            // If it's infoOnly, then remove only the metainfo.
            if (!infoOnly)
            {
                if (parentFolder != null)
                {
                    parentFolder.AssetsVM.Remove(this);
                }
                WaveEditorServices.ProjectService.CurrentProject.Assets.Remove(this.Id);

                // Delete file
                if (File.Exists(FullPath))
                {
                    File.Delete(FullPath);
                }
                // Or directory containing the file.
                else if (Directory.Exists(FullPath))
                {
                    // Recursive, for assets that track a directory, such as sprite sheets and cube
                    // maps.
                    Directory.Delete(FullPath, true);
                }
            }

            File.Delete(this.InfoPath);

            if (this.ExportPaths != null)
            {
                foreach (var assetOutput in this.ExportPaths)
                {
                    var path = FileUtils.PathCombine(WaveEditorServices.ProjectService.TempWPKDirectory, assetOutput.Path);
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the file or directory under a new name from GetNewName and writes a sidecar for a
        /// cloned model. It returns a view model for the copy, or null after logging any failure.
        /// </summary>
        public IFileVM Duplicate(string newFolderPath)
        {
            try
            {
                var destinationName = GetNewName(this.name, Path.GetExtension(this.name), newFolderPath);

                // Copy file
                var destinationPath = FileUtils.PathCombine(newFolderPath, destinationName) + this.Extension;
                if (File.Exists(this.FullPath))
                {
                    File.Copy(this.FullPath, destinationPath);
                }
                // or directory containing the file.
                else if (Directory.Exists(this.FullPath))
                {
                    var dir = Directory.CreateDirectory(destinationPath);
                    dir.Attributes |= FileAttributes.Hidden;
                    // Only the top-level files of the source directory are copied.
                    var sourceFiles = Directory.GetFiles(this.FullPath);
                    foreach(var f in sourceFiles)
                    {
                        var file = Path.GetFileName(f);
                        var destinationFile = FileUtils.PathCombine(destinationPath, file);
                        File.Copy(f, destinationFile);
                    }
                }
                else
                {
                    throw new Exception("Invalid asset path");
                }

                // Create asset model
                var newAsset = this.model.Clone() as AssetModel;
                // A fresh Id is needed because the new view model registers in the project under
                // it.
                newAsset.Id = Guid.NewGuid().ToString();
                newAsset.Path = destinationPath;

                // Write Meta
                var metaDestinationPath = FileUtils.PathCombine(newFolderPath, destinationName) + this.Extension + MetaExtension;
                WaveEditorServices.SerializationService.Serialize<AssetModel>(metaDestinationPath, newAsset);

                // This constructor registers the copy in the open project but does not add it to
                // any folder's asset list.
                return new AssetVM(newAsset);
            }
            catch (Exception ex)
            {
                var message = string.Format("Could not save {0} {1}", typeof(AssetModel).Name, this.Name);
                WaveEditorServices.LogService.Write(LogService.LogLevel.Error, this.GetType().Name, message);
            }

            return null;
        }

        /// <summary>
        /// Returns the output at index, relative to the temp package directory, or null before any
        /// export or past the last output. sourceAsset is not used here.
        /// </summary>
        public override string GetPath(int index, IDependencyAsset sourceAsset)
        {
            if (this.ExportPaths != null && index < this.ExportPaths.Count)
            {
                return this.ExportPaths[index].Path;
            }

            return null;
        }

        /// <summary>
        /// Serializes into the system temp directory first, so a failed serialization leaves the
        /// existing sidecar intact and only a complete file is copied over it.
        /// </summary>
        public override bool Save()
        {
            var winfoTempPath = FileUtils.PathCombine(Path.GetTempPath(), Path.GetFileName(this.InfoPath));
            var result = false;
            try
            {
                // First try serialize to a temp file to avoid serialization issues
                WaveEditorServices.SerializationService.Serialize<AssetModel>(winfoTempPath, this.model);

                // Copy the serialization to the correct for ce to copy the backup in case of error serializing
                File.Copy(winfoTempPath, this.InfoPath, true);
                File.Delete(winfoTempPath);
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                var message = string.Format("Could not save {0} {1}: {2}", typeof(AssetModel).Name, this.Name, ex);
                WaveEditorServices.LogService.Write(LogService.LogLevel.Error, this.GetType().Name, message);
                // A failure is also shown to the user, and false is returned.
                WaveEditorServices.MessengerService.Send(new UserPromptMessage("Error saving", message, UserPromptMessage.MessageType.Error));
            }

            return result;
        }
    }
}
