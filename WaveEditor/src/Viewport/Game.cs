/*
 * Connects editor messages to the viewport engine. Initialize records the services present at
 * startup, subscribes one handler per message type, and shows a screen context holding an axis
 * scene, a view-helper scene and the EditorScene that nearly every handler then drives. Most
 * create handlers build an entity in that scene, serialize its model to JSON, add the model to the
 * current scene or open prefab, push a CreateEntityCommand holding path and JSON, then select the
 * entity and broadcast the selection. Project, scene and prefab loads are queued on the engine's
 * foreground task. Play pushes a SimulateScene, Stop pops it, and engine exceptions are logged and
 * may pause that simulation.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using WaveEditor.Core;
using WaveEditor.Core.Commands;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Messages.Entities;
using WaveEditor.Core.Shared.Messages.Viewport;
using WaveEditor.Core.ViewModels;
using WaveEditor.Viewport.EditorHelpers.Cameras;
using WaveEditor.Viewport.EditorHelpers.Entities;
using WaveEditor.Viewport.EditorHelpers.Entities.Behaviors;
using WaveEditor.Viewport.EditorHelpers.Scenes;
using WaveEngine.Common;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Diagnostic;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Entities;
using WaveEngine.Framework.Services;
using WaveEngine.Framework.Sound;
using WaveEngine.Framework.Threading;
using CameraProjection = WaveEditor.Viewport.EditorHelpers.Cameras.CameraProjection;
using CameraView = WaveEditor.Viewport.EditorHelpers.Cameras.CameraView;
using CreateEmptyEntityMessage = WaveEditor.Core.Messages.CreateEmptyEntityMessage;
using EntityModel = WaveEngine.Framework.Models.Entities.EntityModel;
using FillMode = WaveEngine.Common.Graphics.FillMode;
using HelperType = WaveEditor.Viewport.EditorScene.HelperType;
using LightType = WaveEditor.Viewport.EditorScene.LightType;
using ProjectionChangedMessage = WaveEditor.Core.Messages.ProjectionChangedMessage;
using Service = WaveEngine.Common.Service;
using Vector3 = WaveEngine.Common.Math.Vector3;
using Vector2 = WaveEngine.Common.Math.Vector2;
using HelperChangedMessage = WaveEditor.Core.Messages.HelperChangedMessage;

namespace WaveEditor.Viewport
{
    /// <summary>
    /// Viewport game that owns the editing scene and answers editor messages. Its handlers
    /// dereference editorScene, which only Initialize assigns, so they rely on Initialize having
    /// run before any message or load call arrives.
    /// </summary>
    public class Game : WaveEngine.Framework.Game
    {
        /// <summary>
        /// The single editing scene placed in the screen context; the load, create, transform,
        /// helper and camera handlers all work on it.
        /// </summary>
        EditorScene editorScene;
        /// <summary>
        /// Non-null only between a Play and the following Stop. OnExceptionFired tests it to tell
        /// whether a simulation is running, and Pause, Resume and Step call into the instance that
        /// Play created.
        /// </summary>
        private SimulateScene simulateScene = null;
        /// <summary>
        /// Whether an engine exception during simulation pauses it. Starts true, is replaced by
        /// each ErrorPauseMessage, and is copied into user preferences by SaveProjectEvent.
        /// </summary>
        private bool errorPause = true;

        public override void Initialize(IApplication application)
        {
            // Base initialization runs before the service snapshot below, so any service it
            // registers counts among the startup services that RefreshServices never removes.
            base.Initialize(application);
            // Subscriptions are made here, while editorScene is assigned only further down, so the
            // handlers expect their messages to come after Initialize returns.
            this.RegisterMessages();

            // Initialize services
            ErrorHandler errorHandler = WaveServices.GetService<ErrorHandler>(true);
            // Exceptions reported through the engine's error handler are routed to
            // OnExceptionFired, which logs them and may pause a running simulation.
            errorHandler.RethrowException = false;
            errorHandler.OnExceptionFired += OnExceptionFired;

            // Snapshot of the services registered at this point, kept in initServices as the set
            // that RefreshServices leaves registered. Clearing first keeps a repeated Initialize
            // from appending the same services twice.
            this.initServices.Clear();
            foreach (Service srv in WaveServices.RegisteredServices)
            {
                this.initServices.Add(srv);
            }

            // Created once here and held for the game's lifetime; the same instance is placed in
            // the context below and used by every editing handler.
            this.editorScene = new EditorScene();

            // The three scenes are given in this order: axis scene, view-helper scene, then the
            // editor scene.
            var context = new ScreenContext(
            new AxisScene(),
                new ViewHelperScene(),
                this.editorScene
                );

            // The context is switched in last, after editorScene and the service snapshot exist.
            WaveServices.ScreenContextManager.To(context, true);
        }//Initialize

        /// <summary>
        /// Rebuilds the viewport for the project the project service currently holds. All the work
        /// is queued with WaveForegroundTask.Run, so it runs on the engine's foreground task and
        /// not on the caller's thread; the order inside is close, re-register services, rebuild
        /// entities, then restore cameras.
        /// </summary>
        public void LoadProject()
        {
            WaveForegroundTask.Run(delegate
            {
                // Reset scene
                this.CloseProject();

                // CloseProject above has already run RemoveAllEntities, cleared Labels and
                // unregistered every service outside initServices, so registration below starts
                // from the startup set.
                ProjectVM project = WaveEditorServices.ProjectService.CurrentProject;

                // Re-Register Services
                this.RefreshServices(
                    project.GameInfo.Settings.Services);

                // Refresh entities
                SceneVM startupScene = WaveEditorServices.ProjectService.CurrentScene;
                // Without a current scene no layers or entities are loaded, but the camera
                // preferences below are still applied.
                if (startupScene != null)
                {
                    // Render layers are taken from CurrentProject.RenderLayers here and applied
                    // before the entity collection is created and its entity pointers are
                    // resolved.
                    DefaultEditorLayers.RefreshLayers(WaveEditorServices.ProjectService.CurrentProject.RenderLayers, this.editorScene.RenderManager);
                    this.editorScene.CreateEntitiesCollection(startupScene.EntitiesVM);
                    this.editorScene.RefreshEntityPointers(startupScene.Model.EntityPointers);
                }

                //Update camera member with user preference services
                if (WaveEditorServices.UserPreferencesService.Loaded)
                {
                    // The preference values are applied only once the preference service reports
                    // Loaded; otherwise the cameras keep whatever they had. SaveProjectEvent is
                    // the counterpart that stores camera values into the same service.
                    this.editorScene.ViewportCamera3D.Position = WaveEditorServices.UserPreferencesService.Camera3dPosition;
                    this.editorScene.ViewportCamera3D.Rotation = WaveEditorServices.UserPreferencesService.Camera3dRotation;
                    this.editorScene.ViewportCamera3D.FarPlane = WaveEditorServices.UserPreferencesService.Camera3dFarPlane;
                    this.editorScene.ViewportCamera3D.NearPlane = WaveEditorServices.UserPreferencesService.Camera3dNearPlane;
                    this.editorScene.ViewportCamera3D.FieldOfView = WaveEditorServices.UserPreferencesService.Camera3dFOV;
                    this.editorScene.ViewportCamera3D.Speed = WaveEditorServices.UserPreferencesService.Camera3dSpeed;

                    // The 2D camera restores only its position and zoom.
                    this.editorScene.ViewportCamera2D.Position = WaveEditorServices.UserPreferencesService.Camera2dPosition;
                    this.editorScene.ViewportCamera2D.Zoom = WaveEditorServices.UserPreferencesService.Camera2dZoom;
                }
            });
        }

        /// <summary>
        /// Swaps the viewport content to whatever the project service now has open, preferring an
        /// open prefab over the current scene. Unlike LoadProject it only detaches entities and
        /// leaves services and render layers as they are.
        /// </summary>
        public void ChangeScene()
        {
            WaveForegroundTask.Run(delegate {

                // Remove all entities added
                this.editorScene.DetachAllEntities();

                // Both stay null when neither a prefab nor a scene is open, and are then passed as
                // null to the two editor-scene calls below.
                List<EntityVM> entitiesVM = null;
                List<EntityPointer> entitiesPointers = null;

                var prefab = WaveEditorServices.ProjectService.CurrentPrefab;
                var scene = WaveEditorServices.ProjectService.CurrentScene;
                if (prefab != null)
                {
                    // A prefab is shown as a one-item collection holding only its root EntityVM,
                    // with the prefab model's entity pointers.
                    entitiesVM = new List<EntityVM>
                            {
                                prefab.EntityVM,
                            };

                    entitiesPointers = prefab.Model.EntityPointers;
                }
                else if (scene != null)
                {
                    entitiesVM = scene.EntitiesVM;
                    entitiesPointers = scene.Model.EntityPointers;
                }

                this.editorScene.CreateEntitiesCollection(entitiesVM);
                this.editorScene.RefreshEntityPointers(entitiesPointers);

                // For a prefab, the root is selected by name through the messenger and the cameras
                // are re-centred. An entity with both a 3D and a 2D transform found resets both
                // cameras.
                if (prefab != null)
                {
                    WaveEditorServices.MessengerService.Send(new SelectEntityMessage(prefab.EntityVM.Name));

                    var entity = prefab.EntityVM.Model.Entity;

                    if (entity.FindComponent<Transform3D>(true) != null)
                    {
                        // The 3D camera's zoom target goes to the origin, the same property
                        // ZoomEntityEvent sets from a message.
                        editorScene.ViewportCamera3D.ZoomEntity = Vector3.Zero;
                    }

                    if (entity.FindComponent<Transform2D>(true) != null)
                    {
                        // The 2D camera is moved to the origin rather than zoomed.
                        editorScene.ViewportCamera2D.Position = Vector2.Zero;
                    }
                }
            });
        }

        /// <summary>
        /// Shows a given prefab alone, whatever the project service has open. A null prefab leaves
        /// the viewport untouched. Unlike ChangeScene it refreshes render layers, taken from
        /// GameInfo.Settings.RenderLayers, and it neither selects the root nor moves the cameras.
        /// </summary>
        public void LoadPrefab(PrefabVM prefab)
        {
            WaveForegroundTask.Run(delegate {
                if (prefab!=null)
                { 
                    // Remove all entities added
                    this.editorScene.DetachAllEntities();

                    List<EntityVM> entitiesVM = new List<EntityVM>
                    {
                        prefab.EntityVM,
                    };

                    // Layers are refreshed before the collection is built, as in LoadProject.
                    DefaultEditorLayers.RefreshLayers(WaveEditorServices.ProjectService.CurrentProject.GameInfo.Settings.RenderLayers, this.editorScene.RenderManager);
                    this.editorScene.CreateEntitiesCollection(entitiesVM);
                    this.editorScene.RefreshEntityPointers(prefab.Model.EntityPointers);
                }
            });    
        }

        /// <summary>
        /// Runs directly on the calling thread, unlike the loaders; LoadProject calls it from
        /// inside its foreground task.
        /// </summary>
        public void CloseProject()
        {
            // RemoveAllEntities here, whereas ChangeScene and LoadPrefab use DetachAllEntities.
            this.editorScene.RemoveAllEntities();
            Labels.Clear();
            // A null list makes RefreshServices only unregister, leaving just the services
            // recorded in initServices.
            RefreshServices(null);
        }

        /// <summary>
        /// Subscribes one handler per message type. Create and drop messages are wrapped in
        /// RunCreateHandler so an exception becomes a logged error and a user prompt instead of
        /// leaving the handler; RefreshAssetMessage is queued to the foreground task; the rest call
        /// their handler directly from the messenger's callback.
        /// </summary>
        private void RegisterMessages()
        {
            // Messenger
            WaveEditorServices.MessengerService.Register<ProjectionChangedMessage>(this, (p) => this.ProjectChangeEvent(p), true);
            WaveEditorServices.MessengerService.Register<SelectViewChangedMessage>(this, (p) => this.ViewChangeEvent(p), true);
            WaveEditorServices.MessengerService.Register<FillModeChangedMessage>(this, (p) => this.FillModeEvent(p), true);
            WaveEditorServices.MessengerService.Register<HelperChangedMessage>(this, (p) => this.ChangeHelperEvent(p), true);
            // Each create lambda captures the message p and defers the call into
            // RunCreateHandler's try block.
            WaveEditorServices.MessengerService.Register<CreateText3DMessage>(this, (p) => this.RunCreateHandler(() => this.CreateText3DEvent(p)), true);
            WaveEditorServices.MessengerService.Register<CreateText2DMessage>(this, (p) => this.RunCreateHandler(() => this.CreateText2DEvent(p)), true);
            WaveEditorServices.MessengerService.Register<CreateEmptyEntityMessage>(this, (p) => this.RunCreateHandler(() => this.EmptyEntityEvent(p)), true);
            WaveEditorServices.MessengerService.Register<CreatePrimitiveMessage>(this, (p) => this.RunCreateHandler(() => this.CreatePrimitiveEvent(p)), true);
            WaveEditorServices.MessengerService.Register<CreateLineMessage>(this, (p) => this.RunCreateHandler(() => this.CreateLineEvent(p)), true);
            WaveEditorServices.MessengerService.Register<CreateParticleMessage>(this, (p) => this.RunCreateHandler(() => this.CreateParticleEvent(p)), true);
            WaveEditorServices.MessengerService.Register<CreateTriggerVolumeMessage>(this, (p) => this.RunCreateHandler(() => this.CreateTriggerVolumeEvent(p)), true);
            WaveEditorServices.MessengerService.Register<CreateSpriteMessage>(this, (p) => this.RunCreateHandler(() => this.CreateSpriteEvent(p)), true);
            WaveEditorServices.MessengerService.Register<RecreateEntityMessage>(this, (p) => this.RecreateEntity(p), true);
            WaveEditorServices.MessengerService.Register<RemoveEntityMessage>(this, (p) => this.RemoveEntityEvent(p), true);
            WaveEditorServices.MessengerService.Register<CreateCameraMessage>(this, (p) => this.RunCreateHandler(() => this.CreateCameraEvent(p)), true);
            WaveEditorServices.MessengerService.Register<CreateLightMessage>(this, (p) => this.RunCreateHandler(() => this.CreateLightEvent(p)), true);
            WaveEditorServices.MessengerService.Register<Create3DSoundMessage>(this, (p) => this.RunCreateHandler(() => this.Create3DSoundEvent(p)), true);
            WaveEditorServices.MessengerService.Register<SelectEntityMessage>(this, (p) => this.SelectEntityEvent(p), true);
            WaveEditorServices.MessengerService.Register<RemoveSelectedEntityMessage>(this, (p) => this.RemoveSelectedEntityEvent(p), true);
            WaveEditorServices.MessengerService.Register<RefreshServicesMessage>(this, (p) => this.RefreshServicesEvent(p), true);
            WaveEditorServices.MessengerService.Register<RefreshRenderLayersMessage>(this, (p) => this.RefreshLayersEvent(p), true);
            WaveEditorServices.MessengerService.Register<MoveEntity3DMessage>(this, (p) => this.MoveEntity3DEvent(p), true);
            WaveEditorServices.MessengerService.Register<RotateEntity3DMessage>(this, (p) => this.RotateEntity3DEvent(p), true);
            WaveEditorServices.MessengerService.Register<ScaleEntity3DMessage>(this, (p) => this.ScaleEntityEvent(p), true);
            WaveEditorServices.MessengerService.Register<MoveEntity2DMessage>(this, (p) => this.MoveEntity2DEvent(p), true);
            WaveEditorServices.MessengerService.Register<RotateEntity2DMessage>(this, (p) => this.RotateEntity2DEvent(p), true);
            WaveEditorServices.MessengerService.Register<ScaleEntity2DMessage>(this, (p) => this.ScaleEntity2DEvent(p), true);
            WaveEditorServices.MessengerService.Register<DiagnosticMessage>(this, (p) => this.SetDiagnosticEvent(p), true);
            WaveEditorServices.MessengerService.Register<DebugLinesMessage>(this, (p) => this.SetDebugLinesEvent(p), true);
            WaveEditorServices.MessengerService.Register<CameraNearPlaneMessage>(this, (p) => this.SetNearPlaneCameraEvent(p), true);
            WaveEditorServices.MessengerService.Register<CameraFarPlaneMessage>(this, (p) => this.SetFarPlaneCameraEvent(p), true);
            WaveEditorServices.MessengerService.Register<CameraFOVMessage>(this, (p) => this.SetFOVDefaultCameraEvent(p), true);
            WaveEditorServices.MessengerService.Register<CameraSpeedMessage>(this, (p) => this.SetSpeedDefaultCameraEvent(p), true);
            WaveEditorServices.MessengerService.Register<ShowLayerMessage>(this, (p) => this.SetVisibilityLayerEvent(p), true);
            WaveEditorServices.MessengerService.Register<LockSelectedEntityMessage>(this, (p) => this.LockSelectedEntityEvent(p), true);
            WaveEditorServices.MessengerService.Register<AddChildEntityMessage>(this, (p) => this.AddChildEntityEvent(p), true);
            WaveEditorServices.MessengerService.Register<UnitsChangedMessage>(this, (p) => this.UnitsChangedEvent(p), true);
            WaveEditorServices.MessengerService.Register<WorldLocalMessage>(this, (p) => this.WorldLocalEvent(p), true);
            WaveEditorServices.MessengerService.Register<CenterPivotMessage>(this, (p) => this.CenterPivotEvent(p), true);
            WaveEditorServices.MessengerService.Register<CopyEntityToClipboardMessage>(this, (p) => this.CopySelectedEntityEvent(p), true);
            WaveEditorServices.MessengerService.Register<PasteEntityToClipboardMessage>(this, (p) => this.PasteEntityEvent(p), true);
            WaveEditorServices.MessengerService.Register<CutEntityToClipboardMessage>(this, (p) => this.CutSelectedEntityEvent(p), true);
            WaveEditorServices.MessengerService.Register<DuplicateSelectedEntityMessage>(this, (p) => this.DuplicateSelectedEntityEvent(p), true);
            WaveEditorServices.MessengerService.Register<LoadAssetMessage>(this, (p) => this.RunCreateHandler(() => this.LoadAssetEvent(p)), true);
            WaveEditorServices.MessengerService.Register<LoadMaterialMessage>(this, (p) => this.LoadMaterialEvent(p), true);
            WaveEditorServices.MessengerService.Register<LoadPrefabMessage>(this, (p) => this.LoadPrefabEvent(p), true);
            // This is the only registration that queues its handler with WaveForegroundTask.Run.
            WaveEditorServices.MessengerService.Register<RefreshAssetMessage>(this, (p) => WaveForegroundTask.Run(() => this.RefreshAssetEvent(p)), true);
            WaveEditorServices.MessengerService.Register<RefreshMaterialMessage>(this, (p) => this.RefreshMaterialEvent(p), true);
            WaveEditorServices.MessengerService.Register<SimulateMessage>(this, (p) => this.SimulateEvent(p), true);
            WaveEditorServices.MessengerService.Register<ModeChangedMessage>(this, (p) => this.ModeChangedEvent(p), true);
            WaveEditorServices.MessengerService.Register<ZoomEntityMessage>(this, (p) => this.ZoomEntityEvent(p), true);
            WaveEditorServices.MessengerService.Register<ShowHideGridMessage>(this, (p) => this.ShowHideGridEvent(p), true);
            WaveEditorServices.MessengerService.Register<RefreshCameraMessage>(this, (p) => this.RefreshCameraEvent(p), true);
            WaveEditorServices.MessengerService.Register<SaveProjectMessage>(this, (p) => this.SaveProjectEvent(p), true);
            WaveEditorServices.MessengerService.Register<ErrorPauseMessage>(this, (p) => this.ErrorPauseEvent(p), true);
            WaveEditorServices.MessengerService.Register<RevertPrefabMessage>(this, (p) => this.RevertPrefabInstance(p), true);       
        }

        /// <summary>
        /// The revert of a prefab instance is done entirely by EditorScene.
        /// </summary>
        private void RevertPrefabInstance(RevertPrefabMessage message)
        {
            this.editorScene.RevertPrefab(message.PrefabInstance);
        }

        /// <summary>
        /// The message's enum and the camera's enum are matched by member name: ToString gives the
        /// name and TryParse looks it up ignoring case. A name with no match leaves the projection
        /// unchanged; a value with no name prints as digits, which TryParse accepts as that numeric
        /// value.
        /// </summary>
        private void ProjectChangeEvent(ProjectionChangedMessage message)
        {
            CameraProjection enumResult;
            if (Enum.TryParse(message.Projection.ToString(), true, out enumResult))
            {
                this.editorScene.ViewportCamera3D.CameraProjection = enumResult;
            }
        }

        /// <summary>
        /// Same name-based mapping, into the 3D camera's CameraView.
        /// </summary>
        private void ViewChangeEvent(SelectViewChangedMessage message)
        {
            CameraView enumResult;
            if (Enum.TryParse(message.View.ToString(), true, out enumResult))
            {
                this.editorScene.ViewportCamera3D.CameraView = enumResult;
            }
        }

        /// <summary>
        /// Same name-based mapping, into the engine FillMode used for rendering the editor scene.
        /// </summary>
        private void FillModeEvent(FillModeChangedMessage message)
        {
            FillMode enumResult;
            if (Enum.TryParse(message.Mode.ToString(), true, out enumResult))
            {
                this.editorScene.RenderFillMode = enumResult;
            }
        }

        /// <summary>
        /// Picks the transform helper in two passes. The name-based parse changes the helper only
        /// when the message's helper name also exists in the editor's HelperType. Then, for Move,
        /// Rotate and Scale, the switch overwrites it with the 2D or 3D variant for the current
        /// mode.
        /// </summary>
        private void ChangeHelperEvent(HelperChangedMessage message)
        {
            HelperType enumResult;
            if (Enum.TryParse(message.NewHelper.ToString(), true, out enumResult))
            {
                this.editorScene.CurrentHelper = this.editorScene.Helpers[enumResult];
            }

            // In 2D mode each tool change also sends a CursorChangedMessage for the chosen tool;
            // the 3D branch sends none.
            if (this.editorScene.Mode == EditorScene.Modes.mode2D)
            {
                switch (message.NewHelper)
                {
                    case HelperChangedMessage.HelperType.Move:
                        this.editorScene.CurrentHelper = this.editorScene.Helpers[HelperType.Move2D];
                        WaveEditorServices.MessengerService.Send(new CursorChangedMessage(CursorChangedMessage.Cursors.Move));
                        break;

                    case HelperChangedMessage.HelperType.Rotate:
                        this.editorScene.CurrentHelper = this.editorScene.Helpers[HelperType.Rotate2D];
                        WaveEditorServices.MessengerService.Send(new CursorChangedMessage(CursorChangedMessage.Cursors.Rotate));
                        break;

                    case HelperChangedMessage.HelperType.Scale:
                        this.editorScene.CurrentHelper = this.editorScene.Helpers[HelperType.Scale2D];
                        WaveEditorServices.MessengerService.Send(new CursorChangedMessage(CursorChangedMessage.Cursors.Scale));
                        break;
                }
            }
            else
            {
                // Any mode other than mode2D takes the 3D variants here.
                switch (message.NewHelper)
                {
                    case HelperChangedMessage.HelperType.Move:
                        this.editorScene.CurrentHelper = this.editorScene.Helpers[HelperType.Move3D];
                        break;

                    case HelperChangedMessage.HelperType.Rotate:
                        this.editorScene.CurrentHelper = this.editorScene.Helpers[HelperType.Rotate3D];
                        break;

                    case HelperChangedMessage.HelperType.Scale:
                        this.editorScene.CurrentHelper = this.editorScene.Helpers[HelperType.Scale3D];
                        break;
                }
            }
        }

        /// <summary>
        /// Creates an empty entity and records it; the other create handlers repeat this sequence
        /// with their own builder.
        /// </summary>
        private void EmptyEntityEvent(CreateEmptyEntityMessage message)
        {
            Entity entity = this.editorScene.CreateEmptyEntity(message);
            EntityModel entityModel = new EntityModel(entity);
            // The JSON is taken right after the entity is built and before the model is added to
            // the scene; it is the snapshot the undo command keeps.
            string jsonEntity = WaveEditorServices.SerializationService.SerializeEntity(entityModel);

            //Add to scene
            WaveEditorServices.ProjectService.CurrentScene.AddEntity(entity.EntityPath, entityModel);

            // Add undo/redo
            CreateEntityCommand.CreateInfo info = new CreateEntityCommand.CreateInfo
            {
                EntityPath = entity.EntityPath,
                JsonEntity = jsonEntity
            };

            // The command holds only the entity path and the JSON text, not the Entity object.
            WaveEditorServices.UndoRedoService.Push(new CreateEntityCommand(info));

            //Select entity
            List<string> path = new List<string> { entity.EntityPath };
            // The editor scene is selected directly, and the broadcast then carries the same
            // one-item path list with this Game given as sender.
            this.editorScene.SelectEntity(path);
            WaveEditorServices.MessengerService.Send(this, new SelectEntityMessage(path));

            WaveEditorServices.AnalyticsService.TagEvent("CreateEmptyEntity");
        }

        /// <summary>
        /// Same sequence as EmptyEntityEvent, with the entity built by CreateText3D from the
        /// message.
        /// </summary>
        private void CreateText3DEvent(CreateText3DMessage message)
        {
            Entity entity = this.editorScene.CreateText3D(message);
            EntityModel entityModel = new EntityModel(entity);
            string jsonEntity = WaveEditorServices.SerializationService.SerializeEntity(entityModel);

            //Add to scene
            WaveEditorServices.ProjectService.CurrentScene.AddEntity(entity.EntityPath, entityModel);

            // Add undo/redo
            CreateEntityCommand.CreateInfo info = new CreateEntityCommand.CreateInfo
            {
                EntityPath = entity.EntityPath,
                JsonEntity = jsonEntity
            };

            WaveEditorServices.UndoRedoService.Push(new CreateEntityCommand(info));

            //Select entity
            List<string> path = new List<string> { entity.EntityPath };
            this.editorScene.SelectEntity(path);
            WaveEditorServices.MessengerService.Send(this, new SelectEntityMessage(path));

            WaveEditorServices.AnalyticsService.TagEvent("CreateText3D");
        }

        /// <summary>
        /// Same sequence as EmptyEntityEvent, with the entity built by CreateText2D from the
        /// message.
        /// </summary>
        private void CreateText2DEvent(CreateText2DMessage message)
        {
            Entity entity = this.editorScene.CreateText2D(message);
            EntityModel entityModel = new EntityModel(entity);
            string jsonEntity = WaveEditorServices.SerializationService.SerializeEntity(entityModel);

            //Add to scene
            WaveEditorServices.ProjectService.CurrentScene.AddEntity(entity.EntityPath, entityModel);

            // Add undo/redo
            CreateEntityCommand.CreateInfo info = new CreateEntityCommand.CreateInfo
            {
                EntityPath = entity.EntityPath,
                JsonEntity = jsonEntity
            };

            WaveEditorServices.UndoRedoService.Push(new CreateEntityCommand(info));

            //Select entity
            List<string> path = new List<string> { entity.EntityPath };
            this.editorScene.SelectEntity(path);
            WaveEditorServices.MessengerService.Send(this, new SelectEntityMessage(path));

            WaveEditorServices.AnalyticsService.TagEvent("CreateText3D");
        }

        /// <summary>
        /// Runs the handler of a create or drop message. A failure is logged and shown in the
        /// editor's error prompt, and the editor goes on.
        /// </summary>
        private void RunCreateHandler(Action handler)
        {
            // Anything the handler did before throwing, such as adding a model to the scene or
            // pushing an undo command, stays done; nothing is rolled back here.
            try
            {
                handler();
            }
            catch (Exception ex)
            {
                // The log gets ex.ToString(), with type and stack trace, while the prompt shows
                // only ex.Message.
                WaveEditorServices.LogService.TraceError(this.GetType().Name, ex.ToString());
                WaveEditorServices.MessengerService.Send(new UserPromptMessage("Create entity error", ex.Message, UserPromptMessage.MessageType.Error));
            }
        }

        /// <summary>
        /// An unparsable primitive name skips everything, including the analytics event. Unlike
        /// most create handlers, this one checks for an open prefab.
        /// </summary>
        private void CreatePrimitiveEvent(CreatePrimitiveMessage message)
        {
            CreatePrimitiveMessage.PrimitiveType enumResult;
            if (Enum.TryParse(message.Primitive.ToString(), true, out enumResult))
            {
                Entity entity = this.editorScene.CreatePrimitive(enumResult, message.Parent);
                EntityModel entityModel = new EntityModel(entity);
                string jsonEntity = WaveEditorServices.SerializationService.SerializeEntity(entityModel);

                // Add to scene or current prefab
                if(WaveEditorServices.ProjectService.CurrentPrefab != null)
                {
                    // With a prefab open, the model is wrapped in a new EntityVM and added as a
                    // child of the prefab root instead of being added to the scene; the undo
                    // command and selection below are the same either way.
                    WaveEditorServices.ProjectService.CurrentPrefab.EntityVM.AddChild(new EntityVM(entityModel, null, true), -1);
                }
                else
                {
                    WaveEditorServices.ProjectService.CurrentScene.AddEntity(entity.EntityPath, entityModel);
                }               

                // Add undo/redo
                CreateEntityCommand.CreateInfo info = new CreateEntityCommand.CreateInfo
                {
                    EntityPath = entity.EntityPath,
                    JsonEntity = jsonEntity
                };

                WaveEditorServices.UndoRedoService.Push(new CreateEntityCommand(info));

                //Select entity
                List<string> path = new List<string> { entity.EntityPath };
                this.editorScene.SelectEntity(path);
                WaveEditorServices.MessengerService.Send(this, new SelectEntityMessage(path));

                // The analytics event carries the primitive's enum name under the key Primitive
                // Name.
                Dictionary<String, String> dictionary = new Dictionary<string, string>();
                dictionary.Add("Primitive Name", message.Primitive.ToString());

                WaveEditorServices.AnalyticsService.TagEvent("CreatePrimitive", dictionary);
            }
        }

        /// <summary>
        /// Like CreatePrimitiveEvent, including the prefab check, with message.Is3D passed through
        /// to CreateLine. The analytics record reuses the CreatePrimitive event name with the line
        /// type's name as value.
        /// </summary>
        private void CreateLineEvent(CreateLineMessage message)
        {
            CreateLineMessage.LineType enumResult;
            if (Enum.TryParse(message.Line.ToString(), true, out enumResult))
            {
                Entity entity = this.editorScene.CreateLine(enumResult, message.Parent, message.Is3D);
                EntityModel entityModel = new EntityModel(entity);
                string jsonEntity = WaveEditorServices.SerializationService.SerializeEntity(entityModel);

                // Add to scene or current prefab
                if (WaveEditorServices.ProjectService.CurrentPrefab != null)
                {
                    WaveEditorServices.ProjectService.CurrentPrefab.EntityVM.AddChild(new EntityVM(entityModel, null, true), -1);
                }
                else
                {
                    WaveEditorServices.ProjectService.CurrentScene.AddEntity(entity.EntityPath, entityModel);
                }

                // Add undo/redo
                CreateEntityCommand.CreateInfo info = new CreateEntityCommand.CreateInfo
                {
                    EntityPath = entity.EntityPath,
                    JsonEntity = jsonEntity
                };

                WaveEditorServices.UndoRedoService.Push(new CreateEntityCommand(info));

                //Select entity
                List<string> path = new List<string> { entity.EntityPath };
                this.editorScene.SelectEntity(path);
                WaveEditorServices.MessengerService.Send(this, new SelectEntityMessage(path));

                Dictionary<String, String> dictionary = new Dictionary<string, string>();
                dictionary.Add("Primitive Name", message.Line.ToString());

                WaveEditorServices.AnalyticsService.TagEvent("CreatePrimitive", dictionary);
            }
        }

        /// <summary>
        /// Replaces project services while keeping startup ones. Example: startup registered A and
        /// B and a project added C; a refresh with [D] unregisters C and registers D, leaving A, B
        /// and D.
        /// </summary>
        private void RefreshServices(List<Service> services)
        {
            // Unregister not custom services
            var removeServices = new List<Service>();
            // Removal candidates are collected first and unregistered in a second loop, so
            // RegisteredServices is not changed while it is being enumerated.
            foreach (Service srv in WaveServices.RegisteredServices)
            {
                if (!this.initServices.Contains(srv))
                {
                    removeServices.Add(srv);
                }
            }

            foreach (var service in removeServices)
            {
                WaveServices.UnregisterService(service);
            }

            // Register new services
            if (services != null)
            {
                // Services are registered in list order.
                foreach (var service in services)
                {
                    WaveServices.RegisterService(service);
                }
            }
        }

        /// <summary>
        /// Same replacement as at project load, driven by a message rather than by LoadProject.
        /// </summary>
        private void RefreshServicesEvent(RefreshServicesMessage message)
        {
            this.RefreshServices(message.Services);
        }

        /// <summary>
        /// Layers come from the message and are applied to the editor scene's render manager, the
        /// same call LoadProject and LoadPrefab make.
        /// </summary>
        private void RefreshLayersEvent(RefreshRenderLayersMessage message)
        {
            DefaultEditorLayers.RefreshLayers(message.RenderLayers, this.editorScene.RenderManager);
        }

        /// <summary>
        /// Creates a particle entity under the message's parent and records it like the other
        /// create handlers.
        /// </summary>
        private void CreateParticleEvent(CreateParticleMessage message)
        {
            string parentPath = message.Parent == null ? string.Empty : message.Parent.EntityPath;

            Entity entity;
            // Particle3D selects the 3D builder; every other Types value builds a 2D particle
            // entity.
            if (message.Type == CreateParticleMessage.Types.Particle3D)
            {
                entity = this.editorScene.CreateParticle3D(message.Parent);
            }
            else
            {
                entity = this.editorScene.CreateParticle2D(message.Parent);
            }          

            EntityModel entityModel = new EntityModel(entity);
            string jsonEntity = WaveEditorServices.SerializationService.SerializeEntity(entityModel);

            //Add to scene
            WaveEditorServices.ProjectService.CurrentScene.AddEntity(entity.EntityPath, entityModel);

            // Add undo/redo
            CreateEntityCommand.CreateInfo info = new CreateEntityCommand.CreateInfo
            {
                EntityPath = entity.EntityPath,
                JsonEntity = jsonEntity
            };

            WaveEditorServices.UndoRedoService.Push(new CreateEntityCommand(info));

            //Select entity
            List<string> path = new List<string> { entity.EntityPath };
            this.editorScene.SelectEntity(path);
            WaveEditorServices.MessengerService.Send(this, new SelectEntityMessage(path));

            WaveEditorServices.AnalyticsService.TagEvent("CreateParticle");
        }

        /// <summary>
        /// Builds a trigger volume under message.Parent, then records, selects and tags it like the
        /// other create handlers.
        /// </summary>
        private void CreateTriggerVolumeEvent(CreateTriggerVolumeMessage message)
        {
            Entity entity = this.editorScene.CreateTriggerVolume(message.Parent);
            EntityModel entityModel = new EntityModel(entity);
            string jsonEntity = WaveEditorServices.SerializationService.SerializeEntity(entityModel);

            //Add to scene
            WaveEditorServices.ProjectService.CurrentScene.AddEntity(entity.EntityPath, entityModel);

            // Add undo/redo
            CreateEntityCommand.CreateInfo info = new CreateEntityCommand.CreateInfo
            {
                EntityPath = entity.EntityPath,
                JsonEntity = jsonEntity
            };

            WaveEditorServices.UndoRedoService.Push(new CreateEntityCommand(info));

            //Select entity
            List<string> path = new List<string> { entity.EntityPath };
            this.editorScene.SelectEntity(path);
            WaveEditorServices.MessengerService.Send(this, new SelectEntityMessage(path));

            WaveEditorServices.AnalyticsService.TagEvent("CreateTriggerVolume");
        }

        /// <summary>
        /// Builds through CreateEmptySprite from the parent alone, unlike LoadAssetEvent's
        /// CreateSprite, which takes a texture asset and a drop position.
        /// </summary>
        private void CreateSpriteEvent(CreateSpriteMessage message)
        {
            string parentPath = message.Parent == null ? string.Empty : message.Parent.EntityPath;

            Entity entity = this.editorScene.CreateEmptySprite(message.Parent);         
            EntityModel entityModel = new EntityModel(entity);
            string jsonEntity = WaveEditorServices.SerializationService.SerializeEntity(entityModel);

            //Add to scene
            WaveEditorServices.ProjectService.CurrentScene.AddEntity(entity.EntityPath, entityModel);

            // Add undo/redo
            CreateEntityCommand.CreateInfo info = new CreateEntityCommand.CreateInfo
            {
                EntityPath = entity.EntityPath,
                JsonEntity = jsonEntity
            };

            WaveEditorServices.UndoRedoService.Push(new CreateEntityCommand(info));

            //Select entity
            List<string> path = new List<string> { entity.EntityPath };
            this.editorScene.SelectEntity(path);
            WaveEditorServices.MessengerService.Send(this, new SelectEntityMessage(path));

            WaveEditorServices.AnalyticsService.TagEvent("CreateSprite");
        }

        /// <summary>
        /// Turns a dropped asset into an entity according to the editor mode and the asset kind,
        /// then records it like the create handlers. Kinds not matched for the current mode leave
        /// entity null, and then nothing is added, recorded or selected, without any prompt.
        /// </summary>
        private void LoadAssetEvent(LoadAssetMessage message)
        {
            // Drops are ignored entirely while a prefab is open.
            if (WaveEditorServices.ProjectService.CurrentPrefab != null)
            {
                return;
            }

            AssetVM asset = message.Asset;

            Entity entity = null;

            // 3D View
            if (this.editorScene.Mode == EditorScene.Modes.mode3D)
            {
                // In 3D, ModelAssetModel goes through LoadMeshes; neither 3D branch uses the drop
                // position.
                if (asset.Asset is ModelAssetModel)
                {
                    entity = this.editorScene.LoadMeshes(asset);
                }
                else if (asset.Asset is SoundModel)
                {
                    entity = this.editorScene.Create3DSound(null);
                    // The new sound entity has no parent and its emitter plays the asset's first
                    // export path, so a sound asset needs at least one export path.
                    entity.FindComponent<SoundEmitter3D>().SoundPath = asset.ExportPaths[0].Path;
                }
            }

            // 2D View
            if (this.editorScene.Mode == EditorScene.Modes.mode2D)
            {
                // In 2D, sprite sheets are tested before textures; this order decides the result
                // only if one of these asset model types derives from the other.
                if (asset.Asset is SpriteSheetModel)
                {
                    entity = this.editorScene.CreateSpriteSheet(asset, message.MousePosition);
                }
                else if (asset.Asset is TextureModel)
                {
                    entity = this.editorScene.CreateSprite(asset, message.MousePosition);
                }
                //Tiled Map & Skeletal Spine file
                else if (asset.AssetType == AssetType.Generic)
                {
                    // The extension match ignores case: an Extension of .TMX lowers to .tmx and
                    // becomes a tiled map, .skel becomes a skeletal entity, and any other generic
                    // extension builds nothing.
                    string assetExtension = asset.Extension.ToLowerInvariant();
                    if (assetExtension == ".tmx")
                    {
                        entity = this.editorScene.CreateTiledMap(asset, message.MousePosition);
                    }
                    else if (assetExtension == ".skel")
                    {
                        entity = this.editorScene.CreateSkeletalSpine(asset, message.MousePosition); 
                    }
                }
            }

            // Only a built entity is recorded; this always adds to CurrentScene, since the prefab
            // case returned at the top.
            if (entity != null)
            {
                EntityModel entityModel = new EntityModel(entity);
                string jsonEntity = WaveEditorServices.SerializationService.SerializeEntity(entityModel);

                //Add to scene
                WaveEditorServices.ProjectService.CurrentScene.AddEntity(entity.EntityPath, entityModel);

                // Add undo/redo
                CreateEntityCommand.CreateInfo info = new CreateEntityCommand.CreateInfo
                {
                    EntityPath = entity.EntityPath,
                    JsonEntity = jsonEntity,
                };
                WaveEditorServices.UndoRedoService.Push(new CreateEntityCommand(info));

                //Select entity
                var entityPath = entity.EntityPath;
                this.editorScene.SelectEntity(new List<string> { entityPath });
                // Here the selection message is built from the single path string rather than from
                // a list.
                WaveEditorServices.MessengerService.Send(this, new SelectEntityMessage(entityPath));
            }
        }

        /// <summary>
        /// Material drops go straight to the editor scene with the drop position; no scene entry or
        /// undo command is made here.
        /// </summary>
        private void LoadMaterialEvent(LoadMaterialMessage message)
        {
            this.editorScene.LoadMaterial(message.Material, message.MousePosition);
        }
       
        /// <summary>
        /// Prefab drops likewise go straight to CreatePrefabInstance with the drop position, with
        /// no scene entry or undo command made here.
        /// </summary>
        private void LoadPrefabEvent(LoadPrefabMessage message)
        {
            this.editorScene.CreatePrefabInstance(message.Prefab, message.MousePosition);
        }

        /// <summary>
        /// The message type is mapped by name onto EditorScene.CameraType; an unmatched name
        /// creates nothing. No analytics event is tagged.
        /// </summary>
        private void CreateCameraEvent(CreateCameraMessage message)
        {
            EditorScene.CameraType enumResult;
            if (Enum.TryParse(message.Type.ToString(), true, out enumResult))
            {
                Entity entity = this.editorScene.CreateCamera(enumResult, message.Parent);                            
                EntityModel entityModel = new EntityModel(entity);
                string jsonEntity = WaveEditorServices.SerializationService.SerializeEntity(entityModel);

                //Add to scene
                WaveEditorServices.ProjectService.CurrentScene.AddEntity(entity.EntityPath, entityModel);

                // Add undo/redo
                CreateEntityCommand.CreateInfo info = new CreateEntityCommand.CreateInfo
                {
                    EntityPath = entity.EntityPath,
                    JsonEntity = jsonEntity
                };
                WaveEditorServices.UndoRedoService.Push(new CreateEntityCommand(info));

                //Select entity
                List<string> path = new List<string> { entity.EntityPath };
                this.editorScene.SelectEntity(path);
                WaveEditorServices.MessengerService.Send(this, new SelectEntityMessage(path));
            }
        }

        /// <summary>
        /// The message type is mapped by name onto the editor scene's LightType; an unmatched name
        /// creates nothing, and no analytics event is tagged.
        /// </summary>
        private void CreateLightEvent(CreateLightMessage message)
        {
            LightType enumResult;
            if (Enum.TryParse(message.Type.ToString(), true, out enumResult))
            {
                Entity entity = this.editorScene.CreateLight(enumResult, message.Parent);
                EntityModel entityModel = new EntityModel(entity);
                string jsonEntity = WaveEditorServices.SerializationService.SerializeEntity(entityModel);

                //Add to scene
                WaveEditorServices.ProjectService.CurrentScene.AddEntity(entity.EntityPath, entityModel);

                // Add undo/redo
                CreateEntityCommand.CreateInfo info = new CreateEntityCommand.CreateInfo
                {
                    EntityPath = entity.EntityPath,
                    JsonEntity = jsonEntity
                };
                WaveEditorServices.UndoRedoService.Push(new CreateEntityCommand(info));

                //Select entity
                List<string> path = new List<string> { entity.EntityPath };
                this.editorScene.SelectEntity(path);
                WaveEditorServices.MessengerService.Send(this, new SelectEntityMessage(path));
            }
        }

        /// <summary>
        /// Same builder that LoadAssetEvent uses for sound drops, but here with the message's
        /// parent and no sound path set.
        /// </summary>
        private void Create3DSoundEvent(Create3DSoundMessage message)
        {
            Entity entity = this.editorScene.Create3DSound(message.Parent);
            EntityModel entityModel = new EntityModel(entity);
            string jsonEntity = WaveEditorServices.SerializationService.SerializeEntity(entityModel);

            //Add to scene
            WaveEditorServices.ProjectService.CurrentScene.AddEntity(entity.EntityPath, entityModel);

            // Add undo/redo
            CreateEntityCommand.CreateInfo info = new CreateEntityCommand.CreateInfo
            {
                EntityPath = entity.EntityPath,
                JsonEntity = jsonEntity
            };

            WaveEditorServices.UndoRedoService.Push(new CreateEntityCommand(info));

            //Select entity
            List<string> path = new List<string> { entity.EntityPath };
            this.editorScene.SelectEntity(path);
            WaveEditorServices.MessengerService.Send(this, new SelectEntityMessage(path));
        }

        /// <summary>
        /// Rebuilds an entity from serialized JSON: the model is deserialized, its Entity replaces
        /// what the editor scene holds for message.EntityPath, and the model is added to the
        /// current scene under that same path. No undo command is pushed.
        /// </summary>
        private void RecreateEntity(RecreateEntityMessage message)
        {
            BaseEntityModel entityModel = WaveEditorServices.SerializationService.DeserializeEntity(message.JsonEntity);
            Entity entity = entityModel.Entity;

            //Renew Entity
            this.editorScene.RecreateEntity(message.EntityPath, entity);

            //Update ViewModel
            WaveEditorServices.ProjectService.CurrentScene.AddEntity(message.EntityPath, entityModel);

            // Selection uses the deserialized entity's own EntityPath and is sent without a sender
            // argument.
            var path = new List<string> { entity.EntityPath };
            WaveEditorServices.MessengerService.Send(new SelectEntityMessage(path));
        }

        /// <summary>
        /// Each path is removed from the editor scene first and then from the current scene's view
        /// model; an empty list does nothing. No undo command is pushed here.
        /// </summary>
        private void RemoveEntityEvent(RemoveEntityMessage message)
        {
            foreach (string entityPath in message.EntityPaths)
            {
                this.editorScene.RemoveEntity(entityPath);
                WaveEditorServices.ProjectService.CurrentScene.RemoveEntity(entityPath);
            }
        }

        /// <summary>
        /// An empty path list clears the selection; Play in SimulateEvent sends such an empty list.
        /// </summary>
        private void SelectEntityEvent(SelectEntityMessage message)
        {
            if (message.EntityPaths.Count > 0)
            {
                this.editorScene.SelectEntity(message.EntityPaths);
            }
            else
            {
                this.editorScene.ClearEntitySelection();
            }
        }

        private void RemoveSelectedEntityEvent(RemoveSelectedEntityMessage message)
        {
            this.editorScene.RemoveSelectedEntity();
        }

        /// <summary>
        /// The transform handlers below forward a path and the new value to the matching
        /// EditorScene method, without pushing undo commands or updating the view model here.
        /// </summary>
        private void MoveEntity3DEvent(MoveEntity3DMessage message)
        {
            this.editorScene.MoveEntity3D(message.EntityPath, message.NewPosition);
        }

        private void MoveEntity2DEvent(MoveEntity2DMessage message)
        {
            this.editorScene.MoveEntity2D(message.EntityPath, message.NewPosition);
        }

        private void RotateEntity3DEvent(RotateEntity3DMessage message)
        {
            this.editorScene.RotateEntity3D(message.EntityPath, message.NewOrientation);
        }

        private void RotateEntity2DEvent(RotateEntity2DMessage message)
        {
            this.editorScene.RotateEntity2D(message.EntityPath, message.NewRotation);
        }

        private void ScaleEntityEvent(ScaleEntity3DMessage message)
        {
            this.editorScene.ScaleEntity3D(message.EntityPath, message.NewScale);
        }

        private void ScaleEntity2DEvent(ScaleEntity2DMessage message)
        {
            this.editorScene.ScaleEntity2D(message.EntityPath, message.NewScale);
        }

        /// <summary>
        /// The asset's type is found at runtime from its ExportType and assembly name. If it cannot
        /// be resolved, the refresh is skipped. It runs on the engine's foreground task, where the
        /// viewport's GL work runs, whichever thread sends the message.
        /// </summary>
        private void RefreshAssetEvent(RefreshAssetMessage message)
        {
            // A message without an asset is ignored.
            if (message.Asset != null)
            {
                // RefreshAsset is looked up by name on the runtime type of Assets and then closed
                // over the resolved export type, because that type is known only as a string.
                Type refreshAssetType = this.editorScene.Assets.GetType();
                MethodInfo method = refreshAssetType.GetMethod("RefreshAsset");

                // Example: ExportType Ns.Model with Assembly Lib gives "Ns.Model, Lib", the
                // assembly-qualified form Type.GetType resolves; a type it cannot load yields
                // null.
                Type exportType = Type.GetType(string.Format("{0}, {1}", message.Asset.ExportType, message.Asset.Assembly));
                if (exportType != null)
                {
                    MethodInfo generic = method.MakeGenericMethod(exportType);
                    // The asset path is the only argument passed to RefreshAsset.
                    object[] methodParameters = new object[] { message.Asset.Path };
                    generic.Invoke(this.editorScene.Assets, methodParameters);
                }
            }
        }

        /// <summary>
        /// Public, unlike the other handlers. The rename runs first when an old path is given, so
        /// the refresh that follows is issued with the material's current path. An empty Material
        /// skips the refresh, so a rename can happen alone.
        /// </summary>
        public void RefreshMaterialEvent(RefreshMaterialMessage message)
        {
            if (!string.IsNullOrEmpty(message.OldPath))
            {
                this.editorScene.Assets.RenameModel(message.OldPath, message.Material);
            }

            if (!string.IsNullOrEmpty(message.Material))
            {
                this.editorScene.Assets.RefreshModel<WaveEngine.Framework.Models.MaterialModel>(message.Material);
            }
        }

        #region Diagnostic

        /// <summary>
        /// Diagnostics are toggled on the ScreenContextManager, not only on the editor scene.
        /// </summary>
        private void SetDiagnosticEvent(DiagnosticMessage message)
        {
            WaveServices.ScreenContextManager.SetDiagnosticsActive(message.IsEnable);
        }

        #endregion

        #region Camera     
        /// <summary>
        /// Debug lines are toggled on the editor scene's render manager only.
        /// </summary>
        private void SetDebugLinesEvent(DebugLinesMessage message)
        {
            this.editorScene.RenderManager.DebugLines = message.IsEnable;
        }

        /// <summary>
        /// These four write the editor scene's DefaultCamera properties, not the ViewportCamera3D
        /// values that LoadProject restores.
        /// </summary>
        private void SetNearPlaneCameraEvent(CameraNearPlaneMessage message)
        {
            this.editorScene.DefaultCameraNearPlane = message.NearPlane;
        }

        private void SetFarPlaneCameraEvent(CameraFarPlaneMessage message)
        {
            this.editorScene.DefaultCameraFarPlane = message.FarPlane;
        }

        private void SetFOVDefaultCameraEvent(CameraFOVMessage message)
        {
            this.editorScene.DefaultCameraFOV = message.FieldOfView;
        }

        private void SetSpeedDefaultCameraEvent(CameraSpeedMessage message)
        {
            this.editorScene.DefaulCameraSpeed = message.Speed;
        }

        #endregion
       
        #region Layers

        /// <summary>
        /// Visibility is set per layer id on the editor scene.
        /// </summary>
        private void SetVisibilityLayerEvent(ShowLayerMessage message)
        {
            this.editorScene.SetVisibilityLayer(message.LayerId, message.IsEnable);
        }

        #endregion

        /// <summary>
        /// The lock flag comes from the message and is applied by EditorScene.
        /// </summary>
        private void LockSelectedEntityEvent(LockSelectedEntityMessage message)
        {
            this.editorScene.LockSelectedEntity(message.IsLocked);
        }

        /// <summary>
        /// Parent, child and index are passed unchanged to the editor scene.
        /// </summary>
        private void AddChildEntityEvent(AddChildEntityMessage message)
        {
            this.editorScene.AddChildEntity(message.Parent, message.Child, message.Index);
        }

        /// <summary>
        /// Sets the snap step of one transform helper. Example: in 2D mode, a Rotate message with
        /// MinimumUnits 15 sets 15 on the Rotate2D helper's Helper2DBehavior. An unrecognized tool
        /// falls back to Move, and a mode that is neither mode2D nor mode3D changes nothing.
        /// </summary>
        private void UnitsChangedEvent(UnitsChangedMessage message)
        {
            if (this.editorScene.Mode == EditorScene.Modes.mode2D)
            {
                HelperType type;
                switch (message.Helper)
                {
                    case UnitsChangedMessage.HelperType.Move: type = HelperType.Move2D; break;
                    case UnitsChangedMessage.HelperType.Rotate: type = HelperType.Rotate2D; break;
                    case UnitsChangedMessage.HelperType.Scale: type = HelperType.Scale2D; break;
                    default:type = HelperType.Move2D; break;
                }

                // A missing helper or a helper without the behavior component is skipped without
                // any message.
                BaseHelper helper = this.editorScene.Helpers[type];
                if (helper != null)
                {
                    Helper2DBehavior helperBehavior = helper.Entity.FindComponent<Helper2DBehavior>(false);
                    if (helperBehavior != null)
                    {
                        helperBehavior.MinimumUnits = message.MinimumUnits;
                    }
                }
            }
            else if (this.editorScene.Mode == EditorScene.Modes.mode3D)
            {
                HelperType type;
                switch (message.Helper)
                {
                    case UnitsChangedMessage.HelperType.Move: type = HelperType.Move3D; break;
                    case UnitsChangedMessage.HelperType.Rotate: type = HelperType.Rotate3D; break;
                    case UnitsChangedMessage.HelperType.Scale: type = HelperType.Scale3D; break;
                    default: type = HelperType.Move3D; break;
                }

                BaseHelper helper = this.editorScene.Helpers[type];
                if (helper != null)
                {
                    Helper3DBehavior helperBehavior = helper.Entity.FindComponent<Helper3DBehavior>(false);
                    if (helperBehavior != null)
                    {
                        helperBehavior.MinimumUnits = message.MinimumUnits;
                    }
                }
            }
        }
 
        /// <summary>
        /// IsLocal is static, so one message changes it for every Helper3DBehavior at once.
        /// </summary>
        private void WorldLocalEvent(WorldLocalMessage message)
        {
            Helper3DBehavior.IsLocal = message.IsLocal;
        }

        /// <summary>
        /// IsPivot is static as well and is shared by every Helper3DBehavior.
        /// </summary>
        private void CenterPivotEvent(CenterPivotMessage message)
        {
            Helper3DBehavior.IsPivot = message.IsPivot;
        }

        #region Copy-Paste
        /// <summary>
        /// Clipboard handling stays in EditorScene; only paste takes an argument, the parent from
        /// the message.
        /// </summary>
        private void CopySelectedEntityEvent(CopyEntityToClipboardMessage message)
        {
            this.editorScene.CopySelectedEntity();
        }

        private void PasteEntityEvent(PasteEntityToClipboardMessage message)
        {
            this.editorScene.PasteCopiedEntity(message.Parent);
        }       

        private void CutSelectedEntityEvent(CutEntityToClipboardMessage message)
        {
            this.editorScene.CutSelectedEntity();
        }

        private void DuplicateSelectedEntityEvent(DuplicateSelectedEntityMessage message)
        {
            this.editorScene.DuplicateSelectedEntity();
        }

        /// <summary>
        /// Drives the simulation lifecycle. Pause, Resume and Step use the simulateScene that Play
        /// created.
        /// </summary>
        private void SimulateEvent(SimulateMessage message)
        {
            switch (message.Action)
            {
                case SimulateMessage.ActionType.Play:
                    // Playing closes any open prefab and saves the project, so the simulation runs
                    // the saved scene, with its cameras active as a build saves them (the editor
                    // keeps them inactive). It also clears the selection.
                    WaveEditorServices.ProjectService.CurrentPrefab = null;
                    WaveEditorServices.ProjectService.CurrentScene.ActiveDefaultCamera();
                    WaveEditorServices.ProjectService.SaveProject();
                    WaveEditorServices.ProjectService.CurrentScene.DisableDefaultCamera();
                    WaveEditorServices.MessengerService.Send(new SelectEntityMessage(new List<string>()));

                    // The simulation's context is pushed above the editor's, so the editor scenes
                    // stay in the manager underneath and Stop's Pop returns to them.
                    this.simulateScene = new SimulateScene();
                    WaveServices.ScreenContextManager.Push(new ScreenContext(this.simulateScene));
                    break;

                case SimulateMessage.ActionType.Stop:
                    // After the pop the reference is dropped, so OnExceptionFired no longer pauses
                    // on errors.
                    WaveServices.ScreenContextManager.Pop(true);
                    this.simulateScene = null;
                    break;

                case SimulateMessage.ActionType.Pause:
                    this.simulateScene.Pause();
                    break;

                case SimulateMessage.ActionType.Resume:
                    this.simulateScene.Resume();
                    break;

                case SimulateMessage.ActionType.Step:
                    // Step only advances a paused simulation, by one fixed TimeSpan of
                    // 0.01666666753590107 seconds per message; while running it does nothing.
                    if (this.simulateScene.IsPaused)
                    {
                        this.simulateScene.NextStep(TimeSpan.FromSeconds(0.01666666753590107));
                    }

                    break;
            }
        }

        /// <summary>
        /// Only the flag changes here; it is read by OnExceptionFired and stored by
        /// SaveProjectEvent.
        /// </summary>
        private void ErrorPauseEvent(ErrorPauseMessage message)
        {
            this.errorPause = message.ErrorPause;
        }      
        #endregion

        /// <summary>
        /// A null message is ignored; otherwise both viewport cameras refresh from the message.
        /// </summary>
        private void RefreshCameraEvent(RefreshCameraMessage message)
        {
            if (message != null)
            {
                this.editorScene.ViewportCamera3D.Refresh(message.Camera3d);
                this.editorScene.ViewportCamera2D.Refresh(message.Camera2d);
            }
        }

        /// <summary>
        /// Copies viewport camera state and the error-pause flag into user preferences, which
        /// LoadProject reads back once the service reports Loaded. Only the preference properties
        /// are written; the project save itself is not done here.
        /// </summary>
        private void SaveProjectEvent(SaveProjectMessage message)
        {
            WaveEditorServices.UserPreferencesService.Camera2dPosition = this.editorScene.ViewportCamera2D.Position;
            WaveEditorServices.UserPreferencesService.Camera2dZoom = this.editorScene.ViewportCamera2D.Zoom;

            WaveEditorServices.UserPreferencesService.Camera3dPosition = this.editorScene.ViewportCamera3D.Position;
            WaveEditorServices.UserPreferencesService.Camera3dRotation = this.editorScene.ViewportCamera3D.Rotation;
            WaveEditorServices.UserPreferencesService.Camera3dSpeed = this.editorScene.ViewportCamera3D.Speed;
            WaveEditorServices.UserPreferencesService.Camera3dFOV = this.editorScene.ViewportCamera3D.FieldOfView;
            WaveEditorServices.UserPreferencesService.ErrorPauseEnabled = this.errorPause;
        }

        /// <summary>
        /// A null message is ignored; otherwise the 3D camera's zoom target becomes the entity
        /// position, as ChangeScene does with the origin for a prefab.
        /// </summary>
        private void ZoomEntityEvent(ZoomEntityMessage message)
        {
            if (message != null)
            {
                var entityPosition = message.EntityPosition;

                this.editorScene.ViewportCamera3D.ZoomEntity = message.EntityPosition;
            }
        }

        /// <summary>
        /// A null message is ignored; otherwise the grid flag is set on the editor scene.
        /// </summary>
        private void ShowHideGridEvent(ShowHideGridMessage message)
        {
            if (message != null)
            {
                this.editorScene.ShowHideGrid = message.ShowGrid;
            }
        }

        /// <summary>
        /// The mode decides which helper variants ChangeHelperEvent and UnitsChangedEvent pick and
        /// which asset kinds LoadAssetEvent accepts. An unmatched name leaves the mode unchanged.
        /// </summary>
        private void ModeChangedEvent(ModeChangedMessage message)
        {
            EditorScene.Modes enumResult;
            if (Enum.TryParse(message.NewMode.ToString(), true, out enumResult))
            {
                this.editorScene.Mode = enumResult;
            }
        }

        #region Common services

        /// <summary>
        /// Startup services recorded in Initialize; RefreshServices keeps exactly the services
        /// found in this list and unregisters the rest.
        /// </summary>
        private List<Service> initServices = new List<Service>();

        #endregion

        /// <summary>
        /// Drops this game's message subscriptions after the base deactivation; state such as
        /// editorScene and simulateScene is left as it is.
        /// </summary>
        public override void OnDeactivated()
        {
            base.OnDeactivated();

            WaveEditorServices.MessengerService.Unregister<ProjectionChangedMessage>(this);
            WaveEditorServices.MessengerService.Unregister<SelectViewChangedMessage>(this);
            WaveEditorServices.MessengerService.Unregister<FillModeChangedMessage>(this);
            WaveEditorServices.MessengerService.Unregister<HelperChangedMessage>(this);
            WaveEditorServices.MessengerService.Unregister<CreateEmptyEntityMessage>(this);
            WaveEditorServices.MessengerService.Unregister<CreatePrimitiveMessage>(this);
            WaveEditorServices.MessengerService.Unregister<CreateLineMessage>(this);
            WaveEditorServices.MessengerService.Unregister<RecreateEntityMessage>(this);
            WaveEditorServices.MessengerService.Unregister<RemoveEntityMessage>(this);
            WaveEditorServices.MessengerService.Unregister<CreateCameraMessage>(this);
            WaveEditorServices.MessengerService.Unregister<CreateLightMessage>(this);
            WaveEditorServices.MessengerService.Unregister<Create3DSoundMessage>(this);
            WaveEditorServices.MessengerService.Unregister<SelectEntityMessage>(this);
            WaveEditorServices.MessengerService.Unregister<CreateSpriteMessage>(this);
            WaveEditorServices.MessengerService.Unregister<RemoveSelectedEntityMessage>(this);
            WaveEditorServices.MessengerService.Unregister<RefreshServicesMessage>(this);
            WaveEditorServices.MessengerService.Unregister<MoveEntity3DMessage>(this);
            WaveEditorServices.MessengerService.Unregister<RotateEntity3DMessage>(this);
            WaveEditorServices.MessengerService.Unregister<ScaleEntity3DMessage>(this);
            WaveEditorServices.MessengerService.Unregister<MoveEntity2DMessage>(this);
            WaveEditorServices.MessengerService.Unregister<RotateEntity2DMessage>(this);
            WaveEditorServices.MessengerService.Unregister<ScaleEntity2DMessage>(this);
            WaveEditorServices.MessengerService.Unregister<DiagnosticMessage>(this);
            WaveEditorServices.MessengerService.Unregister<DebugLinesMessage>(this);
            WaveEditorServices.MessengerService.Unregister<CameraNearPlaneMessage>(this);
            WaveEditorServices.MessengerService.Unregister<CameraFarPlaneMessage>(this);
            WaveEditorServices.MessengerService.Unregister<CameraFOVMessage>(this);
            WaveEditorServices.MessengerService.Unregister<CameraSpeedMessage>(this);
            WaveEditorServices.MessengerService.Unregister<ShowLayerMessage>(this);
            WaveEditorServices.MessengerService.Unregister<LockSelectedEntityMessage>(this);
            WaveEditorServices.MessengerService.Unregister<AddChildEntityMessage>(this);
            WaveEditorServices.MessengerService.Unregister<UnitsChangedMessage>(this);
            WaveEditorServices.MessengerService.Unregister<WorldLocalMessage>(this);
            WaveEditorServices.MessengerService.Unregister<CopyEntityToClipboardMessage>(this);
            WaveEditorServices.MessengerService.Unregister<PasteEntityToClipboardMessage>(this);
            WaveEditorServices.MessengerService.Unregister<CutEntityToClipboardMessage>(this);
            WaveEditorServices.MessengerService.Unregister<DuplicateSelectedEntityMessage>(this);
            WaveEditorServices.MessengerService.Unregister<RefreshAssetMessage>(this);
            WaveEditorServices.MessengerService.Unregister<LoadAssetMessage>(this);
            WaveEditorServices.MessengerService.Unregister<LoadMaterialMessage>(this);
            WaveEditorServices.MessengerService.Unregister<ModeChangedMessage>(this);
            WaveEditorServices.MessengerService.Unregister<SimulateMessage>(this);
            WaveEditorServices.MessengerService.Unregister<ZoomEntityMessage>(this);
            WaveEditorServices.MessengerService.Unregister<RefreshCameraMessage>(this);
            WaveEditorServices.MessengerService.Unregister<SaveProjectMessage>(this);
            WaveEditorServices.MessengerService.Unregister<RevertPrefabMessage>(this);           
        }

        /// <summary>
        /// Logs under the exception's type name a text made of the message, a newline, and the
        /// inner exception's stack trace when there is one, otherwise the exception's own. Example:
        /// an outer exception wrapping an inner one logs the outer message with the inner stack.
        /// </summary>
        private void OnExceptionFired(object sender, Exception e)
        {
            StringBuilder trace = new StringBuilder(e.Message);
            trace.AppendLine();
            trace.Append(e.InnerException != null ? e.InnerException.StackTrace : e.StackTrace);

            WaveEditorServices.LogService.TraceError(e.GetType().Name, trace.ToString());

            // During a simulation with errorPause on, a Pause message goes through the messenger
            // so SimulateEvent pauses it as a user pause would; in the editor the exception is
            // only logged.
            if (this.simulateScene != null && this.errorPause)
            {
                WaveEditorServices.MessengerService.Send(this, new SimulateMessage(SimulateMessage.ActionType.Pause));
            }
        }

        #region Folders management

        private Stack<string> directoryList = new Stack<string>();
        #endregion

        #region Singleton
        private static object lockObject = new object();
        #endregion
    }//Game
}
