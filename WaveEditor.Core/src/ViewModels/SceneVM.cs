using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.Messages;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Entities;
using WaveEngine.Framework.Models.Settings;

namespace WaveEditor.Core.ViewModels
{
    /// <summary>
    /// View model for a scene file: owns the root EntityVMs built from the scene model and keeps
    /// the model's entity list in step with them.
    /// </summary>
    public class SceneVM : FileVM<SceneModel>
    {
        public static string MetaExtension = ".wscene";

        private List<EntityVM> entitiesVM;

        private AssetFolderVM parentFolder;

        /// <summary>
        /// Loads a scene file and registers the scene in the current project.
        /// </summary>
        /// <param name="filePath">The scene file path.</param>
        public SceneVM(string filePath)
            : base(GetModelFromFile(filePath))
        {
            if (this.model == null)
            {
                throw new ArgumentException($"Could not load scene {filePath}");
            }

            this.name = Path.GetFileName(filePath);
            this.FullPath = FileUtils.ToForwardSlash(filePath);
            this.modifiedDate = new FileInfo(filePath).LastWriteTimeUtc;

            this.entitiesVM = new List<EntityVM>();
            int order = 0;
            foreach (BaseEntityModel entityModel in this.model.Entities)
            {
                var entityVM = new EntityVM(entityModel, this);
                entityVM.SerializationOrder = order++;
                this.entitiesVM.Add(entityVM);
            }

            // The properties resolve the assets they name, which the project has loaded before its
            // scenes.
            foreach (var entityVM in this.entitiesVM)
            {
                entityVM.InitializeProperties();
            }

            if (WaveEditorServices.ProjectService.CurrentProject != null)
            {
                WaveEditorServices.ProjectService.CurrentProject.Scenes.Add(this.Id, this);
            }
        }

        /// <summary>
        /// Gets the root entities, in their order.
        /// </summary>
        public List<EntityVM> EntitiesVM
        {
            get
            {
                return this.entitiesVM;
            }
        }

