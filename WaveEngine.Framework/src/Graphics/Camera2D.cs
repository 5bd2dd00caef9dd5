/*
 * Camera2D builds the view and projection for 2D rendering from the entity's Transform2D and a
 * virtual screen manager. Initialize binds the virtual screen (the custom one, else the scene's),
 * calls RefreshDimensions, and subscribes to the transform's orientation and scale events.
 * RefreshDimensions turns the virtual screen edges, the platform screen or the render target into
 * width, height, viewport sizes and a pixel viewport. The orientation and scale handlers copy
 * rotation and scale into the up vector and zoom and set dirty flags, so RefreshView and
 * RefreshProjection rebuild the matrices. A field of view above a small threshold switches from
 * orthographic to off-center perspective, and after a refresh the active 2D camera repositions
 * screen-anchored transforms.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Services;
using Rectangle = WaveEngine.Common.Math.Rectangle;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// A camera for a 2D game. Depending of the fieldOfView, can be orthographic or perspective.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public class Camera2D : Camera
    {
        /// <summary>
        /// Copied from the transform's scale in OnScaleChanged; it multiplies the orthographic
        /// width and height and the perspective frustum extents and view offset.
        /// </summary>
        [DataMember]
        private Vector2 zoom;

        /// <summary>
        /// Negated transform rotation in radians, from which OnOrientationChanged derives the up
        /// vector.
        /// </summary>
        [DataMember]
        private float rotation;

        /// <summary>
        /// 0.2 degrees in radians (about 0.0035); HasPerspective compares fieldOfView against it.
        /// </summary>
        private readonly float perspectiveThreshold = MathHelper.ToRadians(0.2f);

        /// <summary>
        /// Re-entrancy guard for RefreshDimensions, which refreshes the custom virtual screen and
        /// may be called back through OnVirtualScreenRefresh; a nested call returns at once.
        /// </summary>
        private bool refreshing;

        /// <summary>
        /// Normalized point used in perspective mode to offset the eye in RefreshView and to split
        /// the frustum in RefreshProjection; with (0.5, 0.5) the view offsets are zero.
        /// </summary>
        [DataMember]
        private Vector2 vanishingPoint;

        /// <summary>
        /// Serialized manager that, when not null, takes precedence over the scene's
        /// VirtualScreenManager.
        /// </summary>
        [DataMember]
        private VirtualScreenManager customVirtualScreen;
        /// <summary>
        /// The manager actually in effect and subscribed to; kept in sync by
        /// UpdateUsedVirtualScreen and null when neither a custom nor a scene manager exists.
        /// </summary>
        private VirtualScreenManager usedVirtualScreen;

        /// <summary>
        /// Eye distance from the z = 0 plane in perspective mode, computed by RefreshDistance and
        /// used for the eye position and near/far planes.
        /// </summary>
        [DataMember]
        private float distance;

        /// <summary>
        /// Filled in through the RequiredComponent attribute; source of rotation and scale, and
        /// target of the position writes in InternalCenterScreen and RefreshDistance.
        /// </summary>
        [RequiredComponent]
        private Transform2D transform2D;

        /// <summary>
        /// Set for the duration of RefreshDimensions so UpdateAnchors, also reached from
        /// RefreshProjection, skips anchors while the dimensions are half updated.
        /// </summary>
        private bool pendingUpdateAnchor;

        /// <summary>
        /// When true, RefreshDimensions returns immediately, so width, height and viewports keep
        /// their previous values even when the virtual screen refreshes.
        /// </summary>
        [DontRenderProperty]
        public bool IgnoreVirtualScreenRefresh;

        /// <summary>
        /// Remembers a CenterScreen call made before initialization; Initialize applies it after
        /// RefreshDimensions has set the dimensions.
        /// </summary>
        private bool pendingCenterScreen;

        /// <summary>
        /// Gets the Transform2D
        /// </summary>
        [DontRenderProperty]
        public Transform2D Transform
        {
            get
            {
                return this.transform2D;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has perspective or not
        /// </summary>
        public bool HasPerspective
        {
            get
            {
                // Default fieldOfView 0 gives false (orthographic); a value such as 0.5 radians
                // gives true (perspective).
                return this.fieldOfView > this.perspectiveThreshold;
            }
        }

        /// <summary>
        /// Gets the used VirtualScreenManager
        /// </summary>
        public VirtualScreenManager UsedVirtualScreen
        {
            get
            {
                return this.usedVirtualScreen;
            }
        }

        /// <summary>
        /// Gets or sets the Vanishing Point
        /// </summary>
        public Vector2 VanishingPoint
        {
            get
            {
                return this.vanishingPoint;
            }

            set
            {
                // The vanishing point feeds both the view offset and the projection extents, so
                // all three matrices are flagged.
                this.vanishingPoint = value;
                this.dirtyView = true;
                this.dirtyProjection = true;
                this.dirtyViewProjection = true;
            }
        }

        /// <summary>
        /// Gets or sets the custom virtual screen.
        /// </summary>
        /// <value>
        /// The custom virtual screen.
        /// </value>
        [RenderPropertyAsObject(RenderPosition = RenderPosition.Last)]
        public VirtualScreenManager CustomVirtualScreen
        {
            get
            {
                return this.customVirtualScreen;
            }

            set
            {
                // Assigning the same manager again neither rebinds nor raises the event.
                if (this.customVirtualScreen != value)
                {
                    this.customVirtualScreen = value;
                    // Rebinding happens before the event fires, so handlers already see the new
                    // UsedVirtualScreen.
                    this.UpdateUsedVirtualScreen();

                    if (this.CustomVirtualScreenChanged != null)
                    {
                        this.CustomVirtualScreenChanged(this, value);
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when [custom virtual screen changed].
        /// </summary>
        public event EventHandler<VirtualScreenManager> CustomVirtualScreenChanged;

        /// <summary>
        /// Updates the custom virtual screen.
        /// </summary>
        private void UpdateUsedVirtualScreen()
        {
            // The previous manager is kept so its OnRefresh subscription can be moved to the new
            // one.
            VirtualScreenManager previousScreen = this.usedVirtualScreen;

            // Precedence: custom manager, then the owner scene's manager, then null when there is
            // no owner or scene.
            if (this.customVirtualScreen != null)
            {
                this.usedVirtualScreen = this.customVirtualScreen;
            }
            else if (this.Owner != null && this.Owner.Scene != null)
            {
                this.usedVirtualScreen = this.Owner.Scene.VirtualScreenManager;
            }
            else
            {
                this.usedVirtualScreen = null;
            }

            // Handlers move only on a real change, so calling this repeatedly never subscribes
            // twice to the same manager.
            if (this.usedVirtualScreen != previousScreen)
            {
                if (previousScreen != null)
                {
                    previousScreen.OnRefresh -= this.OnVirtualScreenRefresh;
                }

                if (this.usedVirtualScreen != null)
                {
                    this.usedVirtualScreen.OnRefresh += this.OnVirtualScreenRefresh;
                }
            }
        }

        /// <summary>
        /// Called when [virtual screen refresh].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The refreshed virtual screen manager.</param>
        private void OnVirtualScreenRefresh(object sender, VirtualScreenManager e)
        {
            // Any refresh of the used manager recomputes the camera dimensions.
            this.RefreshDimensions();
        }

        #region Initialize and default values

        /// <summary>
        /// <see cref="WaveEngine.Framework.Graphics.Component.DefaultValues"/>
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();

            // Width and height stay zero until RefreshDimensions; fieldOfView 0 selects
            // orthographic, and near -1000 / far 1000 give a depth range on both sides of the
            // camera.
            this.width = .0f;
            this.height = .0f;
            this.fieldOfView = 0;
            this.nearPlane = -1000;
            this.farPlane = 1000;
            this.zoom = Vector2.One;
            this.rotation = 0;
            this.upVector = new Vector3(0, 1, 0);
            this.vanishingPoint = Vector2.Center;
        }

        /// <summary>
        /// <see cref="WaveEngine.Framework.Component.Initialize"/>
        /// </summary>
        protected override void Initialize()
        {
            // Bound before RefreshDimensions, which reads UsedVirtualScreen to choose its edges.
            this.UpdateUsedVirtualScreen();
            base.Initialize();

            // -1 marks an unset aspect ratio that has to be computed.
            if (this.aspectRatio == -1)
            {
                this.RefreshAspectRatio();
            }

            this.boundingFrustum = new BoundingFrustum(Matrix.Identity);

            this.RefreshDimensions();

            // Applies a CenterScreen call made before initialization, now that dimensions are
            // known.
            if (this.pendingCenterScreen)
            {
                this.InternalCenterScreen();
            }

            // Calling the handlers once seeds rotation, up vector and zoom from the current
            // transform before the subscriptions take over.
            this.OnOrientationChanged(this, null);
            this.OnScaleChanged(this, null);

            this.Transform.OrientationChanged += this.OnOrientationChanged;
            this.Transform.ScaleChanged += this.OnScaleChanged;
        }
        #endregion

        #region Render
        /// <summary>
        /// p <see cref="WaveEngine.Framework.Graphics.RenderManager.Render"/>
        /// </summary>
        /// <param name="gameTime">gameTime</param>
        protected internal override void Render(TimeSpan gameTime)
        {
            // Draws each registered 2D drawable whose visibility check passes for this camera, in
            // list order.
            for (int i = 0; i < this.RenderManager.Drawables2D.Count; i++)
            {
                Drawable2D cmp = this.RenderManager.Drawables2D[i];

                if (cmp.CheckVisibility(this))
                {
                    cmp.BaseDraw(gameTime);
                }
            }
        }
        #endregion

        /// <summary>
        /// Centers the screen.
        /// </summary>
        public void CenterScreen()
        {
            // Before initialization the dimensions and virtual screen are not ready, so the
            // request is deferred.
            if (this.isInitialized)
            {
                this.InternalCenterScreen();
            }
            else
            {
                this.pendingCenterScreen = true;
            }
        }

        /// <summary>
        /// Internals the center screen.
        /// </summary>
        private void InternalCenterScreen()
        {
            // Refreshed first so width and height are current in the fallback branch.
            this.RefreshDimensions();

            Vector3 translate;

            VirtualScreenManager virtualScreenManager = this.UsedVirtualScreen;
            if (virtualScreenManager != null)
            {
                // Centers on the virtual resolution, e.g. 1280 x 720 gives (640, 360, -10).
                translate.X = virtualScreenManager.VirtualWidth * .5f;
                translate.Y = virtualScreenManager.VirtualHeight * .5f;
                translate.Z = -10;
            }
            else
            {
                // Without a manager the refreshed camera width and height are used instead.
                translate = new Vector3(this.width * .5f, this.height * .5f, -10);
            }

            Transform3D transform3D = this.Transform ?? this.Owner.FindComponent<Transform2D>(true);
            // The position is also stored in cachedPosition.
            transform3D.Position = this.cachedPosition = translate;
        }

        /// <summary>
        /// Method called when orientation of transform has been changed
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void OnOrientationChanged(object sender, EventArgs e)
        {
            // Up vector is (sin r, cos r) for r = -transform rotation; rotation 0 gives (0, 1), a
            // transform rotation of π/2 gives r = -π/2 and up (-1, 0).
            this.rotation = -this.transform2D.Rotation;
            this.upVector.X = (float)Math.Sin(this.rotation);
            this.upVector.Y = (float)Math.Cos(this.rotation);

            // Rotation changes only the view, so the projection is not flagged here.
            this.dirtyView = true;
            this.dirtyViewProjection = true;
        }

        /// <summary>
        /// Method called when scale of transform has been changed
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void OnScaleChanged(object sender, EventArgs e)
        {
            // Zoom affects the perspective view offset as well as the projection, so all three
            // flags are set.
            this.zoom = this.transform2D.Scale;

            this.dirtyView = true;
            this.dirtyProjection = true;
            this.dirtyViewProjection = true;
        }

        #region Refresh
        /// <summary>
        /// <see cref="WaveEngine.Framework.Graphics.Camera.RefreshDimensions"/>
        /// </summary>
        protected override void RefreshDimensions()
        {
            // Nested calls, e.g. from a virtual screen refresh raised during this method, return
            // here.
            if (this.refreshing)
            {
                return;
            }

            if (this.IgnoreVirtualScreenRefresh)
            {
                return;
            }

            this.refreshing = true;
            // Blocks UpdateAnchors until the method finishes and clears the flag.
            this.pendingUpdateAnchor = true;

            // The custom manager is refreshed first so its edges match the current screen.
            if (this.customVirtualScreen != null)
            {
                this.customVirtualScreen.Refresh();
            }

            VirtualScreenManager manager = this.UsedVirtualScreen;

            this.dirtyProjection = true;

            Platform platform = WaveServices.Platform;

            float left;
            float top;
            float right;
            float bottom;

            // Previous sizes are used in the no-manager branch to shift the camera by half the
            // size change.
            float previousViewportWidth = this.viewportWidth;
            float previousViewportHeight = this.viewportHeight;

            // With an enabled manager the edges come from the virtual screen and the viewport
            // sizes from real pixels.
            if (manager != null && manager.Enabled)
            {
                if (this.renderTarget == null)
                {
                    left = manager.LeftEdge;
                    top = manager.TopEdge;
                    right = manager.RightEdge;
                    bottom = manager.BottomEdge;

                    // Pixel size is screen size times the normalized viewport fraction, e.g. 1920
                    // x 0.5 = 960.
                    this.viewportWidth = platform.ScreenWidth * this.viewport.Width;
                    this.viewportHeight = platform.ScreenHeight * this.viewport.Height;
                }
                else
                {
                    float virtualWidth;
                    float virtualHeight;
                    float backBufferWidth;
                    float backBufferHeight;

                    // For a render target the manager computes the edges for the target's size
                    // instead of the screen's.
                    manager.GetVirtualScreenManagerProperties(this.renderTarget.Width, this.renderTarget.Height, out virtualWidth, out virtualHeight, out backBufferWidth, out backBufferHeight, out left, out right, out top, out bottom);

                    this.viewportWidth = this.renderTarget.Width * this.viewport.Width;
                    this.viewportHeight = this.renderTarget.Height * this.viewport.Height;
                }
            }
            else
            {
                // Without an enabled manager the camera works in pixels from (0, 0) to the screen
                // or render target size.
                left = .0f;
                top = .0f;

                if (this.RenderTarget == null)
                {
                    right = platform.ScreenWidth;
                    bottom = platform.ScreenHeight;
                }
                else
                {
                    right = this.RenderTarget.Width;
                    bottom = this.RenderTarget.Height;
                }

                this.viewportWidth = right;
                this.viewportHeight = bottom;

                if (this.Transform != null)
                {
                    Vector3 originalPosition = this.Position;
                    // Keeps the view centered across resizes, e.g. width 800 to 1000 moves X by
                    // +100.
                    originalPosition.X += (this.viewportWidth - previousViewportWidth) / 2.0f;
                    originalPosition.Y += (this.viewportHeight - previousViewportHeight) / 2.0f;
                    this.Transform.Transform3D.Position = originalPosition;
                }
            }

            // World extent is the edge span times the viewport fraction, e.g. edges 0 to 1280 with
            // Width 0.5 give 640.
            this.width = (right - left) * this.viewport.Width;
            this.height = (bottom - top) * this.viewport.Height;

            // Pixels per world unit on each axis, e.g. 960 / 640 = 1.5.
            this.viewportFactor.X = this.viewportWidth / this.width;
            this.viewportFactor.Y = this.viewportHeight / this.height;

            this.dirtyView = this.dirtyProjection = this.dirtyViewProjection = true;

            // Pixel viewport on the screen, or on the render target when one is set.
            if (this.renderTarget == null)
            {
                this.screenViewport = new Viewport(
                        this.viewport.X * platform.ScreenWidth,
                        this.viewport.Y * platform.ScreenHeight,
                        platform.ScreenWidth * this.viewport.Width,
                        platform.ScreenHeight * this.viewport.Height);
            }
            else
            {
                this.screenViewport = new Viewport(
                        this.viewport.X * this.renderTarget.Width,
                        this.viewport.Y * this.renderTarget.Height,
                        this.renderTarget.Width * this.viewport.Width,
                        this.renderTarget.Height * this.viewport.Height);
            }

            // Flags are cleared before UpdateAnchors so it actually repositions anchors.
            this.pendingUpdateAnchor = false;
            this.refreshing = false;
            this.UpdateAnchors();
        }

        /// <summary>
        /// Updates the anchors.
        /// </summary>
        private void UpdateAnchors()
        {
            if (this.pendingUpdateAnchor)
            {
                // Wait...
                return;
            }

            // Only the active 2D camera drives anchors, so secondary cameras do not move them.
            if (this.RenderManager != null && this.RenderManager.ActiveCamera2D == this)
            {
                // Update the anchors
                foreach (Transform2D transform2D in this.EntityManager.AnchorList)
                {
                    // Only transforms in Screen mode are recomputed from this camera.
                    if (transform2D.TranformMode == Transform2D.TransformMode.Screen)
                    {
                        transform2D.UpdateScreenPosition(this);
                    }
                }
            }
        }

        /// <summary>
        /// <see cref="WaveEngine.Graphics.Camera.RefreshView"/>
        /// </summary>
        protected override void RefreshView()
        {
            // Distance depends on height and field of view, so it is recomputed when view or
            // projection is dirty.
            if (this.dirtyView || this.dirtyProjection)
            {
                this.RefreshDistance();
            }

            // Orthographic: eye at z = -1 looking toward z = 0 above the camera position, with the
            // up vector negated.
            if (!this.HasPerspective)
            {
                // in 2D always looking to front
                // http://wiki.blitzbasic.com/Image:cameralookat.jpg
                this.view = Matrix.CreateLookAt(
                    new Vector3(this.Position.X, this.Position.Y, -1f),
                    new Vector3(this.Position.X, this.Position.Y, 0f),
                    -this.UpVector);
            }
            else
            {
                Vector2 cameraPos = this.Transform.Position;

                // Eye is shifted by the vanishing point; with width 1280, X 0.5 gives no shift, X
                // 0 gives cameraPos.X - 640 × zoom.
                float x = cameraPos.X - (this.width * (.5f - this.vanishingPoint.X) * this.zoom.X);
                float y = cameraPos.Y - (this.height * (.5f - this.vanishingPoint.Y) * this.zoom.Y);

                // Eye sits at -distance so the z = 0 plane fills the frustum at this distance.
                this.view = Matrix.CreateLookAt(
                    new Vector3(x, y, -this.distance),
                    new Vector3(x, y, 0f),
                    -this.upVector);
            }

            // RefreshDistance may have changed the distance used by the projection, so it is
            // flagged again.
            this.dirtyProjection = true;
        }

        /// <summary>
        /// <see cref="WaveEngine.Graphics.Camera.RefreshProjection"/>
        /// </summary>
        protected override void RefreshProjection()
        {
            if (!this.HasPerspective)
            {
                // Orthographic volume is the camera extent times zoom, with the near and far
                // planes from DefaultValues.
                Matrix.CreateOrthographic(this.width * this.zoom.X, this.height * this.zoom.Y, this.nearPlane, this.farPlane, out this.projection);
                this.projectionRenderTarget = this.projection;

                // On adapters other than XNA_DirectX the render-target projection has M22 negated,
                // flipping Y relative to the screen projection.
                if (Camera.platformService.AdapterType != AdapterType.XNA_DirectX)
                {
                    this.projectionRenderTarget.M22 = -this.projectionRenderTarget.M22;
                }
            }
            else
            {
                // halfWidth and halfHeight at near plane
                if (this.dirtyView || this.dirtyProjection)
                {
                    // Distance must be current because near, far and extents all derive from it.
                    this.RefreshDistance();
                }

                // Planes are offset by the eye distance, and near is clamped to at least 0.1;
                // distance 623.5 with near -1000 gives max(0.1, -376.5) = 0.1, far 1623.5.
                float near = Math.Max(0.1f, this.distance + this.nearPlane);
                float far = this.distance + this.farPlane;
                // By similar triangles, this ratio scales extents measured at z = 0 down to the
                // near plane.
                float inverseDist = near / this.distance;
                // Left is -width × X and right is width × (1 - X); with X 0.5 and width 1280 that
                // is -640 and 640 before scaling, so the vanishing point splits the frustum.
                Vector3 far3d = new Vector3(this.width * -this.vanishingPoint.X * inverseDist * this.zoom.X, this.height * this.vanishingPoint.Y * inverseDist * this.zoom.Y, near);
                Vector3 near3d = new Vector3(this.width * (1 - this.vanishingPoint.X) * inverseDist * this.zoom.X, this.height * (-1 + this.vanishingPoint.Y) * inverseDist * this.zoom.Y, near);
                Matrix.CreatePerspectiveOffCenter(far3d.X, near3d.X, near3d.Y, far3d.Y, near, far, out this.projection);

                // On XNA_DirectX the render-target projection equals the screen one; elsewhere the
                // vertical bounds are swapped.
                if (Camera.platformService.AdapterType == AdapterType.XNA_DirectX)
                {
                    this.projectionRenderTarget = this.projection;
                }
                else
                {
                    Matrix.CreatePerspectiveOffCenter(far3d.X, near3d.X, far3d.Y, near3d.Y, near, far, out this.projectionRenderTarget);
                }
            }

            // Anchors depend on the new projection; UpdateAnchors skips them while a dimension
            // refresh is in progress.
            this.UpdateAnchors();
        }

        /// <summary>
        /// Indicates if this camera allows this type of layer. Override it for create different behaviours.
        /// </summary>
        /// <param name="deferredPass">The type of deferred pass.</param>
        /// <param name="layer">The render layer</param>
        /// <returns>
        /// A value indicating wether this layer is allowed.
        /// </returns>
        protected override bool AllowLayer(DeferredLightingPass deferredPass, RenderLayer layer)
        {
            // Rejects only forward-pass layers whose blend state is Additive; every other pass and
            // layer is allowed.
            return deferredPass != DeferredLightingPass.ForwardPass || layer.RenderState.BlendState != BlendStates.Additive;
        }

        /// <summary>
        /// <see cref="WaveEngine.Graphics.Camera.Unproject(ref Vector2,out Vector2)"/>
        /// </summary>
        public void Unproject(ref Vector2 source, out Vector2 result)
        {
            // Lifts the point to z = 0, unprojects with the base camera and drops Z from the
            // result.
            Vector3 source3d = source.ToVector3(0f);
            Vector3 res;
            base.Unproject(ref source3d, out res);
            result = res.ToVector2();
        }

        /// <summary>
        /// Refreshes the distance to screen.
        /// </summary>
        private void RefreshDistance()
        {
            if (this.HasPerspective)
            {
                // Distance = (height / 2) / tan(fov / 2); height 720 and fov π/3 give 360 / 0.577
                // ≈ 623.5, and that value is written into the transform's Z.
                this.distance = (float)((this.height * 0.5f) / Math.Tan(this.fieldOfView * 0.5f));
                Vector3 translationMove = this.Transform.Transform3D.Position;
                translationMove.Z = this.distance;
                this.Transform.Transform3D.Position = translationMove;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Handles the disposing logic.
        /// </summary>
        /// <param name="disposing">The disposing flag.</param>
        protected override void Dispose(bool disposing)
        {
            // The transform and virtual screen subscriptions are removed so those objects stop
            // calling back into the disposed camera.
            base.Dispose(disposing);

            if (this.Transform != null)
            {
                this.Transform.OrientationChanged -= this.OnOrientationChanged;
                this.Transform.ScaleChanged -= this.OnScaleChanged;
            }

            if (this.usedVirtualScreen != null)
            {
                this.usedVirtualScreen.OnRefresh -= this.OnVirtualScreenRefresh;
            }
        }

        /// <summary>
        /// Deletes the dependencies.
        /// </summary>
        protected internal override void DeleteDependencies()
        {
            base.DeleteDependencies();
        }
        #endregion
    }
}
