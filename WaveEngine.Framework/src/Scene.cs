using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using WaveEngine.Framework.Exceptions;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Entities;
using WaveEngine.Framework.Models.Settings;
using WaveEngine.Framework.Models.Settings.Categories;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework
{
    /// <summary>
    /// Base for a game scene. It owns the entity, render, behaviour, physics and virtual screen
    /// managers and drives them each frame. Lifecycle: construct, Initialize, BaseStart,
    /// Update/Draw, BaseEnd, Dispose.
    /// </summary>
    public abstract class Scene : IDisposable
    {
        /// <summary>
        /// The time span
        /// </summary>
        private TimeSpan sceneTime;

        /// <summary>
        /// The entity manager
        /// </summary>
        private EntityManager entityManager;

        /// <summary>
        /// The rendering manager
        /// </summary>
        private RenderManager renderManager;

        /// <summary>
        /// The virtual screen manager
        /// </summary>
        private VirtualScreenManager virtualScreenManager;

        /// <summary>
        /// The behavior manager
        /// </summary>
        private BehaviorManager behaviorManager;

        /// <summary>
        /// The physic manager
        /// </summary>
        private PhysicsManager physicsManager;

        /// <summary>
        /// The managed scene resources
        /// </summary>
        private AssetsContainer assets;

        /// <summary>
        /// A flag that indicates if Initialize() was called.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// A flag that indicates if the scene is running.
        /// </summary>
        private bool isStarted;

        /// <summary>
        /// A flag that indicates if the scene was finished.
        /// </summary>
        private bool isFinished;

        /// <summary>
        /// A flag that indicates if the scene is paused.
        /// </summary>
        private bool isPaused;

        /// <summary>
        /// A flag that indicates if the scene is visible.
        /// </summary>
        private bool isVisible;

        /// <summary>
        /// The supported Behavior for this scene
        /// </summary>
        private FamilyType supportedBehavior;

        /// <summary>
        /// The time multipler.
        /// </summary>
        private float speed;

        /// <summary>
        /// A flag that indicates if the scene was disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The scene name.
        /// </summary>
        public string Name;

        /// <summary>
        /// The list of the scene behavior that are executed before scene-managers update.
        /// </summary>
        private List<SceneBehavior> preSceneBehaviors;

        /// <summary>
        /// The list of the scene behavior that are executed after scene-managers update.
        /// </summary>
        private List<SceneBehavior> postSceneBehaviors;

        #region Events

        /// <summary>
        /// Occurs when [on end].
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Occurs when [on start].
        /// </summary>
        public event EventHandler Started;

        /// <summary>
        /// Occurs when [paused].
        /// </summary>
        public event EventHandler Paused;

        /// <summary>
        /// Occurs when [resumed].
        /// </summary>
        public event EventHandler Resumed;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the entity manager.
        /// </summary>
        /// <value>
        /// The entity manager.
        /// </value>
        [SuppressMessage("Microsoft.Style", "IDE1006:NamingStyle", Justification = "Refactoring Framework")]
        public EntityManager EntityManager
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("Scene");
                }

                return this.entityManager;
            }
            // Internal setter lets the framework replace the manager without going through
            // Initialize.
            internal set
            {
                this.entityManager = value;
            }
        }

        /// <summary>
        /// Gets the rendering manager.
        /// </summary>
        /// <value>
        /// The rendering manager.
        /// </value>
        [SuppressMessage("Microsoft.Style", "IDE1006:NamingStyle", Justification = "Refactoring Framework")]
        public RenderManager RenderManager
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("Scene");
                }

                return this.renderManager;
            }
        }

        /// <summary>
        /// Gets the virtual screen manager.
        /// </summary>
        /// <value>
        /// The virtual screen manager.
        /// </value>
        [SuppressMessage("Microsoft.Style", "IDE1006:NamingStyle", Justification = "Refactoring Framework")]
        public VirtualScreenManager VirtualScreenManager
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("Scene");
                }

                return this.virtualScreenManager;
            }
        }

        /// <summary>
        /// Gets the behavior manager.
        /// </summary>
        /// <value>
        /// The behavior manager.
        /// </value>
        [SuppressMessage("Microsoft.Style", "IDE1006:NamingStyle", Justification = "Refactoring Framework")]
        public BehaviorManager BehaviorManager
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("Scene");
                }

                return this.behaviorManager;
            }
        }

        /// <summary>
        /// Gets or sets the type of the supported behavior.
        /// </summary>
        /// <value>
        /// The type of the supported behavior.
        /// </value>
        [SuppressMessage("Microsoft.Style", "IDE1006:NamingStyle", Justification = "Refactoring Framework")]
        protected FamilyType SupportedBehavior
        {
            get
            {
                return this.supportedBehavior;
            }

            // Fixed once Initialize has run, because the behaviour and physics managers are built
            // from it there.
            set
            {
                if (this.isInitialized)
                {
                    throw new InvalidOperationException("The scene is initialized");
                }

                this.supportedBehavior = value;
            }
        }

        /// <summary>
        /// Gets the physic manager.
        /// </summary>
        /// <value>
        /// The physic manager.
        /// </value>
        [SuppressMessage("Microsoft.Style", "IDE1006:NamingStyle", Justification = "Refactoring Framework")]
        public PhysicsManager PhysicsManager
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("Scene");
                }

                return this.physicsManager;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Scene" /> is.
        /// </summary>
        /// <value>
        ///   <c>true</c> if disposed; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisposed => this.disposed;

        /// <summary>
        /// Gets the assets container of this <see cref="Scene" />.
        /// </summary>
        /// <value>
        /// The scene assets container.
        /// </value>
        public AssetsContainer Assets
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("Scene");
                }

                return this.assets;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Scene" /> is.
        /// </summary>
        /// <value>
        ///   <c>true</c> if initialized; otherwise, <c>false</c>.
        /// </value>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "Refactoring Framework")]
        public bool IsInitialized
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("Scene");
                }

                return this.isInitialized;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Scene" /> is.
        /// </summary>
        /// <value>
        ///   <c>true</c> if started; otherwise, <c>false</c>.
        /// </value>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "Refactoring Framework")]
        public bool IsStarted
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("Scene");
                }

                return this.isStarted;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Scene" /> is.
        /// </summary>
        /// <value>
        ///   <c>true</c> if finished; otherwise, <c>false</c>.
        /// </value>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "Refactoring Framework")]
        public bool IsFinished
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("Scene");
                }

                return this.isFinished;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Scene" /> is.
        /// </summary>
        /// <value>
        ///   <c>true</c> if paused; otherwise, <c>false</c>.
        /// </value>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "Refactoring Framework")]
        public bool IsPaused
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("Scene");
                }

                return this.isPaused;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the scene must be rendered.
        /// </summary>
        /// <value>
        /// <c>true</c> if the scene must be rendered; otherwise, <c>false</c>.
        /// </value>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "Refactoring Framework")]
        public bool IsVisible
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("Scene");
                }

                return isVisible;
            }

            set
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("Scene");
                }

                this.isVisible = value;
            }
        }

        /// <summary>
        /// Gets or sets the scene speed. Modify this value to fast or slower the scene.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "Refactoring Framework")]
        public float Speed
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("Scene");
                }

                return this.speed;
            }

            set
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("Scene");
                }

                // Zero and negative values are rejected, so scene time never stands still or runs
                // backwards through this setter.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("Speed must be greather than 0");
                }

                this.speed = value;
            }
        }
        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="Scene" /> class.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Refactoring Framework")]
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Refactoring Framework")]
        protected Scene()
        {
            this.preSceneBehaviors = new List<SceneBehavior>();
            this.postSceneBehaviors = new List<SceneBehavior>();

            // The setters are used instead of fields, so their validation also runs here.
            this.Speed = 1.0f;
            this.IsVisible = true;

            this.supportedBehavior = FamilyType.AllBehaviors;
            // Created in the constructor, unlike the other managers, so Load can copy settings
            // into it.
            this.virtualScreenManager = new VirtualScreenManager();
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="Scene" /> class.
        /// </summary>
        ~Scene()
        {
            // The finalizer passes false, so managers and asset containers are left alone on this
            // path.
            this.Dispose(false);
        }
        #endregion

        /// <summary>
        /// Initializes the specified graphics device.
        /// </summary>
        /// <param name="graphicsDevice">The graphics device.</param>
        /// <exception cref="System.ArgumentNullException">graphicsDevice</exception>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Framework Refactoring")]
        public void Initialize(GraphicsDevice graphicsDevice)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("Scene");
            }

            if (graphicsDevice == null)
            {
                // The reported parameter name is "adapter", not "graphicsDevice".
                throw new ArgumentNullException("adapter");
            }

            this.entityManager = new EntityManager(this);
            this.renderManager = new RenderManager(this, graphicsDevice);
            this.behaviorManager = new BehaviorManager(this.supportedBehavior);
            this.physicsManager = new PhysicsManager(this.supportedBehavior);

            // The container name joins the type name and the hash code; Dispose rebuilds the same
            // string to remove it.
            this.assets = WaveServices.Assets.CreateContainer(this.GetType().Name + this.GetHashCode());

            // Every manager is created before any BaseInitialize, so one manager can reach the
            // others while initializing.
            this.entityManager.BaseInitialize();
            this.renderManager.BaseInitialize();
            this.behaviorManager.BaseInitialize();
            this.physicsManager.BaseInitialize();

            // Layers from the game info are registered before CreateScene, so entities created
            // there can use them.
            if (Game.Current.GameInfo?.GameSettings?.Categories["Render Layers"] is RenderLayerData renderLayersData)
            {
                var renderLayerList = renderLayersData.RenderLayers;

                if (renderLayerList != null)
                {
                    foreach (var item in renderLayerList)
                    {
                        RenderLayer renderLayer = new RenderLayer(item);
                        this.renderManager.RegisterLayer(renderLayer);
                    }
                }
            }

            try
            {
                // A failing CreateScene that the error handler captures does not stop
                // initialization; the steps below still run.
                this.CreateScene();
            }
            catch (Exception createSceneException) when (!this.CaptureSceneException(createSceneException))
            {
            }

            // Dependencies are resolved after CreateScene, because that is where behaviours are
            // usually added.
            foreach (SceneBehavior sceneBehavior in this.preSceneBehaviors)
            {
                sceneBehavior.BaseResolveDependencies();
            }

            foreach (SceneBehavior sceneBehavior in this.postSceneBehaviors)
            {
                sceneBehavior.BaseResolveDependencies();
            }

            // Call initialize to all entity
            foreach (var entNode in this.entityManager.EntityGraph)
            {
                // Every entity is initialized before any Initialized event fires, so handlers see
                // a fully initialized graph.
                entNode.Initialize(false);
            }

            // Call entity initialized event to all entities
            foreach (var entNode in this.entityManager.EntityGraph)
            {
                entNode.FireInitializedEvent();
            }

            // Set last, so SupportedBehavior can still be changed during CreateScene.
            this.isInitialized = true;
        }
        #region Add and Remove Overrides

        /// <summary>
        /// Adds a predefined scene behavior in order execution .
        /// </summary>
        /// <param name="sceneBehavior">A reference to the predefined scene behavior instance.</param>
        /// <param name="order">The order.</param>
        /// <remarks>
        /// Scene behaviors are executed before the managers updates. For example: PhisicsBehavior is PreUpdate.
        /// </remarks>
        /// <exception cref="System.ArgumentNullException">The sceneBehavior cannot be null.</exception>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Framework Refactoring")]
        public void AddSceneBehavior(SceneBehavior sceneBehavior, SceneBehavior.Order order)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("Scene");
            }

            if (sceneBehavior == null)
            {
                throw new ArgumentNullException("SceneBehavior cannot be null.");
            }

            sceneBehavior.Scene = this;

            switch (order)
            {
                case SceneBehavior.Order.PreUpdate:
                // Any order value other than PostUpdate falls back to pre-update.
                default:
                    this.preSceneBehaviors.Add(sceneBehavior);
                    break;
                case SceneBehavior.Order.PostUpdate:
                    this.postSceneBehaviors.Add(sceneBehavior);
                    break;
            }
        }

        /// <summary>
        /// Removes a predefined scene behavior.
        /// </summary>
        /// <param name="sceneBehavior">A reference to the predefined scene behavior instance.</param>
        /// <exception cref="System.ArgumentNullException">The sceneBehavior cannot be null.</exception>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Framework Refactoring")]
        public void RemoveSceneBehavior(SceneBehavior sceneBehavior)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("Scene");
            }

            if (sceneBehavior == null)
            {
                throw new ArgumentNullException("SceneBehavior cannot be null.");
            }

            // Removed from both lists, so the caller does not need to know the order used when
            // adding.
            this.preSceneBehaviors.Remove(sceneBehavior);
            this.postSceneBehaviors.Remove(sceneBehavior);
        }
        #endregion

        #region Scene Management
        /// <summary>
        /// Pauses the scene.
        /// </summary>
        public virtual void Pause()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("Scene");
            }

            // The flag is set before handlers run, so it holds even if a handler throws.
            this.isPaused = true;
            try
            {
                this.NotifyPaused();
            }
            catch (Exception notifyPausedException) when (!this.CaptureSceneException(notifyPausedException))
            {
            }
        }

        /// <summary>
        /// Resumes the scene.
        /// </summary>
        public virtual void Resume()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("Scene");
            }

            this.isPaused = false;
            try
            {
                this.NotifyResumed();
            }
            catch (Exception notifyresumedException) when (!this.CaptureSceneException(notifyresumedException))
            {
            }
        }
        #endregion

        /// <summary>
        /// Runs the scene.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Framework Refactoring")]
        public void NextStep(TimeSpan gameTime)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("Scene");
            }

            // Unlike Update, this steps the scene even while it is paused.
            this.UpdateScene(gameTime);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this.Dispose(true);
            }
            catch (Exception disposeException) when (!this.CaptureSceneException(disposeException))
            {
            }

            // Finalization is suppressed even when Dispose threw and the exception was captured.
            GC.SuppressFinalize(this);
        }

        #region Update and Draw
        /// <summary>
        /// Updates this instance.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Framework Refactoring")]
        internal void Update(TimeSpan gameTime)
        {
            // Read through the property, so calling this on a disposed scene throws.
            if (!this.IsPaused)
            {
                this.UpdateScene(gameTime);
            }
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        private void UpdateScene(TimeSpan gameTime)
        {
            try
            {
                // Adjusting the scene time
                this.sceneTime = TimeSpan.FromTicks((long)(gameTime.Ticks * this.Speed));

                // An index loop reads Count on every pass, so behaviours added during an update
                // run in the same frame.
                for (int i = 0; i < this.preSceneBehaviors.Count; ++i)
                {
                    SceneBehavior sceneBehavior = this.preSceneBehaviors[i];
                    sceneBehavior.BaseUpdate(this.sceneTime);
                }

                // Order per frame: pre behaviours, then behaviours, then physics, then post
                // behaviours.
                this.behaviorManager.Update(this.sceneTime);

                this.physicsManager.Update(this.sceneTime);

                for (int i = 0; i < this.postSceneBehaviors.Count; ++i)
                {
                    SceneBehavior sceneBehavior = this.postSceneBehaviors[i];
                    sceneBehavior.BaseUpdate(this.sceneTime);
                }
            }
            catch (Exception updateSceneException) when (!this.CaptureSceneException(updateSceneException))
            {
            }
        }

        /// <summary>
        /// Draws this instance.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Refactoring Framework")]
        internal virtual void Draw(TimeSpan gameTime)
        {
            try
            {
                if (this.IsVisible)
                {
                    // Renders with the last scene time from an update, not with gameTime, so a
                    // paused scene draws a frozen time.
                    this.renderManager.Render(this.sceneTime);
                }
            }
            catch (Exception drawSceneException) when (!this.CaptureSceneException(drawSceneException))
            {
            }
        }
        #endregion

        #region Actions
        /// <summary>
        /// Subscribes the managers and starts the scene
        /// </summary>
        internal void BaseStart()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("Scene");
            }

            try
            {
                this.Start();
            }
            catch (Exception sceneStartException) when (!this.CaptureSceneException(sceneStartException))
            {
            }

            // The flags change even when Start threw and the exception was captured.
            this.isStarted = true;
            this.isFinished = false;

            if (this.Started != null)
            {
                try
                {
                    this.Started(this, EventArgs.Empty);
                }
                catch (Exception handlerException) when (!this.CaptureSceneException(handlerException))
                {
                }
            }
        }

        /// <summary>
        /// Unsubscribes the managed and finish the scene.
        /// </summary>
        internal void BaseEnd()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("Scene");
            }

            try
            {
                this.End();
            }
            catch (Exception sceneEndException) when (!this.CaptureSceneException(sceneEndException))
            {
            }

            // The flags change even when End threw and the exception was captured.
            this.isStarted = false;
            this.isFinished = true;

            if (this.Closed != null)
            {
                try
                {
                    this.Closed(this, EventArgs.Empty);
                }
                catch (Exception handlerException) when (!this.CaptureSceneException(handlerException))
                {
                }
            }
        }

        /// <summary>
        /// Notify paused.
        /// </summary>
        internal void NotifyPaused()
        {
            if (this.Paused != null)
            {
                // Not guarded here; Pause and Resume wrap these calls.
                this.Paused(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Notify Resumed.
        /// </summary>
        internal void NotifyResumed()
        {
            if (this.Resumed != null)
            {
                this.Resumed(this, EventArgs.Empty);
            }
        }
        #endregion

        /// <summary>
        /// Loads scene file.
        /// </summary>
        /// <param name="path">The scene file.</param>
        public void Load(string path)
        {
            SceneModel originalSceneModel = WaveServices.Assets.Global.LoadModel<SceneModel>(path, true);
            // The scene edits a copy, so the cached model returned by LoadModel is not changed.
            var sceneModel = originalSceneModel.Copy();
            this.Name = Path.GetFileNameWithoutExtension(path);

            // Checked only after Copy has already been called on the loaded model.
            if (sceneModel != null)
            {
                if (sceneModel.Settings != null)
                {
                    if (sceneModel.Settings.Categories != null && sceneModel.Settings.Categories.TryGetValue("Physics", out ISettingCategory temp))
                    {
                        PhysicCategory physicCategory = temp as PhysicCategory;

                        if (physicCategory != null)
                        {
                            // Read through the property, so Initialize must have run first or
                            // PhysicsManager is null.
                            this.PhysicsManager.PhysicSimulation2D.Gravity = physicCategory.Gravity2D;
                            this.PhysicsManager.PhysicSimulation2D.AllowSleeping = physicCategory.AllowSleep;
                            this.PhysicsManager.PhysicSimulation3D.Gravity = physicCategory.Gravity3D;
                        }
                    }

                    if (sceneModel.Settings.Categories != null && sceneModel.Settings.Categories.TryGetValue("VirtualScreen", out ISettingCategory vitrtualScreenSettings))
                    {
                        // Applied only when the category is itself a VirtualScreenManager; other
                        // types are skipped silently.
                        VirtualScreenManager virtualScreenManager = vitrtualScreenSettings as VirtualScreenManager;
                        if (virtualScreenManager != null)
                        {
                            this.virtualScreenManager.CopyValues(virtualScreenManager);
                        }
                    }
                }

                foreach (BaseEntityModel entity in sceneModel.Entities)
                {
                    this.EntityManager.Add(entity.Entity);
                }

                // Runs after every entity is added, so pointers can resolve targets anywhere in
                // the scene.
                this.RefreshEntityPointers(sceneModel.EntityPointers);
            }
        }

        /// <summary>
        /// Refreshes the entity links values.
        /// </summary>
        /// <param name="entityLinks">The entity links.</param>
        public void RefreshEntityPointers(List<EntityPointer> entityLinks)
        {
            if (entityLinks != null)
            {
                foreach (EntityPointer entityLink in entityLinks)
                {
                    var entity = this.EntityManager.Find(entityLink.SourcePath);
                    // Links whose source path is not found are skipped.
                    if (entity != null)
                    {
                        entity.RefreshEntityPointer(entityLink);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the specified scene.
        /// </summary>
        protected virtual void Start()
        {
            WaveServices.Layout.PerformLayout(this);
        }

        /// <summary>
        /// Ends the specific scene.
        /// </summary>
        protected virtual void End()
        {
        }

        /// <summary>
        /// Abstract method to necessary to create the scene that must be implemented in derived scenes.
        /// </summary>
        protected abstract void CreateScene();

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.preSceneBehaviors.Clear();
                    this.postSceneBehaviors.Clear();

                    // Managers exist only after Initialize, so an uninitialized scene has nothing
                    // more to release.
                    if (this.isInitialized)
                    {
                        this.entityManager.Dispose();
                        this.behaviorManager.Dispose();
                        this.renderManager.Dispose();
                        this.physicsManager.Dispose();
                        WaveServices.Assets.RemoveContainer(this.GetType().Name + this.GetHashCode());
                    }
                }
            }

            // Set outside the checks, so disposal also marks the scene disposed when the finalizer
            // runs.
            this.disposed = true;
        }

        internal bool CaptureSceneException(Exception ex)
        {
            ErrorHandler errorHandler = WaveServices.GetService<ErrorHandler>(true);
            // With no ErrorHandler registered the exception counts as captured and is swallowed.
            return errorHandler == null || errorHandler.CaptureException(new SceneException(this, ex));
        }
    }
}
