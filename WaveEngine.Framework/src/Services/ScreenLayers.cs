using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WaveEngine.Common;
using WaveEngine.Framework.Graphics;

namespace WaveEngine.Framework.Services
{
    /// <summary>
    /// Service to handle all screens or scene in game.
    /// </summary>
    public sealed class ScreenLayers : Service, IDisposable
    {
        private GraphicsDevice graphicsDevice;
        private string tag;
        private List<Scene> activeScreens;
        private List<Scene> nextScreens;
        private Scene overlay;
        private bool showDiagnostics;
        private Diagnostics diagnosticsManager;
        private SpriteBatch spriteBatch;
        private bool disposed;

        /// <summary>
        /// The event the screen changed.
        /// </summary>
        public event EventHandler OnScreenChanged;

        /// <summary>
        /// Gets a tag that is send with the SetScreen method.
        /// </summary>
        /// <value>The tag.</value>
        public string Tag
        {
            get
            {
                return this.tag;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEngine.Framework.Services.ScreenLayers"/> class.
        /// </summary>
        /// <param name="graphicsDevice">Graphics device.</param>
        internal ScreenLayers(GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphics device");
            }

            this.graphicsDevice = graphicsDevice;
            this.activeScreens = new List<Scene>();
            this.nextScreens = new List<Scene>();
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="WaveEngine.Framework.Services.ScreenLayers"/> is reclaimed by garbage collection.
        /// </summary>
        ~ScreenLayers()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Adds the scene.
        /// </summary>
        /// <returns>This ScreenLayers instance</returns>
        /// <typeparam name="T">Scene type.</typeparam>
        public ScreenLayers AddScene<T>() where T : Scene, new()
        {
            // Only the active scenes and the overlay are searched, not the queue. Two calls before
            // Apply therefore queue two separate instances. The match may be the overlay itself.
            var screen = this.FindScene<T>();

            if (screen != null)
            {
                this.nextScreens.Add(screen);
            }
            else
            {
                this.nextScreens.Add(new T());
            }

            return this;
        }

        /// <summary>
        /// Adds the scene.
        /// </summary>
        /// <returns>This ScreenLayers instance.</returns>
        /// <param name="scene">Scene.</param>
        public ScreenLayers AddScene(Scene scene)
        {
            if (scene == null)
            {
                throw new ArgumentNullException("scene");
            }

            // Matching is by exact runtime type. If an active scene of that type exists, that
            // scene is queued instead, and the given instance is neither queued nor disposed.
            Scene screen = this.FindScene(scene.GetType());

            if (screen != null)
            {
                this.nextScreens.Add(screen);
            }
            else
            {
                this.nextScreens.Add(scene);
            }

            return this;
        }

        /// <summary>
        /// Searches the screen by type.
        /// </summary>
        /// <typeparam name="T">Screen type.</typeparam>
        /// <returns>Specific screen or null.</returns>
        public T FindScene<T>() where T : Scene
        {
            Scene foundScene = this.FindScene(typeof(T));

            if (foundScene != null)
            {
                // The cast holds because the match was made on the exact type.
                return (T)foundScene;
            }

            return null;
        }

        /// <summary>
        /// Searches the screen by type.
        /// </summary>
        /// <returns>The screen or null.</returns>
        /// <param name="searchedType">The type to search.</param>
        public Scene FindScene(Type searchedType)
        {
            if (searchedType == null)
            {
                throw new ArgumentNullException("searchedType");
            }

            Type currentType;
            foreach (Scene screen in this.activeScreens)
            {
                currentType = screen.GetType();

                // This is exact type equality, so a subclass of the searched type does not match.
                // Active scenes are checked in list order before the overlay.
                if (searchedType.Equals(currentType))
                {
                    return screen;
                }
            }

            if (this.overlay != null)
            {
                currentType = this.overlay.GetType();
                if (searchedType.Equals(currentType))
                {
                    return this.overlay;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets all current scenes.
        /// </summary>
        public ReadOnlyCollection<Scene> GetCurrentScenes()
        {
            // This is a read-only view over the live list, so it reflects later calls to Apply.
            return this.activeScreens.AsReadOnly();
        }

        /// <summary>
        /// Sets the overlay.
        /// </summary>
        /// <typeparam name="T">Scene type.</typeparam>
        public void SetOverlay<T>() where T : Scene, new()
        {
            // The overlay never passes through Apply, so it is initialized and started here.
            this.overlay = new T();
            this.overlay.Initialize(this.graphicsDevice);
            this.overlay.BaseStart();
        }

        /// <summary>
        /// Sets the overlay.
        /// </summary>
        /// <param name="scene">Scene.</param>
        public void SetOverlay(Scene scene)
        {
            if (scene == null)
            {
                throw new ArgumentNullException("scene");
            }

            this.overlay = scene;
            // These guards let a scene that is already running become the overlay without being
            // set up again.
            if (!this.overlay.IsInitialized)
            {
                this.overlay.Initialize(this.graphicsDevice);
            }

            if (!this.overlay.IsStarted)
            {
                this.overlay.BaseStart();
            }
        }

        /// <summary>
        /// Removes the overlay.
        /// </summary>
        public void RemoveOverlay()
        {
            if (this.overlay != null)
            {
                this.overlay.Dispose();
                this.overlay = null;
            }
        }

        /// <summary>
        /// Applies the key initialization scene.
        /// </summary>
        public void Apply()
        {
            this.Apply(string.Empty);
        }

        /// <summary>
        /// Applies the key initialization scene.
        /// </summary>
        /// <param name='tag'>Tag sended to next scene.</param>
        public void Apply(string tag)
        {
            // Tag keeps this value until the next Apply.
            this.tag = tag;

            // Dispose all currents scenes
            foreach (Scene screen in this.activeScreens)
            {
                // A scene queued again through AddScene is the same instance that is already
                // active, so it survives the swap with its state intact. Only active scenes left
                // out of the queue are disposed. If nothing was queued, every active scene is
                // disposed and the active list ends up empty.
                if (!this.nextScreens.Contains(screen))
                {
                    screen.Dispose();
                }
            }

            // Trigger event
            if (this.OnScreenChanged != null)
            {
                // Raised with a null sender after the dropped scenes are disposed but before the
                // active list is replaced. A handler that reads GetCurrentScenes therefore still
                // sees the old list, disposed scenes included.
                this.OnScreenChanged(null, EventArgs.Empty);
            }

            // Initialize the next scenes
            this.activeScreens.Clear();
            // The queue keeps the order of the AddScene calls, and that becomes the update and
            // draw order.
            this.activeScreens.AddRange(this.nextScreens);
            this.nextScreens.Clear();

            // Initialize the next scenes
            foreach (Scene screen in this.activeScreens)
            {
                // Kept scenes are already initialized and started, and these checks stop them
                // being set up a second time.
                if (!screen.IsInitialized)
                {
                    screen.Initialize(this.graphicsDevice);
                }

                if (!screen.IsStarted)
                {
                    screen.BaseStart();
                }
            }
        }

        /// <summary>
        /// Sets the diagnostics active.
        /// </summary>
        /// <param name="value">If set to <c>true</c> show a minimal version of diagnostics.</param>
        public void SetDiagnosticsActive(bool value)
        {
            this.showDiagnostics = value;

            // The sprite batch and diagnostics are created only on the first enable. Turning
            // diagnostics off keeps them, and later enables reuse them. Update and Draw rely on
            // showDiagnostics being true only after this block has run once.
            if (this.showDiagnostics && this.spriteBatch == null)
            {
                this.spriteBatch = new SpriteBatch(this.graphicsDevice);
                this.diagnosticsManager = new Diagnostics(this.graphicsDevice);
                this.diagnosticsManager.BaseInitialize();
            }
        }

        /// <summary>
        /// Releases all resource used by the <see cref="WaveEngine.Framework.Services.ScreenLayers"/> object.
        /// </summary>
        /// <remarks>Call <see cref="Dispose"/> when you are finished using the <see cref="WaveEngine.Framework.Services.ScreenLayers"/>. The
        /// <see cref="Dispose"/> method leaves the <see cref="WaveEngine.Framework.Services.ScreenLayers"/> in an unusable state. After
        /// calling <see cref="Dispose"/>, you must release all references to the
        /// <see cref="WaveEngine.Framework.Services.ScreenLayers"/> so the garbage collector can reclaim the memory that the
        /// <see cref="WaveEngine.Framework.Services.ScreenLayers"/> was occupying.</remarks>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Updates the screen or screens in each frame.
        /// </summary>
        /// <param name="gameTime">Game time.</param>
        internal void Update(TimeSpan gameTime)
        {
            if (this.showDiagnostics)
            {
                this.diagnosticsManager.Update(gameTime);
            }

            for (int i = 0; i < this.activeScreens.Count; i++)
            {
                this.activeScreens[i].Update(gameTime);
            }

            // The overlay updates after the active scenes, which matches the draw order.
            if (this.overlay != null)
            {
                this.overlay.Update(gameTime);
            }
        }

        /// <summary>
        /// Draw the current screen(s) in each frame.
        /// </summary>
        /// <param name="gameTime">Game time.</param>
        internal void Draw(TimeSpan gameTime)
        {
            for (int i = 0; i < this.activeScreens.Count; i++)
            {
                this.activeScreens[i].Draw(gameTime);
            }

            // The overlay draws after all active scenes, so it appears over them.
            if (this.overlay != null)
            {
                this.overlay.Draw(gameTime);
            }

            if (this.showDiagnostics)
            {
                // Diagnostics draw last so the display stays on top of the scenes and the overlay.
                // Reset is called once per drawn frame.
                this.diagnosticsManager.Draw(this.spriteBatch, gameTime);
                this.spriteBatch.Render();
                this.diagnosticsManager.Reset();
            }
        }

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        protected override void Initialize()
        {
        }

        /// <summary>
        /// Releases all resource used by the <see cref="WaveEngine.Framework.Services.ScreenLayers"/> object.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c> disposing.</param>
        /// <remarks>Call <see cref="Dispose(bool)"/> with <c>true</c> to release all
        /// resources  currently used by this <see cref="WaveEngine.Framework.Services.ScreenLayers"/>. This method is invoked by the public
        /// <see cref="Dispose()"/> method and the <see cref="Finalize"/> method. <see cref="Dispose(bool)"/>
        /// invokes the protected Dispose() method with the disposing parameter set to <c>true</c>.
        /// <see cref="Finalize"/> invokes Dispose with disposing set to <c>false</c>.</remarks>
        private void Dispose(bool disposing)
        {
            // The flag makes repeated calls a no-op.
            if (!this.disposed)
            {
                // Scenes are managed objects and may already be finalized when this runs from the
                // finalizer. They are only touched on an explicit Dispose.
                if (disposing)
                {
                    // Free managed resources
                    foreach (Scene screen in this.activeScreens)
                    {
                        screen.Dispose();
                    }

                    foreach (Scene screen in this.nextScreens)
                    {
                        screen.Dispose();
                    }

                    if (this.overlay != null)
                    {
                        this.overlay.Dispose();
                    }

                    this.activeScreens.Clear();
                    this.nextScreens.Clear();
                }

                this.disposed = true;
            }
        }
    }
}
