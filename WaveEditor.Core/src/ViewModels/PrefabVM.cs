/*
 * Represents a prefab asset: a serialized PrefabModel holding one root EntityModel, shown through
 * an EntityVM tree. A prefab is either opened from an existing file or created from a scene
 * entity; in the second case the entity is copied, centered and written to a new file. Each
 * Refresh mirrors the file into the temp package directory, asks the engine's global asset cache
 * to reload the model by relative path, and then refreshes dependents. Save first collects entity
 * pointers from the tree so the written model lists them. When a project is open, each prefab
 * registers in its Prefabs dictionary under its Id.
 */
using System;
using System.IO;
using System.Collections.Generic;
using WaveEditor.Core.Helpers;
using WaveEngine.Common.Attributes;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Entities;
using WaveEngine.Framework.Services;
using WaveEngine.Framework;

namespace WaveEditor.Core.ViewModels
{
    public class PrefabVM : DependencyAssetVM<PrefabModel>
    {
        public static string MetaExtension = ".wpref";

        private string exportPath;
        private EntityVM entityVM;

        private AssetFolderVM parentFolder;

        /// <summary>
        /// If the file exists, it is renamed on disk within the same directory. If a file with the
        /// target name already exists, an ArgumentException is thrown and nothing changes. If the
        /// file is missing, only the stored name changes. Refresh runs even when the value equals
        /// the current name.
        /// </summary>
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                var nameFile = Path.Combine(Path.GetDirectoryName(this.FullPath), value);
                if (File.Exists(this.FullPath))
                {
                    if (!File.Exists(nameFile))
                    {
                        File.Move(this.FullPath, nameFile);
                        this.name = value;
                        this.DirtyPath = true;
                    }
                    else
                    {
                        throw new ArgumentException("There is already a file with the same name");
                    }
                }

                base.Name = value;

