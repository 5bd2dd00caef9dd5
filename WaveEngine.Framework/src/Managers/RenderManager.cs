/*
 * Keeps each scene's registries of cameras, lights, drawables and an ordered list of render
 * layers, and drives each frame's rendering. Render sorts the cameras by CameraOrder and renders
 * each active one, publishing it as the current drawing camera so that drawables and frustum
 * culling can read it. It then draws GUI drawables and GUI layers to the full screen, flushes
 * every layer and raises the pre and post render events. DrawMesh sends a mesh to a layer through
 * an index cached on its material, and LayerListChanged tells that cache and the debug line batch
 * getters to look up their layer again. The 2D screen projection is built in Initialize and
 * rebuilt whenever the screen size or the virtual screen changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.CompilerServices;
using WaveEngine.Bullet;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;
using WaveEngine.Common.Physics3D;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Physics2D;
using WaveEngine.Framework.Physics3D;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework.Managers
{
    /// <summary>
    /// Manages the rendering systems.
    /// </summary>
    public class RenderManager : Manager, IDisposable
    {
        /// <summary>
        /// The graphics device
        /// </summary>
        public GraphicsDevice GraphicsDevice;

        /// <summary>
        /// Occurs before each RenderManager call.
        /// </summary>
        public event EventHandler<RenderEventArgs> OnPreRender;

        /// <summary>
        /// Occurs after each RenderManager call.
        /// </summary>
        public event EventHandler<RenderEventArgs> OnPostRender;

        /// <summary>
        /// The scene
        /// </summary>
        public Scene Scene { get; private set; }

        /// <summary>
        /// Gets or sets the active render target.
        /// </summary>
        /// <value>
        /// The active render target.
        /// </value>
        public RenderTarget ActiveRenderTarget { get; set; }

        /// <summary>
        /// Set by every layer insert or removal and cleared by Render once the GUI has been drawn.
        /// While it is set, DrawMesh and the debug line batch getters resolve their layer again
        /// instead of trusting cached positions.
        /// </summary>
        internal bool LayerListChanged;

        /// <summary>
        /// Position in this list is the order in which Flush runs, and DrawMesh caches indexes into
        /// it on materials, so inserting or removing layers moves those indexes.
        /// </summary>
        internal List<RenderLayer> LayerList;

        /// <summary>
        /// Holds the layers that reported IsGUILayer when they were registered, in registration
        /// order rather than LayerList order. DrawGUI renders them after all camera passes.
        /// </summary>
        private List<RenderLayer> guiLayers;

        /// <summary>
        /// Drawables are stored by kind. A DrawableGUI goes only to DrawablesGUI, and only
        /// drawables that are not GUI reach the 2D or 3D lists.
        /// </summary>
        internal List<Drawable2D> Drawables2D;

        internal List<Drawable3D> Drawables3D;

        internal List<DrawableGUI> DrawablesGUI;

        protected List<LightProperties> lights;

        /// <summary>
        /// Sorted in place by CameraOrder at the start of every Render, so enumerating CameraList
        /// shows the order of the most recent frame.
        /// </summary>
        protected List<Camera> cameraList;

        /// <summary>
        /// An explicit frustum culling camera. While it is null, FrustumCullingCamera falls back to
        /// the 3D camera currently being drawn.
        /// </summary>
        private Camera3D frustumCamera = null;

        private LineBatch3D lineBatch3D;

        private LineBatch2D lineBatch2D;

        protected bool disposed;

        /// <summary>
        /// Fetched from the layer whose id is DefaultLayers.Debug when not yet cached or when the
        /// layer list changed, because that layer may have been replaced. A layer with that id must
        /// be registered, since FindLayer returns null otherwise and the getter dereferences its
        /// result.
        /// </summary>
        public LineBatch3D LineBatch3D
        {
            get
            {
                if (this.lineBatch3D == null || this.LayerListChanged)
                {
                    var debugLayer = this.FindLayer(DefaultLayers.Debug);
                    this.lineBatch3D = debugLayer.LineBatch3D;
                }

                return this.lineBatch3D;
            }
        }

        /// <summary>
        /// Resolved the same way as LineBatch3D, from the layer with the Debug id, and it needs
        /// that layer to be registered too.
        /// </summary>
        public LineBatch2D LineBatch2D
        {
            get
            {
                if (this.lineBatch2D == null || this.LayerListChanged)
                {
                    var debugLayer = this.FindLayer(DefaultLayers.Debug);
                    this.lineBatch2D = debugLayer.LineBatch2D;
                }

                return this.lineBatch2D;
            }
        }

        public Camera CurrentDrawingCamera { get; private set; }

        public Camera2D ActiveCamera2D { get; private set; }

        public Camera2D CurrentDrawingCamera2D { get; private set; }

        public Camera3D ActiveCamera3D { get; private set; }

        public Camera3D CurrentDrawingCamera3D { get; private set; }

        public IEnumerable<Camera> CameraList
        {
            get
            {
                for (int i = 0; i < this.cameraList.Count; i++)
                {
                    yield return this.cameraList[i];
                }
            }
        }

        /// <summary>
        /// Filters the shared camera list by runtime type, so mixed 2D and 3D cameras keep their
        /// relative sorted order.
        /// </summary>
        public IEnumerable<Camera2D> Camera2DList
        {
            get
            {
                for (int i = 0; i < this.cameraList.Count; i++)
                {
                    var cam2d = this.cameraList[i] as Camera2D;
                    if (cam2d != null)
                    {
                        yield return cam2d;
                    }
                }
            }
        }

        public IEnumerable<Camera3D> Camera3DList
        {
            get
            {
                for (int i = 0; i < this.cameraList.Count; i++)
                {
                    var cam3d = this.cameraList[i] as Camera3D;
                    if (cam3d != null)
                    {
                        yield return cam3d;
                    }
                }
            }
        }

        /// <summary>
        /// Master switch for debug drawing. DebugFlags only chooses categories once this is true.
        /// </summary>
        public bool DebugLines { get; set; }

        /// <summary>
        /// Defaults to All in the constructor, so turning on DebugLines alone enables every
        /// category.
        /// </summary>
        public DebugLinesFlags DebugFlags { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool ShouldDrawFlag(DebugLinesFlags flag)
        {
            // Both conditions must hold. For example, with DebugLines true and DebugFlags set to
            // Physics2D only, asking for Physics3D returns false. HasFlag needs every bit of the
            // argument to be set.
            return this.DebugLines && DebugFlags.HasFlag(flag);
        }

        /// <summary>
        /// Outside the camera loop in Render, CurrentDrawingCamera3D is reset to null, so this
        /// returns null there unless an explicit camera was set.
        /// </summary>
        internal Camera3D FrustumCullingCamera
        {
            get
            {
                if (this.frustumCamera == null)
                {
                    return this.CurrentDrawingCamera3D;
                }
                else
                {
                    return this.frustumCamera;
                }
            }

            // Assigning null removes the override and restores the fallback to the current drawing
            // camera.
            set
            {
                this.frustumCamera = value;
            }
        }

        public IEnumerable<LightProperties> Lights
        {
            get
            {
                foreach (var light in this.lights)
                {
                    yield return light;
                }
            }
        }

        /// <summary>
        /// Guards against re-entry. A nested call, such as one arriving through the OnRefresh
        /// handler while a refresh is running, returns immediately.
        /// </summary>
        private bool refreshingProjection;

        private Platform platform;

        /// <summary>
        /// The orthographic projection used when drawing straight to the screen. It is built by
        /// RefreshProjection2DMatrix.
        /// </summary>
        private Matrix projectionTransform2D;

        /// <summary>
        /// The projection used while a render target is active. It equals the screen projection on
        /// DirectX adapters and is vertically flipped on other adapters.
        /// </summary>
        private Matrix projectionTransform2DRenderTarget;

        /// <summary>
        /// Gets the 2D screen view projection.
        /// </summary>
        /// <value>
        /// The 2D screen view projection.
        /// </value>
        public Matrix ScreenViewProjection
        {
            // Chooses the matrix from the device's current render target state, so the answer can
            // change within a frame as targets are bound or unbound.
            get
            {
                if (!this.GraphicsDevice.RenderTargets.RenderTargetActive)
                {
                    return this.projectionTransform2D;
                }
                else
                {
                    return this.projectionTransform2DRenderTarget;
                }
            }
        }

        public IEnumerable<RenderLayer> Layers
        {
            get
            {
                for (int i = 0; i < this.LayerList.Count; i++)
                {
                    yield return this.LayerList[i];
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderManager"/> class.
        /// </summary>
        /// <param name="scene">The scene.</param>
        /// <param name="graphicsDevice">The graphics device.</param>
        public RenderManager(Scene scene, GraphicsDevice graphicsDevice)
        {
            // Both arguments are required because the constructor subscribes to events reached
            // through the scene and stores the device for every drawable.
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            if (scene == null)
            {
                throw new ArgumentNullException("scene");
            }

            this.Scene = scene;

            this.GraphicsDevice = graphicsDevice;
            this.LayerList = new List<RenderLayer>();
            this.guiLayers = new List<RenderLayer>();

            this.DrawablesGUI = new List<DrawableGUI>();
            this.Drawables2D = new List<Drawable2D>();
            this.Drawables3D = new List<Drawable3D>();
            this.lights = new List<LightProperties>();
            this.cameraList = new List<Camera>();

            this.DebugFlags = DebugLinesFlags.All;

            // Projection 2D Matrix
            this.platform = WaveServices.Platform;
            // The projection is not built here; Initialize builds it. Both subscriptions are
            // undone only by Dispose(true).
            WaveServices.Platform.OnScreenSizeChanged += this.OnScreenSizeChanged;

            this.Scene.VirtualScreenManager.OnRefresh += this.OnVirtualScreenRefreshed;
        }

        internal void Render(TimeSpan gameTime)
        {
            if (this.OnPreRender != null)
            {
                this.OnPreRender(this, new RenderEventArgs(this));
            }

            // Ascending CameraOrder, so a camera with order 0 renders before one with order 1.
            // List.Sort is not stable, so cameras with equal order have no fixed relative order.
            this.cameraList.Sort(CameraSortMethod);

            for (int i = 0; i < this.cameraList.Count; i++)
            {
                var camera = this.cameraList[i];

                //Updated Active Camera pointer
                this.CurrentDrawingCamera = camera;
                // Inactive cameras still become CurrentDrawingCamera for their iteration but are
                // not rendered. CurrentDrawingCamera2D and CurrentDrawingCamera3D keep the last
                // active camera of each kind, so during a 3D pass the 2D property may still point
                // at an earlier 2D camera.
                if (camera.IsActive)
                {
                    if (camera is Camera2D)
                    {
                        this.CurrentDrawingCamera2D = camera as Camera2D;
                    }
                    else if (camera is Camera3D)
                    {
                        this.CurrentDrawingCamera3D = camera as Camera3D;
                    }

                    // Physics debug drawing is issued once per active camera, before that camera's
                    // BaseRender.
                    if (this.ShouldDrawFlag(DebugLinesFlags.Physics2D))
                    {
                        this.Scene.PhysicsManager.PhysicSimulation2D.DebugDraw();
                    }

                    if (this.ShouldDrawFlag(DebugLinesFlags.Physics3D))
                    {
                        this.Scene.PhysicsManager.Simulation3D.DebugDraw();
                    }

                    camera.BaseRender(gameTime);
                }
            }

            // Cleared so that code running after the camera passes does not see a stale camera.
            // FrustumCullingCamera depends on this to fall back to null.
            this.CurrentDrawingCamera3D = null;
            this.CurrentDrawingCamera2D = null;

            this.DrawGUI(gameTime);
            // Cleared only after the GUI has been drawn, so layer changes made during the camera
            // passes keep the caches re-resolving for the rest of the frame. Changes made in
            // OnPostRender stay flagged into the next frame.
            this.LayerListChanged = false;

            //Send command lists to device
            for (int i = 0; i < this.LayerList.Count; i++)
            {
                // Layers are flushed in LayerList order, after both the camera passes and the GUI
                // have recorded into them.
                this.LayerList[i].Flush();
            }

            if (this.OnPostRender != null)
            {
                this.OnPostRender(this, new RenderEventArgs(this));
            }
        }

        private void DrawGUI(TimeSpan gameTime)
        {
            // With no GUI drawables the whole GUI pass is skipped, including rendering the GUI
            // layers.
            if (this.DrawablesGUI.Count == 0)
            {
                return;
            }

            // The GUI always covers the full physical screen in platform pixels, whatever viewport
            // the last camera left behind.
            this.GraphicsDevice.Viewport = new Viewport(0, 0, this.platform.ScreenWidth, this.platform.ScreenHeight);

            if (this.GraphicsDevice.RenderTargets.RenderTargetActive)
            {
                // A camera pass can leave a render target bound, and the GUI must not be drawn
                // into it, so the targets are replaced with a single empty slot.
                this.GraphicsDevice.RenderTargets.SetRenderTarget(new RenderTarget[1]);
            }

            //This issue occurs when the previous camera (as a UI children) changed to the main and then clear the target
            this.CurrentDrawingCamera = null;
            this.CurrentDrawingCamera2D = null;
            this.CurrentDrawingCamera3D = null;

            //Draws
            for (int i = 0; i < this.DrawablesGUI.Count; i++)
            {
                DrawableGUI drawable = this.DrawablesGUI[i];

                if (drawable.CheckVisibility())
                {
                    drawable.BaseDraw(gameTime);
                }
            }

            // All GUI layers run Render before any of them executes its commands. This two-pass
            // order is kept apart from the final Flush in Render.
            for (int i = 0; i < this.guiLayers.Count; i++)
            {
                RenderLayer layer = this.guiLayers[i];
                if (layer.IsGUILayer)
                {
                    layer.Render();
                }
            }

            for (int i = 0; i < this.guiLayers.Count; i++)
            {
                var layer = this.guiLayers[i];
                if (layer.IsGUILayer)
                {
                    layer.ExecuteRenderCommands();
                    // Each GUI layer is cleared right after its commands execute, so nothing
                    // recorded for the GUI carries into the next frame.
                    layer.Clear();
                }
            }
        }

        /// <summary>
        /// The first camera of each kind to be registered becomes the active one, and later cameras
        /// never replace it. Components that are neither cameras nor lights are ignored. Duplicates
        /// are not checked, so a camera added twice renders twice per frame.
        /// </summary>
        internal void AddIsRenderComponent(Component component)
        {
            if (component is Camera)
            {
                cameraList.Add(component as Camera);

                if (component is Camera2D)
                {
                    if (this.ActiveCamera2D == null)
                    {
                        this.ActiveCamera2D = component as Camera2D;
                    }
                }
                else if (component is Camera3D)
                {
                    if (this.ActiveCamera3D == null)
                    {
                        this.ActiveCamera3D = component as Camera3D;
                    }
                }
            }
            else if (component is LightProperties)
            {
                lights.Add(component as LightProperties);
            }
        }

        /// <summary>
        /// Removing the active camera leaves the active slot null, and no other registered camera
        /// is promoted. Only 3D cameras can clear the frustum culling override.
        /// </summary>
        internal void RemoveIsRenderComponent(Component component)
        {
            if (component is Camera)
            {
                cameraList.Remove(component as Camera);

                if (component is Camera2D)
                {
                    if (this.ActiveCamera2D == (component as Camera2D))
                    {
                        this.ActiveCamera2D = null;
                    }
                }
                else if (component is Camera3D)
                {
                    if (this.ActiveCamera3D == (component as Camera3D))
                    {
                        this.ActiveCamera3D = null;
                    }

                    if (this.frustumCamera == (component as Camera))
                    {
                        this.frustumCamera = null;
                    }
                }
            }
            else if (component is LightProperties)
            {
                lights.Remove(component as LightProperties);
            }
        }

        /// <summary>
        /// The camera does not have to be registered in cameraList to become active.
        /// </summary>
        public void SetActiveCamera2D(Entity cameraEntity)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("RenderManager");
            }

            if (cameraEntity == null)
            {
                throw new ArgumentNullException("cameraEntity");
            }

            var camera2D = cameraEntity.FindComponent<Camera2D>();

            if (camera2D == null)
            {
                throw new InvalidOperationException(string.Format("entity \"{0}\" does not contain a \"Camera2D\" component.", cameraEntity.Name));
            }
            else
            {
                this.ActiveCamera2D = camera2D;
            }
        }

        public void SetActiveCamera3D(Entity cameraEntity)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("RenderManager");
            }

            if (cameraEntity == null)
            {
                throw new ArgumentNullException("cameraEntity");
            }

            var camera3D = cameraEntity.FindComponent<Camera3D>();

            if (camera3D == null)
            {
                throw new InvalidOperationException(string.Format("entity \"{0}\" does not contain a \"Camera3D\" component.", cameraEntity.Name));
            }
            else
            {
                this.ActiveCamera3D = camera3D;
            }
        }

        /// <summary>
        /// The check reads FrustumCullingCamera rather than the field. If the entity has no
        /// Camera3D, the field becomes null and the property falls back to CurrentDrawingCamera3D.
        /// So during a camera pass no exception is thrown and culling silently uses the current
        /// camera.
        /// </summary>
        public void SetFrustumCullingCamera(Entity cameraEntity)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("RenderManager");
            }

            if (cameraEntity == null)
            {
                throw new ArgumentNullException("cameraEntity");
            }

            this.frustumCamera = cameraEntity.FindComponent<Camera3D>();

            if (this.FrustumCullingCamera == null)
            {
                throw new InvalidOperationException(string.Format("entity \"{0}\" does not contain a \"Camera\" component.", cameraEntity.Name));
            }
        }

        /// <summary>
        /// Behaves like FindLayerIndex, except that a negative id returns -1 without searching.
        /// </summary>
        public int GetLayerIndex(int id)
        {
            int index = -1;

            if (id >= 0)
            {
                for (int i = 0; i < this.LayerList.Count; i++)
                {
                    RenderLayer layer = this.LayerList[i];
                    if (layer.Id == id)
                    {
                        index = i;
                        break;
                    }
                }
            }

            return index;
        }

        public RenderManager RegisterLayer(RenderLayer layer)
        {
            // Appends the layer, so it flushes after every layer already registered.
            return this.RegisterLayer(this.LayerList.Count, layer);
        }

        /// <summary>
        /// A negative index is clamped to 0. An index above Count makes List.Insert throw
        /// ArgumentOutOfRangeException. Registering the same layer twice is not prevented.
        /// </summary>
        public virtual RenderManager RegisterLayer(int index, RenderLayer layer)
        {
            if (index < 0)
            {
                index = 0;
            }

            this.LayerList.Insert(index, layer);
            this.LayerListChanged = true;

            layer.RenderManager = this;

            if (layer.IsGUILayer)
            {
                this.guiLayers.Add(layer);
            }

            return this;
        }

        /// <summary>
        /// If no layer has layerId, the new layer is appended. For example, with ids [A, B, C],
        /// registering after B inserts at index 2, just before C.
        /// </summary>
        public RenderManager RegisterLayerAfter(RenderLayer layer, int layerId)
        {
            int index = this.LayerList.Count;
            for (int i = 0; i < this.LayerList.Count; i++)
            {
                RenderLayer currentLayer = this.LayerList[i];
                if (currentLayer.Id == layerId)
                {
                    index = i + 1;
                    break;
                }
            }

            return this.RegisterLayer(index, layer);
        }

        /// <summary>
        /// If no layer has layerId, the new layer is appended, not placed first. With ids [A, B,
        /// C], registering before A inserts at index 0.
        /// </summary>
        public RenderManager RegisterLayerBefore(RenderLayer layer, int layerId)
        {
            int index = this.LayerList.Count;
            for (int i = 0; i < this.LayerList.Count; i++)
            {
                RenderLayer currentLayer = this.LayerList[i];
                if (currentLayer.Id == layerId)
                {
                    index = i;
                    break;
                }
            }

            return this.RegisterLayer(index, layer);
        }

        /// <summary>
        /// Returns the first layer with a matching id, or null.
        /// </summary>
        public RenderLayer FindLayer(int id)
        {
            for (int i = 0; i < this.LayerList.Count; i++)
            {
                RenderLayer layer = this.LayerList[i];
                if (layer.Id == id)
                {
                    return layer;
                }
            }

            return null;
        }

        /// <summary>
        /// String equality here is ordinal and case-sensitive.
        /// </summary>
        public RenderLayer FindLayerByName(string name)
        {
            for (int i = 0; i < this.LayerList.Count; i++)
            {
                RenderLayer layer = this.LayerList[i];
                if (layer.Name == name)
                {
                    return layer;
                }
            }

            return null;
        }

        public int FindLayerIndex(int id)
        {
            for (int i = 0; i < this.LayerList.Count; i++)
            {
                RenderLayer layer = this.LayerList[i];
                if (layer.Id == id)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// The layer is detached but not disposed, so the caller owns its disposal.
        /// LayerListChanged is set even when the layer was not registered.
        /// </summary>
        public RenderManager RemoveLayer(RenderLayer layer)
        {
            this.LayerList.Remove(layer);
            this.LayerListChanged = true;

            if (layer.IsGUILayer)
            {
                this.guiLayers.Remove(layer);
            }

            layer.RenderManager = null;
            return this;
        }

        /// <summary>
        /// Unlike RemoveLayer, this neither resets each layer's RenderManager nor disposes the
        /// layers.
        /// </summary>
        public RenderManager RemoveAllLayers()
        {
            this.LayerList.Clear();
            this.LayerListChanged = true;
            this.guiLayers.Clear();
            return this;
        }

        /// <summary>
        /// A drawable of none of the three kinds is not stored but still receives the graphics
        /// device.
        /// </summary>
        internal void AddDrawable(Drawable drawable)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("RenderManager");
            }

            if (drawable == null)
            {
                throw new ArgumentNullException("drawable");
            }

            if (drawable is DrawableGUI)
            {
                this.DrawablesGUI.Add(drawable as DrawableGUI);
            }
            else
            {
                if (drawable is Drawable2D)
                {
                    this.Drawables2D.Add(drawable as Drawable2D);
                }
                else if (drawable is Drawable3D)
                {
                    this.Drawables3D.Add(drawable as Drawable3D);
                }
            }

            drawable.SetGraphicsDevice(this.GraphicsDevice);
        }

        /// <summary>
        /// Removing a drawable that was never added has no effect.
        /// </summary>
        internal void RemoveDrawable(Drawable drawable)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("RenderManager");
            }

            if (drawable == null)
            {
                throw new ArgumentNullException("drawable");
            }

            if (drawable is DrawableGUI)
            {
                this.DrawablesGUI.Remove(drawable as DrawableGUI);
            }
            else
            {
                if (drawable is Drawable2D)
                {
                    this.Drawables2D.Remove(drawable as Drawable2D);
                }
                else if (drawable is Drawable3D)
                {
                    this.Drawables3D.Remove(drawable as Drawable3D);
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer path only marks the instance as disposed. It does not touch the layers or
        /// the event subscriptions.
        /// </summary>
        ~RenderManager()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Builds the 2D projection and installs physics debug drawers bound to this manager. Until
        /// this runs, ScreenViewProjection has not been computed.
        /// </summary>
        protected override void Initialize()
        {
            this.RefreshProjection2DMatrix();

            this.Scene.PhysicsManager.PhysicSimulation2D.SetDebugDraw(new PhysicsDebugDraw2D(this));
            this.Scene.PhysicsManager.Simulation3D.SetDebugDraw(new PhysicsDebugDraw3D(this));
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Only layers still registered are disposed here. Layers removed earlier with
                    // RemoveLayer or RemoveAllLayers are not.
                    for (int i = 0; i < this.LayerList.Count; i++)
                    {
                        RenderLayer layer = this.LayerList[i];
                        layer.Dispose();
                    }

                    // Unsubscribing from the platform-wide event stops the platform from keeping
                    // this manager alive and calling into it after disposal.
                    WaveServices.Platform.OnScreenSizeChanged -= this.OnScreenSizeChanged;
                    this.Scene.VirtualScreenManager.OnRefresh -= this.OnVirtualScreenRefreshed;
                }

                // Indicate that the instance has been disposed.
                this.disposed = true;
            }
        }

        private void OnVirtualScreenRefreshed(object sender, VirtualScreenManager e)
        {
            this.RefreshProjection2DMatrix();
        }

        private void OnScreenSizeChanged(object sender, SizeEventArgs e)
        {
            this.RefreshProjection2DMatrix();
        }

        private void RefreshProjection2DMatrix()
        {
            if (this.refreshingProjection)
            {
                return;
            }

            this.refreshingProjection = true;

            float left, top, right, bottom, nearPlane, farPlane;

            nearPlane = 1000f;
            farPlane = -1000f;

            VirtualScreenManager virtualScreenManager = this.Scene.VirtualScreenManager;
            // The virtual screen is refreshed first so that its edges are current before they are
            // read.
            virtualScreenManager.Refresh();

            // For example, with the virtual screen disabled and a 1280x720 screen, the edges are
            // left 0, top 0, right 1280 and bottom 720.
            if (virtualScreenManager.Enabled)
            {
                left = virtualScreenManager.LeftEdge;
                top = virtualScreenManager.TopEdge;
                right = virtualScreenManager.RightEdge;
                bottom = virtualScreenManager.BottomEdge;
            }
            else
            {
                left = 0;
                top = 0;
                right = this.platform.ScreenWidth;
                bottom = this.platform.ScreenHeight;
            }

            // Passing bottom 720 as the bottom edge and top 0 as the top edge maps y = 0 to the
            // top of the view, so y grows downward on the screen.
            Matrix.CreateOrthographicOffCenter(left, right, bottom, top, nearPlane, farPlane, out this.projectionTransform2D);

            // On DirectX the render target projection is the same matrix. On other adapters top
            // and bottom are swapped, which flips the image vertically when drawing into render
            // targets.
            if (WaveServices.Platform.AdapterType == AdapterType.DirectX)
            {
                this.projectionTransform2DRenderTarget = this.projectionTransform2D;
            }
            else
            {
                Matrix.CreateOrthographicOffCenter(left, right, top, bottom, nearPlane, farPlane, out this.projectionTransform2DRenderTarget);
            }

            // Cleared at the end so that later size or virtual screen events can rebuild the
            // matrix again.
            this.refreshingProjection = false;
        }

        private int CameraSortMethod(Camera c1, Camera c2)
        {
            return c1.CameraOrder.CompareTo(c2.CameraOrder);
        }

        /// <summary>
        /// Forwards a copy of world to the ref overload.
        /// </summary>
        public void DrawMesh(Mesh mesh, Material material, Matrix world, bool isStaticEntity = false)
        {
            this.DrawMesh(mesh, material, ref world, isStaticEntity);
        }

        public void DrawMesh(Mesh mesh, Material material, ref Matrix world, bool isStaticEntity = false)
        {
            // Empty meshes, and materials that are null, are dropped silently before any layer
            // lookup.
            if (mesh.IndexBuffer == null || mesh.VertexBuffer == null || mesh.NumPrimitives == 0 || mesh.NumVertices == 0 || material == null)
            {
                return;
            }

            // LayerIndex is cached on the material and is only valid until layers are inserted or
            // removed; an insert shifts every later index, so the cache is recomputed whenever
            // LayerListChanged is set, the cache is unset (negative), or the cached index no longer
            // points at a layer with the material's LayerId.
            if (this.LayerListChanged || material.LayerIndex < 0 || material.LayerIndex >= this.LayerList.Count || this.LayerList[material.LayerIndex].Id != material.LayerId)
            {
                material.LayerIndex = this.FindLayerIndex(material.LayerId);
            }

            // If the material's LayerId is not registered, FindLayerIndex stores -1 and the mesh
            // is dropped. Because -1 fails the cache check, the search runs again on every later
            // call.
            if (material.LayerIndex < 0 || material.LayerIndex >= this.LayerList.Count)
            {
                return;
            }

            RenderLayer layer = this.LayerList[material.LayerIndex];
            layer.DrawMesh(mesh, material, ref world, isStaticEntity);
        }
    }
}