        /// <summary>
        /// Gets the scene settings.
        /// </summary>
        public SceneSettings Settings
        {
            get
            {
                return this.model.Settings;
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

        public override string FullPath
        {
            get
            {
                // Rebuilt from the parent folder after a rename or move sets DirtyPath.
                if (this.DirtyPath)
                {
                    if (this.parentFolder != null)
                    {
                        this.FullPath = FileUtils.PathCombine(this.parentFolder.FullPath, this.Name);
                    }

                    this.DirtyPath = false;
                }

                return base.FullPath;
            }
        }

        /// <summary>
        /// Gets the editor mode the scene opens in: 2D when its default camera is a 2D camera,
        /// otherwise 3D.
        /// </summary>
        public ModeChangedMessage.Modes DefaultSceneMode
        {
            get
            {
                return this.FindDefaultCamera() is Camera2D ? ModeChangedMessage.Modes.mode2D : ModeChangedMessage.Modes.mode3D;
            }
        }

        /// <summary>
        /// Creates an empty scene file in a folder.
        /// </summary>
        /// <param name="name">The scene name, without extension.</param>
        /// <param name="folderPath">The folder.</param>
        /// <returns>The new scene.</returns>
        public static SceneVM CreateScene(string name, string folderPath)
        {
            string filePath = FileUtils.PathCombine(folderPath, name + MetaExtension);
            if (File.Exists(filePath))
            {
                throw new ArgumentException("There is already a scene with the same name");
            }

            WaveEditorServices.SerializationService.Serialize(filePath, new SceneModel());
            return new SceneVM(filePath);
        }

        /// <summary>
        /// Activates the scene's cameras (the default one, the first among its entities, and any
        /// other), as the game needs them.
        /// </summary>
        public void ActiveDefaultCamera()
        {
            foreach (var camera in this.entitiesVM.SelectMany(FindCameras))
            {
                camera.IsActive = true;
            }
        }

        /// <summary>
        /// Deactivates the scene's cameras while the editor shows the scene through its own.
        /// </summary>
        public void DisableDefaultCamera()
        {
            foreach (var camera in this.entitiesVM.SelectMany(FindCameras))
            {
                camera.IsActive = false;
            }
        }

        /// <summary>
        /// Finds an entity by its path from a root entity, as "root.child.grandchild".
        /// </summary>
        /// <param name="entityPath">The entity path.</param>
        /// <returns>The entity, or null.</returns>
        public EntityVM FindEntity(string entityPath)
        {
            if (string.IsNullOrEmpty(entityPath))
            {
                return null;
            }

            int separator = entityPath.IndexOf(Entity.PathSeparatorChar);
            string rootName = separator < 0 ? entityPath : entityPath.Substring(0, separator);
            var root = this.entitiesVM.FirstOrDefault(e => e.Name == rootName);
            if (root == null || separator < 0)
            {
                return root;
            }

            // The rest keeps its leading separator, which EntityVM reads as a path from itself.
            return root.FindEntity(entityPath.Substring(separator));
        }

        /// <summary>
        /// Adds the model of an entity that the editor has created at a path: at the root, or
        /// under the entity its path names as parent. An entity already at that path is replaced.
        /// The engine entity is already in place, so only the view models and models change.
        /// </summary>
        /// <param name="entityPath">The entity path.</param>
        /// <param name="entityModel">The entity model.</param>
        public void AddEntity(string entityPath, BaseEntityModel entityModel)
        {
            int separator = entityPath.LastIndexOf(Entity.PathSeparatorChar);
            EntityVM parent = separator < 0 ? null : this.FindEntity(entityPath.Substring(0, separator));
            if (separator >= 0 && parent == null)
            {
                throw new ArgumentException($"There is no parent entity for {entityPath}");
            }

            var siblings = parent != null ? parent.ChildrenVM : this.entitiesVM;
            var siblingModels = parent != null ? parent.Model.Children : this.model.Entities;
            var entityVM = new EntityVM(entityModel, this);

            var existing = this.FindEntity(entityPath);
            int position = siblings.Count;
            if (existing != null)
            {
                position = siblings.IndexOf(existing);
                siblings.RemoveAt(position);
                siblingModels.Remove(existing.Model);
                entityVM.SerializationOrder = existing.SerializationOrder;
            }
            else
            {
                entityVM.SerializationOrder = siblings.Count;
            }

            siblings.Insert(position, entityVM);
            siblingModels.Insert(Math.Min(position, siblingModels.Count), entityModel);
            if (parent != null)
            {
                entityVM.Parent = parent;
            }

            entityVM.InitializeProperties();

            WaveEditorServices.MessengerService.Send(new AddedEntityMessage(entityVM));
        }

        /// <summary>
        /// Adds an entity at the root, and moves it to a place among the root entities when an index
        /// is given.
        /// </summary>
        /// <param name="entityVM">The entity.</param>
        /// <param name="index">The new place, or -1 for the end.</param>
        /// <param name="lastIndex">The place it comes from, or -1.</param>
        public void AddEntity(EntityVM entityVM, int index, int lastIndex)
        {
            entityVM.SerializationOrder = this.entitiesVM.Count;
            this.entitiesVM.Add(entityVM);
            this.model.Entities.Add(entityVM.Model);
            if (index >= 0)
            {
                this.ReorderEntity(entityVM, index, lastIndex);
            }

            entityVM.Scene = this;
            entityVM.InitializeProperties();
            WaveEditorServices.MessengerService.Send(new AddedEntityMessage(entityVM));
        }

        /// <summary>
        /// Removes the entity at a path, and its children, from the scene.
        /// </summary>
        /// <param name="entityPath">The entity path.</param>
        public void RemoveEntity(string entityPath)
        {
            var entityVM = this.FindEntity(entityPath);
            if (entityVM == null)
            {
                return;
            }

            if (entityVM.Parent != null)
            {
                entityVM.Parent.RemoveChild(entityVM);
            }
            else
            {
                this.RemoveEntity(entityVM);

                // A null parent tears the entity's view models down.
                entityVM.Parent = null;
            }
        }

        /// <summary>
        /// Takes a root entity out of the scene, keeping it whole, as a move does.
        /// </summary>
        /// <param name="entityVM">The entity.</param>
        public void RemoveEntity(EntityVM entityVM)
        {
            if (!this.entitiesVM.Remove(entityVM))
            {
                return;
            }

            this.model.Entities.Remove(entityVM.Model);

            // Later entities shift down by one, so the orders stay contiguous.
            foreach (var other in this.entitiesVM)
            {
                if (other.SerializationOrder > entityVM.SerializationOrder)
                {
                    other.SerializationOrder--;
                }
            }
        }

        /// <summary>
        /// Moves a root entity to another place among the root entities.
        /// </summary>
        /// <param name="entityVM">The entity.</param>
        /// <param name="index">The new place.</param>
        /// <param name="lastIndex">The place it comes from, or -1 for a new entity.</param>
        public void ReorderEntity(EntityVM entityVM, int index, int lastIndex)
        {
            if (index >= 0 && lastIndex >= 0 && index == lastIndex)
            {
                return;
            }

            // Moving down, the target drops by one since the entity leaves its old place.
            var adjustedIndex = (lastIndex >= 0 && index > lastIndex) ? index - 1 : index;
            entityVM.SerializationOrder = adjustedIndex;

            // Inserting or moving up shifts the entities at or after the target up; moving down
            // shifts those between the old and the new place down.
            if (lastIndex == -1 || lastIndex > adjustedIndex)
            {
                foreach (var other in this.entitiesVM)
                {
                    if (other != entityVM && other.SerializationOrder >= adjustedIndex)
                    {
                        other.SerializationOrder++;
                    }
                }
            }
            else
            {
                foreach (var other in this.entitiesVM)
                {
                    if (other != entityVM && other.SerializationOrder >= lastIndex && other.SerializationOrder <= adjustedIndex)
                    {
                        other.SerializationOrder--;
                    }
                }
            }

            // The scene file lists its entities in this order.
            this.entitiesVM.Sort((x, y) => x.SerializationOrder.CompareTo(y.SerializationOrder));
            this.model.Entities = this.entitiesVM.Select(e => e.Model).ToList();
        }

        /// <summary>
        /// Collects the entity pointers of the entities and saves the scene file.
        /// </summary>
        /// <returns>Whether the file was saved.</returns>
        public override bool Save()
        {
            if (this.model.EntityPointers == null)
            {
                this.model.EntityPointers = new List<EntityPointer>();
            }
            else
            {
                this.model.EntityPointers.Clear();
            }

            foreach (var entityVM in this.entitiesVM)
            {
                entityVM.GetEntityPointers(this.model.EntityPointers);
            }

            return base.Save();
        }

        /// <summary>
        /// Copies the scene, with a new Id, into a folder under a free name.
        /// </summary>
        /// <param name="newFolderPath">The folder.</param>
        /// <returns>The copy.</returns>
        public IFileVM Duplicate(string newFolderPath)
        {
            string newSceneName = GetNewName(this.name, this.Extension, newFolderPath);
            string newScenePath = FileUtils.PathCombine(newFolderPath, newSceneName) + MetaExtension;

            var newSceneModel = this.model.Clone() as SceneModel;
            newSceneModel.Id = Guid.NewGuid().ToString();
            WaveEditorServices.SerializationService.Serialize(newScenePath, newSceneModel);

            return new SceneVM(newScenePath);
        }

        public override void MoveTo(AssetFolderVM newParentFolder)
        {
            if (newParentFolder != null && newParentFolder != this.parentFolder)
            {
                File.Move(this.FullPath, FileUtils.PathCombine(newParentFolder.FullPath, this.name));

                if (this.parentFolder != null)
                {
                    this.parentFolder.ScenesVM.Remove(this);
                }

                this.parentFolder = newParentFolder;
                this.parentFolder.ScenesVM.Add(this);

                // FullPath follows the new parent on its next read.
                this.DirtyPath = true;
            }
        }

        public override void Delete()
        {
            if (this.parentFolder != null)
            {
                this.parentFolder.DeleteScene(this);
            }

            WaveEditorServices.ProjectService.CurrentProject?.Scenes.Remove(this.Id);

            File.Delete(this.FullPath);
        }

        private Camera FindDefaultCamera()
        {
            return this.entitiesVM.Select(FindCamera).FirstOrDefault(c => c != null);
        }

        private static IEnumerable<Camera> FindCameras(EntityVM entityVM)
        {
            return entityVM.ComponentsVM.Select(c => c.Model).OfType<Camera>().Concat(entityVM.ChildrenVM.SelectMany(FindCameras));
        }

        private static Camera FindCamera(EntityVM entityVM)
        {
            var camera = entityVM.ComponentsVM.Select(c => c.Model).OfType<Camera>().FirstOrDefault();
            return camera ?? entityVM.ChildrenVM.Select(FindCamera).FirstOrDefault(c => c != null);
        }
    }
}