                this.Refresh();
            }
        }

        /// <summary>
        /// Lazily recomputed from the parent folder and Name when DirtyPath is set, as after a
        /// rename or move. Without a parent, the stored path is kept.
        /// </summary>
        public override string FullPath
        {
            get
            {
                if (this.DirtyPath)
                {
                    if (this.parentFolder != null)
                    {
                        string parentPath = this.parentFolder.FullPath;
                        this.FullPath = Path.Combine(parentPath, this.Name);
                    }

                    this.DirtyPath = false;
                }

                return base.FullPath;
            }
        }
         
        public string Id
        {
            get
            {
                return this.model.Id;
            }
        }

        public EntityVM EntityVM
        {
            get
            {
                return this.entityVM;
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
        /// Replacing the model also rebinds the existing EntityVM to the new EntityModel, so the
        /// tree stops showing the old entity. entityVM must already exist.
        /// </summary>
        public override PrefabModel Model
        {
            get
            {
                return base.Model;
            }
            set
            {
                base.Model = value;
                this.RefreshModel();
            }
        }

        public string TempPath
        {
            get
            {
                return FileUtils.PathCombine(WaveEditorServices.ProjectService.TempWPKDirectory, this.exportPath);
            }
        }

        public override AssetType AssetType
        {
            get
            {
                return AssetType.Prefab;
            }
        }

        /// <summary>
        /// The EntityVM is created before Refresh so that the tree exists by the time dependents
        /// are notified.
        /// </summary>
        public PrefabVM(PrefabModel model)
            : base(model)
        {
            this.name = Path.GetFileName(this.model.Path);
            this.entityVM = new EntityVM(this.model.EntityModel, null);

            this.Refresh();

            if (WaveEditorServices.ProjectService.CurrentProject != null)
            {
                WaveEditorServices.ProjectService.CurrentProject.Prefabs.Add(this.Id, this);
            }
        }
        
        /// <summary>
        /// Pointers are gathered before base.Save so that the written file reflects the current
        /// entity tree.
        /// </summary>
        public override bool Save()
        {
            this.GetEntityPointers();

            bool success = base.Save();
            if (success)
            {
                this.Refresh();
            }

            return success;
        }

        /// <summary>
        /// Reuses the model's list when it exists. Clearing it first keeps pointers from earlier
        /// saves from piling up.
        /// </summary>
        private void GetEntityPointers()
        {
            if (this.model.EntityPointers == null)
            {
                this.model.EntityPointers = new List<EntityPointer>();
            }
            else
            {
                this.model.EntityPointers.Clear();
            }

            if (this.entityVM != null)
            {
                this.entityVM.GetEntityPointers(this.model.EntityPointers);
            }
        }

        /// <summary>
        /// There are two modes. For an existing file, the model is deserialized, and any failure is
        /// logged and rethrown, so the caller must handle it. For a missing file, a new prefab is
        /// built from entity, which must then be non-null, and is written to filePath.
        /// </summary>
        public PrefabVM(string filePath, EntityVM entity = null)
            : base(null)
        {
            bool fileExist = File.Exists(filePath);

            if (fileExist)
            {
                using (var prefabFile = new FileStream(filePath, FileMode.Open))
                {
                    try
                    {
                        this.model = WaveEditorServices.SerializationService.Deserialize<PrefabModel>(prefabFile);
                        this.model.Path = filePath;
                        this.name = Path.GetFileName(filePath);
                        this.entityVM = new EntityVM(this.model.EntityModel, null);
                    }
                    catch (Exception)
                    {
                        WaveEditorServices.LogService.WriteWarning(this.GetType().Name, string.Format("Could not load prefab {0}", filePath));
                        throw;
                    }
                }
            }
            else
            {
                this.name = Path.GetFileName(filePath);
                this.model = new PrefabModel();
                this.model.Path = filePath;

                this.model.EntityPointers = new List<EntityPointer>();
                entity.GetEntityPointers(this.model.EntityPointers);

                // An ordinary entity is deep-copied through a serialize/deserialize round trip, so
                // later edits in the scene do not change the prefab's model. An entity that is
                // already a prefab instance supplies its model through GetEntityModel.
                if (!entity.IsPrefabInstance)
                {
                    var serialized = WaveEditorServices.SerializationService.SerializeEntity(entity.Model);
                    this.model.EntityModel = WaveEditorServices.SerializationService.DeserializeEntity(serialized) as EntityModel;
                }
                else
                {
                    this.model.EntityModel = entity.GetEntityModel();
                }

                this.entityVM = new EntityVM(this.model.EntityModel, null);

                // Centering is applied to the prefab's own EntityVM, which wraps the copied model,
                // not to the source entity.
                this.entityVM.Center();

                using (var prefabFile = new FileStream(filePath, FileMode.Create))
                {
                    WaveEditorServices.SerializationService.Serialize(prefabFile, this.model);
                }
            }

            // FullPath is set only after the file exists on disk, because Refresh copies it to the
            // temp directory.
            this.FullPath = FileUtils.ToForwardSlash(filePath);

            this.Refresh();

            if (WaveEditorServices.ProjectService.CurrentProject != null)
            {
                WaveEditorServices.ProjectService.CurrentProject.Prefabs.Add(this.Id, this);
            }
        }

        /// <summary>
        /// The path is split at the first separator, and the first segment must equal the root
        /// entity's name. For example, "Root&lt;sep&gt;Child&lt;sep&gt;Leaf" gives root "Root" and
        /// passes "&lt;sep&gt;Child&lt;sep&gt;Leaf", with its leading separator, to the root's
        /// FindEntity. A path with no separator matches only the root itself. A different root name
        /// returns null.
        /// </summary>
        public EntityVM FindEntity(string entityPath)
        {
            EntityVM entity = null;
            if (entityPath.IndexOf(Entity.PathSeparatorChar) == -1)
            {
                entity = this.entityVM.Name == entityPath ? this.entityVM : null;
            }
            else
            {
                var rootEntityName = entityPath.Substring(0, entityPath.IndexOf(Entity.PathSeparatorChar));
                var pathWithoutRoot = entityPath.Substring(entityPath.IndexOf(Entity.PathSeparatorChar));

                var rootEntity = this.entityVM.Name == rootEntityName ? this.entityVM : null;
                if (rootEntity != null)
                {
                    entity = rootEntity.FindEntity(pathWithoutRoot);
                }
            }

            return entity;
        }

        public void InitializeProperties()
        {
            this.entityVM.InitializeProperties();
        }

        /// <summary>
        /// Works like the material version, except that Refresh receives no old path here.
        /// </summary>
        public override void MoveTo(AssetFolderVM newParentFolder)
        {            
            if (newParentFolder != null && newParentFolder != this.parentFolder)
            {
                string oldPath = this.FullPath;
                string newPath = Path.Combine(newParentFolder.FullPath, this.name);

                File.Move(oldPath, newPath);

                // Update parent if necesary
                if (this.parentFolder != null)
                {
                    this.parentFolder.PrefabsVM.Remove(this);
                }

                this.parentFolder = newParentFolder;

                this.parentFolder.PrefabsVM.Add(this);

                this.DirtyPath = true;
                this.Refresh();
            }
        }

        /// <summary>
        /// If the prefab being deleted is the one currently open, CurrentPrefab is cleared so the
        /// editor does not keep editing a removed asset. Assumes a project is open.
        /// </summary>
        public override void Delete()
        {
            base.Delete();

            if (this.parentFolder != null)
            {
                this.parentFolder.PrefabsVM.Remove(this);
            }

            WaveEditorServices.ProjectService.CurrentProject.Prefabs.Remove(this.Id);

            var currentPrefab = WaveEditorServices.ProjectService.CurrentPrefab;
            if (currentPrefab != null && currentPrefab.Id == this.Id)
            {
                WaveEditorServices.ProjectService.CurrentPrefab = null;
            }

            File.Delete(this.FullPath);
            File.Delete(this.TempPath);
        }

        /// <summary>
        /// The clone is written to disk with a fresh Id, then read back, and the re-read model gets
        /// its Path set. The returned view model is therefore built from the file's contents.
        /// Failures are logged and the method returns null.
        /// </summary>
        public IFileVM Duplicate(string newFolderPath)
        {
            try
            {
                string newPrefabName = GetNewName(this.name, this.Extension, newFolderPath);

                // Clone the model and change the Id and Path
                PrefabModel newPrefabModel = this.model.Clone() as PrefabModel;
                newPrefabModel.Id = Guid.NewGuid().ToString();

                string newPrefabPath = FileUtils.PathCombine(newFolderPath, newPrefabName) + MetaExtension;

                WaveEditorServices.SerializationService.Serialize<PrefabModel>(newPrefabPath, newPrefabModel);

                // Force update the Path on file load
                var newModel = WaveEditorServices.SerializationService.Deserialize<PrefabModel>(newPrefabPath);
                newModel.Path = newPrefabPath;

                var prefabVM = new PrefabVM(newModel);
                prefabVM.InitializeProperties();

                return prefabVM;
            }
            catch (Exception)
            {
                string errorMessage = string.Format("Could not save {0} {1}", typeof(PrefabModel).Name, this.Name);

                WaveEditorServices.LogService.Write(WaveEditor.Core.Services.LogService.LogLevel.Error, this.GetType().Name, errorMessage);
            }

            return null;
        }

        private void RefreshModel()
        {
            this.entityVM.Model = this.model.EntityModel;
        }        

        /// <summary>
        /// The order matters: the temp copy is written first, then the engine cache reloads the
        /// prefab by RelativePath, then dependents refresh. Unlike the material version, exceptions
        /// are not caught here.
        /// </summary>
        private void Refresh()
        {
            this.RefreshTemp();
            WaveServices.Assets.Global.RefreshModel<PrefabModel>(this.RelativePath);
            this.RefreshDependencies();
        }

        /// <summary>
        /// Uses the same mirroring rules as the material's RefreshTemp. A stale temp copy from an
        /// earlier relative path is deleted, the target directory is created, and the file is
        /// copied with overwrite. Nothing happens when the temp path would equal FullPath.
        /// </summary>
        public void RefreshTemp()
        {
            string relativePath = FileUtils.GetRelativePath(this.FullPath); // get temp path
            string newTempPath = FileUtils.PathCombine(WaveEditorServices.ProjectService.TempWPKDirectory, relativePath);

            if (newTempPath != this.FullPath)
            {
                if (!string.IsNullOrEmpty(this.exportPath))
                {
                    string oldTempPath = FileUtils.PathCombine(WaveEditorServices.ProjectService.TempWPKDirectory, this.exportPath);

                    if (oldTempPath != newTempPath && File.Exists(oldTempPath))
                    {
                        try
                        {
                            File.Delete(oldTempPath);
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }

                this.exportPath = relativePath;

                string dictionary = Path.GetDirectoryName(newTempPath);
                if (!Directory.Exists(dictionary))
                {
                    Directory.CreateDirectory(dictionary);
                }

                // Update cache
                try
                {
                    File.Copy(this.FullPath, newTempPath, true);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// index and sourceAsset are ignored; dependents get the prefab's RelativePath.
        /// </summary>
        public override string GetPath(int index, IDependencyAsset sourceAsset)
        {
            return this.RelativePath;
        }
    }
}
