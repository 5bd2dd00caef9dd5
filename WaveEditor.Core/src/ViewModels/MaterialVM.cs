/*
 * Wraps a material asset file as an editable view model. It loads the serialized MaterialModel,
 * mirrors the file into the project's temporary package directory and, when a project is open,
 * registers itself in that project's Materials dictionary under its Id. Renames, moves, saves and
 * edits to asset or render-layer properties all go through Refresh. Refresh runs RefreshTemp to
 * recopy the file into the temp directory and drop a stale copy, RefreshModel to re-read the model
 * from FullPath, and RefreshDependencies to refresh asset properties and broadcast a
 * RefreshMaterialMessage. InitializeProperties must run before property edits cause saves, because
 * it attaches the change handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WaveEditor.Core.Helpers;
using WaveEngine.Common.Attributes;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Services;

namespace WaveEditor.Core.ViewModels
{
    public class MaterialVM : DependencyAssetVM<MaterialModel>, IPropertyContainer
    {
        /// <summary>
        /// Duplicate appends this extension to the generated name to build the new file's path.
        /// </summary>
        public static string MetaExtension = ".wmat";

        /// <summary>
        /// Relative path of the last copy written into the temp directory. Only RefreshTemp sets
        /// it. ExportPath and TempPath are built from it, and RefreshTemp uses it to find and
        /// delete the previous copy after a rename or move.
        /// </summary>
        private string exportPath;

        private AssetFolderVM parentFolder;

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

        public string ExportPath
        {
            get
            {
                return this.exportPath;
            }
        }

        /// <summary>
        /// Rebuilt lazily: when DirtyPath is set and a parent folder is known, the path is combined
        /// from the parent's FullPath and Name. For example, parent "Resources/Mats" and name
        /// "Red.wmat" give "Resources/Mats/Red.wmat". With no parent, the stored path is kept and
        /// the flag is still cleared.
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
                        this.FullPath = FileUtils.PathCombine(parentPath, this.Name);
                    }

                    this.DirtyPath = false;
                }

                return base.FullPath;
            }
        }        

        public Dictionary<string, PropertyVM> Properties { get; private set; }

        public string TempPath
        {
            get
            {
                return FileUtils.PathCombine(WaveEditorServices.ProjectService.TempWPKDirectory, this.exportPath);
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
        /// Assigning the current name again does nothing. Otherwise the old RelativePath is
        /// captured before the change so that Refresh can report where the material used to be.
        /// </summary>
        public override string Name
        {
            get
            {
                return base.Name;
            }

            set
            {
                if (base.Name != value)
                {
                    string oldPath = this.RelativePath;
                    base.Name = value;

                    this.Refresh(oldPath);
                }
            }
        }

        public override AssetType AssetType
        {
            get
            {
                return AssetType.Material;
            }
        }

        /// <summary>
        /// The setter stores null if the value is not a Material, because of the as-cast.
        /// </summary>
        public object Instance
        {
            get
            {
                return this.model.Material;
            }

            set
            {
                this.model.Material = value as WaveEngine.Framework.Graphics.Material;
            }
        }

        /// <summary>
        /// Name and modification date come from the file at the model's Path, so that file must
        /// exist. RefreshTemp then mirrors it into the temp directory before the material is
        /// registered.
        /// </summary>
        public MaterialVM(MaterialModel model)
            : base(model)
        {
            this.name = Path.GetFileName(this.model.Path);
            this.modifiedDate = new FileInfo(this.model.Path).LastWriteTimeUtc;

            this.RefreshTemp();

            if (WaveEditorServices.ProjectService.CurrentProject != null)
            {
                // Dictionary.Add throws if another material with the same Id is already
                // registered.
                WaveEditorServices.ProjectService.CurrentProject.Materials.Add(this.Id, this);
            }
        }

        /// <summary>
        /// Slashes are normalized first, so FullPath and later path comparisons use forward
        /// slashes. If the file does not exist, nothing is loaded. Any failure during loading is
        /// logged as a warning instead of thrown, which can leave the object only partly set up.
        /// </summary>
        public MaterialVM(string filePath)
                : base(null)
        {
            filePath = FileUtils.ToForwardSlash(filePath);
            if (File.Exists(filePath))
            {
                try
                {
                    this.RefreshModel(filePath);

                    // A file without an Id gets a new GUID, and the file is written back
                    // immediately so the same Id is found on the next load.
                    if (string.IsNullOrEmpty(this.model.Id))
                    {
                        this.model.Id = Guid.NewGuid().ToString();
                        WaveEditorServices.SerializationService.Serialize(filePath, this.model);
                    }

                    this.FullPath = filePath;

                    this.name = Path.GetFileName(filePath);
                    this.modifiedDate = new FileInfo(filePath).LastWriteTimeUtc;

                    this.RefreshTemp();

                    if (WaveEditorServices.ProjectService.CurrentProject != null)
                    {
                        WaveEditorServices.ProjectService.CurrentProject.Materials.Add(this.Id, this);
                    }
                }
                catch (Exception)
                {
                    WaveEditorServices.LogService.WriteWarning(this.GetType().Name, string.Format("Could not load material {0}", filePath));
                }
            }
        }

        /// <summary>
        /// Runs only once, while Properties is null. Only asset and render-layer properties get the
        /// save-on-change handler. Removing the handler before adding it keeps one subscription per
        /// property.
        /// </summary>
        public void InitializeProperties()
        {
            if (this.Properties != null)
            {
                return;
            }

            this.Properties = PropertyVM.CreatePropertyDictionary(this, null);
            foreach (PropertyVM propertyVM in this.Properties.Values)
            {
                if (propertyVM is PropertyAssetVM || propertyVM is PropertyRenderLayerVM)
                {
                    propertyVM.ValueChanged -= this.OnPropertyChanged;
                    propertyVM.ValueChanged += this.OnPropertyChanged;
                }
            }
        }

        private void RefreshModel(string path)
        {
            this.model = WaveEditorServices.SerializationService.Deserialize<WaveEngine.Framework.Models.MaterialModel>(path);
            this.model.Path = path;
        }

        /// <summary>
        /// RefreshTemp runs before the message is sent, so ExportPath already holds the new
        /// relative location. Exceptions are logged as warnings and not propagated, so a failed
        /// step can leave the temp copy or the model out of date.
        /// </summary>
        public void Refresh(string oldPath = null)
        {
            try
            {
                this.RefreshTemp();
                this.RefreshModel(this.FullPath);

                this.RefreshDependencies(oldPath);
            }
            catch (Exception ex)
            {
                WaveEditorServices.LogService.WriteWarning(this.GetType().ToString(), ex.Message);
            }
        }

        private void RefreshDependencies(string oldPath)
        {
            // If InitializeProperties has not run, Properties is still null and there are no
            // property values to refresh.
            foreach (PropertyVM propertyVM in (this.Properties ?? new Dictionary<string, PropertyVM>()).Values)
            {
                // Only asset-typed properties are re-resolved; other property values are left as
                // they are.
                if (propertyVM is PropertyAssetVM)
                {
                    (propertyVM as PropertyAssetVM).Refresh();
                }
            }

            // oldPath is null when the refresh comes from Save, and it holds the previous relative
            // path after a rename or move.
            WaveEditorServices.MessengerService.Send(new WaveEditor.Core.Messages.RefreshMaterialMessage(this.ExportPath, oldPath));

            this.RefreshDependencies();
        }

        /// <summary>
        /// Mirrors the source file into TempWPKDirectory under its relative path. For example, if
        /// exportPath was "Resources/Old.wmat" and the file now resolves to "Resources/New.wmat",
        /// the old temp copy is deleted and the file is copied to the new location, overwriting any
        /// earlier copy. Nothing happens when the temp path equals FullPath, which avoids copying
        /// the file onto itself. Delete and copy failures reach the caller.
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

                // This is updated only after the old copy has been dealt with, because the old
                // path is computed from the previous value.
                this.exportPath = relativePath;

                // The directory for the temp copy is created if needed, so that File.Copy does not
                // fail on a new subfolder.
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
        /// Does nothing for a null target or the current folder. The file is moved on disk before
        /// any lists change, so a failing File.Move leaves the folder membership as it was. The
        /// relative path captured beforehand goes to Refresh as the old location.
        /// </summary>
        public override void MoveTo(AssetFolderVM newParentFolder)
        {
            if (newParentFolder != null && newParentFolder != this.parentFolder)
            {
                string oldPath = this.FullPath;
                string relativePath = this.RelativePath;

                string newPath = FileUtils.PathCombine(newParentFolder.FullPath, this.name);

                File.Move(oldPath, newPath);

                // Update parent if necesary
                if (this.parentFolder != null)
                {
                    this.parentFolder.MaterialsVM.Remove(this);
                }

                this.parentFolder = newParentFolder;

                this.parentFolder.MaterialsVM.Add(this);

                // Marks the path stale so that FullPath is recomputed from the new parent before
                // Refresh reads it.
                this.DirtyPath = true;
                this.Refresh(relativePath);
            }
        }        

        /// <summary>
        /// The temp copy and the dependents are refreshed only when the base save reports success.
        /// </summary>
        public override bool Save()
        {
            bool success = base.Save();
            if (success)
            {
                this.Refresh();
            }

            return success;
        }

        /// <summary>
        /// Assumes a project is open, since CurrentProject is dereferenced without a check. Both
        /// the source file and its temp copy are removed.
        /// </summary>
        public override void Delete()
        {
            base.Delete();

            if (this.parentFolder != null)
            {
                this.parentFolder.MaterialsVM.Remove(this);
            }

            WaveEditorServices.ProjectService.CurrentProject.Materials.Remove(this.Id);

            File.Delete(this.FullPath);
            File.Delete(this.TempPath);
        }

        /// <summary>
        /// GetNewName picks a name that is free in the target folder. The clone gets a fresh Id so
        /// that the copy can be registered alongside the original. The file is written before the
        /// view model is built, because the constructor reads the file's name and timestamp.
        /// Failures are logged as errors, and the method then returns null.
        /// </summary>
        public IFileVM Duplicate(string newFolderPath)
        {
            try
            {
                string newMaterialName = GetNewName(this.name, this.Extension, newFolderPath);

                // Clone the model and change the Id and Path
                MaterialModel newMaterialModel = this.model.Clone() as MaterialModel;
                newMaterialModel.Id = Guid.NewGuid().ToString();
                string newMaterialPath = FileUtils.PathCombine(newFolderPath, newMaterialName) + MetaExtension;
                newMaterialModel.Path = newMaterialPath;

                WaveEditorServices.SerializationService.Serialize<MaterialModel>(newMaterialPath, newMaterialModel);
                
                var materialVm = new MaterialVM(newMaterialModel);
                materialVm.InitializeProperties();

                return materialVm;
            }
            catch (Exception)
            {
                string errorMessage = string.Format("Could not save {0} {1}", typeof(MaterialModel).Name, this.Name);

                WaveEditorServices.LogService.Write(WaveEditor.Core.Services.LogService.LogLevel.Error, this.GetType().Name, errorMessage);
            }

            return null;
        }

        /// <summary>
        /// index and sourceAsset are ignored; every dependent gets the export path.
        /// </summary>
        public override string GetPath(int index, IDependencyAsset sourceAsset)
        {
            return this.ExportPath;
        }

        /// <summary>
        /// Every change to a subscribed property saves the material, and the save then refreshes it
        /// and notifies its dependents.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyVM property)
        {
            this.Save();
        }
    }
}
