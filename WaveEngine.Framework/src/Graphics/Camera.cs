namespace WaveEngine.Framework.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using WaveEngine.Common;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Helpers;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework.Managers;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// Base class for Cameras
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public abstract partial class Camera : Component, IDisposable
    {
        /// <summary>
        /// The instances
        /// </summary>
        private static int instances;

        /// <summary>
        /// The bounding frustum
        /// </summary>
        protected BoundingFrustum boundingFrustum;

        /// <summary>
        /// The viewport
        /// </summary>
        protected Viewport viewport;

        /// <summary>
        /// The screen viewport
        /// </summary>
        protected Viewport screenViewport;

        /// <summary>
        /// The view
        /// </summary>
        protected Matrix view;

        /// <summary>
        /// The projection
        /// </summary>
        protected Matrix projection;

        /// <summary>
        /// The custom projection
        /// </summary>
        protected Matrix? customProjection;

        /// <summary>
        /// The projection for rendering on render target
        /// Some platform required inverted viewport.
        /// </summary>
        protected Matrix projectionRenderTarget;

        /// <summary>
        /// The view projection
        /// </summary>
        protected Matrix viewProjection;

        /// <summary>
        /// The view projection for rendering on render target
        /// Some platform required inverted viewport.
        /// </summary>
        protected Matrix viewProjectionRenderTarget;

        /// <summary>
        /// The view projection inverse
        /// </summary>
        protected Matrix viewProjectionInverse;

        /// <summary>
        /// The view projection inverse for rendering on render target
        /// Some platform required inverted viewport.
        /// </summary>
        protected Matrix viewProjectionInverseRenderTarget;

        /// <summary>
        /// The cached position
        /// </summary>
        protected Vector3 cachedPosition;

        /// <summary>
        /// The up vector
        /// </summary>
        protected Vector3 upVector;

        /// <summary>
        /// The field of view
        /// </summary>
        protected float fieldOfView;

        /// <summary>
        /// The aspect ratio
        /// </summary>
        protected float aspectRatio;

        /// <summary>
        /// The far plane
        /// </summary>
        protected float farPlane;

        /// <summary>
        /// The near plane
        /// </summary>
        protected float nearPlane;

        /// <summary>
        /// The width
        /// </summary>
        protected float width;

        /// <summary>
        /// The height
        /// </summary>
        protected float height;

        /// <summary>
        /// The viewport width
        /// </summary>
        protected float viewportWidth;

        /// <summary>
        /// The viewport height
        /// </summary>
        protected float viewportHeight;

        /// <summary>
        /// The viewport factor
        /// </summary>
        protected Vector2 viewportFactor;

        /// <summary>
        /// The viewport minimum z
        /// </summary>
        protected float minZ;

        /// <summary>
        /// The viewport maximum z
        /// </summary>
        protected float maxZ;

        /// <summary>
        /// The dirty position
        /// </summary>
        protected bool dirtyPosition;

        /// <summary>
        /// The dirty projection
        /// </summary>
        protected bool dirtyProjection;

        /// <summary>
        /// The dirty view
        /// </summary>
        protected bool dirtyView;

        /// <summary>
        /// The dirty view projection
        /// </summary>
        protected bool dirtyViewProjection;

        /// <summary>
        /// The platform service
        /// </summary>
        protected static Platform platformService;

        /// <summary>
        /// The disposed
        /// </summary>
        protected bool disposed;

        /// <summary>
        /// The layer identifier mask
        /// </summary>
        private int[] layerIdMask;

        /// <summary>
        /// True if the camera affects rendering.
        /// </summary>
        private bool isActive;

        /// <summary>
        /// The depth range of the camera
        /// </summary>
        [DataMember]
        public DepthRange DepthRange;

        /// <summary>
        /// Required Component. This component don't need to be configurated.
        /// </summary>
        [RequiredComponent(false)]
        internal Transform3D Transform3D;

        /// <summary>
        /// The render target
        /// </summary>
        protected RenderTarget renderTarget;

        /// <summary>
        /// The clear flags
        /// </summary>
        protected ClearFlags clearFlags;

        /// <summary>
        /// The clear depth
        /// </summary>
        protected float clearDepth;

        /// <summary>
        /// The clear stencil
        /// </summary>
        protected byte clearStencil;

        /// <summary>
        /// The background color
        /// </summary>
        protected Color backgroundColor;

        /// <summary>
        /// Gets or sets a value calculate if frustum culling is enabled.
        /// </summary>
        [DataMember]
        public bool FrustumCullingEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a a bool value that indicates the default value to use in the LayerMask for a given Id.
        /// </summary>
        [DataMember]
        public bool LayerMaskDefaultValue
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the transform.
        /// </summary>
        /// <value>
        /// The transform.
        /// </value>
        public Transform3D Transform
        {
            get
            {
                return this.Transform3D;
            }
        }

        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        [DontRenderProperty]
        public Vector3 Position
        {
            get
            {
                if (this.dirtyPosition)
                {
                    // The position is reread from the transform whenever the dirty flag is set.
                    // This getter does not reset the flag, so each read while dirty queries the
                    // transform again. With no transform, the position is the origin.
                    this.cachedPosition = this.Transform != null ? this.Transform.Position : Vector3.Zero;
                }

                return this.cachedPosition;
            }
        }

        /// <summary>
        /// Gets or sets Up vector; 
        /// Up determines in which directions will be upside of the Camera because you can rotate it.
        /// </summary>
        [DataMember]
        public Vector3 UpVector
        {
            get
            {
                return this.upVector;
            }

            set
            {
                this.upVector = value;
                this.dirtyView = true;
                this.dirtyViewProjection = true;
            }
        }

        /// <summary>
        /// Gets or sets le camera order, allows you to determine the rendering order of the active cameras.
        /// </summary>
        [DataMember]
        public float CameraOrder
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Camera" /> is active.
        /// If it is active the rendering takes place.
        /// </summary>
        /// <value>
        /// <c>true</c> if is enabled; otherwise, <c>false</c>.
        /// </value>
        [DontRenderProperty]
        [DataMember]
        public bool IsActive
        {
            get
            {
                return this.isActive;
            }

            set
            {
                // A mask is rebuilt only on a false-to-true transition. Nulling LayerBoolMask
                // makes the next BaseRender call RefreshLayerMask.
                if (value && !this.isActive)
                {
                    this.LayerBoolMask = null;
                }

                this.isActive = value;
            }
        }

        /// <summary>
        /// Gets the bounding frustum.
        /// Frustum is the infinita pyramid which represents the field of view of the 
        /// Camera in the scene you can only see what is included into the frustum. 
        /// All the rest is not visible for the camera.
        /// </summary>
        /// <value>
        /// The bounding frustum.
        /// </value>
        [DontRenderProperty]
        public BoundingFrustum BoundingFrustum
        {
            get
            {
                if (this.dirtyViewProjection)
                {
                    // The frustum is built inside RefreshViewProjection, so it shares that
                    // method's dirty flag.
                    this.RefreshViewProjection();
                    this.dirtyViewProjection = false;
                }

                return this.boundingFrustum;
            }
        }

        /// <summary>
        /// Gets the projection matrix.
        /// Projection matrix allows us to think about the 3D coordinates of our scene on a 2D space like the screen; 
        /// it allows you to convert from one coordinate space to another.
        /// </summary>
        /// <value>
        /// The projection matrix.
        /// </value>
        [DontRenderProperty]
        public Matrix Projection
        {
            get
            {
                // A custom projection bypasses RefreshProjection and its dirty flag completely.
                if (this.customProjection == null)
                {
                    if (this.dirtyProjection)
                    {
                        RefreshProjection();
                        this.dirtyProjection = false;
                        // A new projection invalidates the combined matrix, which is rebuilt on
                        // its next read.
                        this.dirtyViewProjection = true;
                    }

                    return this.projection;
                }
                else
                {
                    return this.customProjection.Value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the custom projection matrix.
        /// Projection matrix allows us to think about the 3D coordinates of our scene on a 2D space like the screen; 
        /// it allows you to convert from one coordinate space to another.
        /// </summary>
        /// <value>
        /// The custom projection matrix.
        /// </value>
        [DontRenderProperty]
        public Matrix? CustomProjection
        {
            get
            {
                return this.customProjection;
            }

            set
            {
                // Setting a value keeps the computed projection as it is. Only clearing to null
                // marks it for recomputation. Unlike SetCustomProjection, this setter leaves
                // projectionRenderTarget unchanged.
                if (value != null)
                {
                    this.customProjection = value;
                }
                else
                {
                    this.customProjection = null;
                    this.dirtyProjection = true;
                }

                this.dirtyViewProjection = true;
            }
        }

        /// <summary>
        /// Gets the view matrix.
        /// This matrix transforms vectors from world-space to view-space.
        /// </summary>
        /// <value>
        /// The view matrix.
        /// </value>
        [DontRenderProperty]
        public Matrix View
        {
            get
            {
                if (this.dirtyView)
                {
                    this.RefreshView();
                    this.dirtyView = false;
                }

                return this.view;
            }
        }

        /// <summary>
        /// Gets the view projection.
        /// This matrix transforms vectors from world-space to projection-space.
        /// </summary>
        /// <value>
        /// The view projection.
        /// </value>
        [DontRenderProperty]
        public Matrix ViewProjection
        {
            get
            {
                if (this.dirtyViewProjection)
                {
                    this.RefreshViewProjection();
                    this.dirtyViewProjection = false;
                }

                // When a render target is active, or when there is no RenderManager, the
                // render-target variant is returned. On non-DirectX adapters that variant has its
                // Y column negated.
                if (this.RenderManager != null && !this.RenderManager.GraphicsDevice.RenderTargets.RenderTargetActive)
                {
                    return this.viewProjection;
                }

                return this.viewProjectionRenderTarget;
            }
        }

        /// <summary>
        /// Gets the view projection.
        /// This matrix transforms vectors from world-space to projection-space
        /// but in an inverse way 
        /// (that it means we start to see developed projected coordinates going backwards).
        /// </summary>
        /// <value>
        /// The view projection inverse.
        /// </value>
        [DontRenderProperty]
        public Matrix ViewProjectionInverse
        {
            get
            {
                if (this.dirtyViewProjection)
                {
                    this.RefreshViewProjection();
                    this.dirtyViewProjection = false;
                }

                // This uses the same selection rule as ViewProjection: the screen inverse is
                // returned only when a RenderManager exists and no render target is active.
                if (this.RenderManager != null && !this.RenderManager.GraphicsDevice.RenderTargets.RenderTargetActive)
                {
                    return this.viewProjectionInverse;
                }

                return this.viewProjectionInverseRenderTarget;
            }
        }

        /// <summary>
        /// Gets or sets field of view.
        /// The field of view is the part of the world that is visible on the screen
        /// </summary>
        [RenderPropertyAsSlider(0.017f, 3.141f, 0.01f)]
        [DataMember]
        public virtual float FieldOfView
        {
            get
            {
                return this.fieldOfView;
            }

            set
            {
                this.fieldOfView = value;
                this.dirtyView = true;
                this.dirtyProjection = true;
                this.dirtyViewProjection = true;
            }
        }

        /// <summary>
        /// Gets or sets the far plane distance.
        /// The far clipping plane is the maximum distance from the Camera 
        /// that you will render polygons.
        /// </summary>
        /// <value>
        /// The far distance.
        /// </value>
        [DataMember]
        public virtual float FarPlane
        {
            get
            {
                return this.farPlane;
            }

            set
            {
                this.farPlane = value;
                this.dirtyProjection = true;
                this.dirtyViewProjection = true;
            }
        }

        /// <summary>
        /// Gets or sets the near plane distance.
        /// The near clipping plane is the minimum distance from the Camera 
        /// that you will render polygons.
        /// </summary>
        /// <value>
        /// The near distance.
        /// </value>
        [DataMember]
        public virtual float NearPlane
        {
            get
            {
                return this.nearPlane;
            }

            set
            {
                this.nearPlane = value;
                this.dirtyProjection = true;
                this.dirtyViewProjection = true;
            }
        }

        /// <summary>
        /// Gets or sets the render target.
        /// </summary>
        /// <value>The render target.</value>
        [DontRenderProperty]
        public virtual RenderTarget RenderTarget
        {
            get
            {
                return this.renderTarget;
            }

            set
            {
                this.renderTarget = value;
                // The aspect ratio depends on the target's size when a target is set, and on
                // width/height when it is not. It must therefore be refreshed before the
                // dimensions.
                this.RefreshAspectRatio();
                this.RefreshDimensions();
            }
        }

        /// <summary>
        /// Gets or sets the clear flags.
        /// </summary>
        /// <value>The clear flags.</value>
        [DataMember]
        public ClearFlags ClearFlags
        {
            get
            {
                return this.clearFlags;
            }

            set
            {
                this.clearFlags = value;
            }
        }

        /// <summary>
        /// Gets or sets the depth to clear the depth-stencil buffer.
        /// </summary>
        /// <value>The clear depth.</value>
        [DataMember]
        public float ClearDepth
        {
            get
            {
                return this.clearDepth;
            }

            set
            {
                this.clearDepth = value;
            }
        }

        /// <summary>
        /// Gets or sets the value to clear the stencil buffer.
        /// </summary>
        /// <value>The clear stencil.</value>
        [DataMember]
        public byte ClearStencil
        {
            get
            {
                return this.clearStencil;
            }

            set
            {
                this.clearStencil = value;
            }
        }

        /// <summary>
        /// Gets or sets the background color of the 3D world
        /// </summary>
        /// <value>The color of the background.</value>
        [DataMember]
        public Color BackgroundColor
        {
            get
            {
                return this.backgroundColor;
            }

            set
            {
                this.backgroundColor = value;
            }
        }

        /// <summary>
        /// Gets the next temporal render target element
        /// </summary>
        /// <value>The temporal render target.</value>
        private int TempRTIndex
        {
            get
            {
                // The post-increment makes reads return 0, 1, 0, 1, and so on.
                return this.tempRTindex++ % 2;
            }
        }

        /// <summary>
        /// Gets a dictionary with the render layers that are rendered by this camera
        /// </summary>
        /// <value>
        /// The layer mask.
        /// </value>
        [DontRenderProperty]
        public IDictionary<int, bool> LayerMask
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the layer bool mask. Internal use only.
        /// </summary>
        /// <value>The layer bool mask.</value>
        internal bool[] LayerBoolMask
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets viewport; the viewport is the screen area where the scene is being rendered
        /// </summary>
        [DataMember]
        public Viewport Viewport
        {
            get
            {
                return this.viewport;
            }

            set
            {
                this.viewport = value;

                // values are refreshed when the camera is initialized 
                if (platformService != null)
                {
                    this.RefreshDimensions();
                }
            }
        }

        /// <summary>
        /// The platform.
        /// Static collection for vars of platform
        /// </summary>
        static Camera()
        {
            platformService = WaveEngine.Framework.Services.WaveServices.Platform;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Camera" /> class.
        /// </summary>
        public Camera()
            : base("Camera" + instances++)
        {
        }

        /// <summary>
        /// Sets the custom projection.
        /// </summary>
        /// <param name="customProjection">The custom projection.</param>
        public void SetCustomProjection(ref Matrix customProjection)
        {
            // The projection is stored as given. On non-DirectX adapters, the render-target copy
            // has M22 negated so Y flips when drawing into a target.
            this.customProjection = customProjection;
            this.dirtyViewProjection = true;

            this.projectionRenderTarget = customProjection;
            if (platformService.AdapterType != AdapterType.DirectX)
            {
                this.projectionRenderTarget.M22 = -this.projectionRenderTarget.M22;
            }
        }

        /// <summary>
        /// Sets the custom projection.
        /// </summary>
        /// <param name="customProjection">The custom projection.</param>
        public void SetCustomProjection(Matrix customProjection)
        {
            this.SetCustomProjection(ref customProjection);
        }

        /// <summary>
        /// Resets the custom projection.
        /// </summary>
        public void ResetCustomProjection()
        {
            this.customProjection = null;
            this.dirtyProjection = true;
            this.dirtyViewProjection = true;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // The position is marked stale so the first read pulls it from the transform.
            this.dirtyPosition = true;

            this.RefreshDimensions();

            // Register to screen size changes
            WaveServices.Platform.OnScreenSizeChanged += this.OnScreenSizeChanged;

            // Orientation changes use the same handler because they also invalidate the view.
            this.Transform.PositionChanged += this.OnPositionChanged;
            this.Transform.OrientationChanged += this.OnPositionChanged;
        }

        /// <summary>
        /// Refreshes the view projection matrix
        /// </summary>
        protected virtual void RefreshViewProjection()
        {
            // The View and Projection getters refresh their own stale matrices before the
            // multiply.
            this.viewProjection = Matrix.Multiply(this.View, this.Projection);
            Matrix.Invert(ref this.viewProjection, out this.viewProjectionInverse);

            // If it isn't DirectX we must invert viewport for RenderTarget.
            if (platformService.AdapterType == AdapterType.DirectX)
            {
                this.viewProjectionRenderTarget = this.viewProjection;
                this.viewProjectionInverseRenderTarget = this.viewProjectionInverse;
            }
            else
            {
                // Off DirectX, the Y output column (M12, M22, M32, M42) is negated. This flips
                // clip-space Y for render targets, and the inverse is taken from the flipped
                // matrix.
                this.viewProjectionRenderTarget = this.viewProjection;
                this.viewProjectionRenderTarget.M12 = -this.viewProjectionRenderTarget.M12;
                this.viewProjectionRenderTarget.M22 = -this.viewProjectionRenderTarget.M22;
                this.viewProjectionRenderTarget.M32 = -this.viewProjectionRenderTarget.M32;
                this.viewProjectionRenderTarget.M42 = -this.viewProjectionRenderTarget.M42;
                
                Matrix.Invert(ref this.viewProjectionRenderTarget, out this.viewProjectionInverseRenderTarget);
            }

            // Bounding frustum for culling stuff
            this.boundingFrustum = new BoundingFrustum(this.viewProjection);
        }

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Initializes the default values.
        /// </summary>
        protected override void DefaultValues()
        {
            // A value of -1 for aspect ratio marks it as not yet computed from a size.
            this.aspectRatio = -1F;
            this.nearPlane = 1F;
            this.farPlane = 10000F;

            // Depth
            this.minZ = 0.0f;
            this.maxZ = 1.0f;

            // Visible by default
            this.CameraOrder = 0;
            // IsActive is set through the property, so the mask is also reset to null.
            this.IsActive = true;
            this.LayerMaskDefaultValue = true;

            this.viewport = new Viewport(0, 0, 1, 1);

            this.DepthRange = DepthRange.Default;

            this.backgroundColor = Color.Transparent;
            this.clearFlags = ClearFlags.DepthAndTarget;
            this.clearDepth = 1.0f;
            this.clearStencil = 0;

            this.dirtyProjection = true;
            this.dirtyView = true;
            this.dirtyViewProjection = true;

            this.LayerMask = new CheckDictionary<int, bool>();
            this.Lenses = new List<Lens>();
            this.visibleLights = new List<LightProperties>();

            this.FrustumCullingEnabled = true;

            this.LightPrePassDefaultValues();

        }
        
        /// <summary>
        /// Called when [position changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnPositionChanged(object sender, EventArgs e)
        {
            this.dirtyPosition = true;
            this.dirtyView = true;
            this.dirtyViewProjection = true;
        }

        /// <summary>
        /// Called when [screen size changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SizeEventArgs" /> instance containing the event data.</param>
        private void OnScreenSizeChanged(object sender, SizeEventArgs e)
        {
            this.RefreshDimensions();
        }

        /// <summary>
        /// Dispose resources
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag is set even when disposing is false, so a second call removes no handlers.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Don't need to listen to this anymore
                    WaveServices.Platform.OnScreenSizeChanged -= this.OnScreenSizeChanged;
                    // The transform may be missing if the camera was never initialized.
                    if (this.Transform != null)
                    {
                        this.Transform.PositionChanged -= this.OnPositionChanged;
                        this.Transform.OrientationChanged -= this.OnPositionChanged;
                    }
                }
            }

            this.disposed = true;
        }

        /// <summary>
        /// Calculates the ray.
        /// </summary>
        /// <param name="screenPosition">The position.</param>
        /// <param name="ray">The ray.</param>
        public void CalculateRay(ref Vector2 screenPosition, out Ray ray)
        {
            Vector3 nearViewSpace;
            Vector3 farViewSpace;

            // Compute far point of the frustum.
            //  Warning! Remember we are Right-Handed system, then near is more negative than far.
            farViewSpace.X = screenPosition.X;
            farViewSpace.Y = screenPosition.Y;
            // Z = 1 is taken as the far depth. Unproject maps it through minZ..maxZ, so with the
            // default 0..1 it is the far plane.
            farViewSpace.Z = 1F;

            farViewSpace = this.Unproject(ref farViewSpace);

            // M44 == 1 is used as the orthographic test. In that case, rays stay parallel and
            // start at the unprojected near point rather than at the camera position.
            if (this.projection.M44 == 1.0f)
            {
                // If we are below 1.0 in far-clipping space (M44), we are in infinite perspective. if M44 is 1 the we are orthographic
                nearViewSpace.X = screenPosition.X;
                nearViewSpace.Y = screenPosition.Y;
                nearViewSpace.Z = 0F;
                ray.Position = this.Unproject(ref nearViewSpace); // Convert to world space
            }
            else
            {
                // In a perspective projection, all rays leave the camera position.
                ray.Position = this.Position;
            }

            // Direction = normalize(far-near)
            ray.Direction = farViewSpace - ray.Position;
            ray.Direction.Normalize();
        }

        /// <summary>
        /// Projects the specified point source from world scene to 2D view of the screen.
        /// </summary>
        /// <param name="source">The point source.</param>
        /// <returns>The 2D projected point</returns>
        public Vector3 Project(ref Vector3 source)
        {
            Vector3 result;
            // Reading the property refreshes the cache. The local is then overwritten with the
            // screen matrix, so the result never depends on whether a render target is bound.
            Matrix viewProjectionMatrix = this.ViewProjection;
            viewProjectionMatrix = this.viewProjection;
            Vector3.Transform(ref source, ref viewProjectionMatrix, out result);
            // pw is the homogeneous W of the transformed point. The division is skipped only when
            // W is exactly 1, as with an orthographic projection.
            float pw = (source.X * this.viewProjection.M14) + (source.Y * this.viewProjection.M24) + (source.Z * this.viewProjection.M34) + this.viewProjection.M44;
            if (!this.WithinEpsilon(pw, 1.0f))
            {
                result.X /= pw;
                result.Y /= pw;
                result.Z /= pw;
            }

            // NDC X in -1..1 maps to 0..viewportWidth. For example, with a width of 800, x = 0
            // becomes 400.
            result.X = (result.X + 1.0f) * 0.5f * this.viewportWidth;

            // Y is flipped so screen Y grows downward. With a height of 600, NDC y = 1 gives 0 and
            // y = -1 gives 600.
            result.Y = ((-result.Y) + 1.0f) * 0.5f * this.viewportHeight;
            // Depth is mapped into minZ..maxZ. With the default 0..1, it is unchanged.
            result.Z = (result.Z * (this.maxZ - this.minZ)) + this.minZ;
            return result;
        }

        /// <summary>
        /// Projects the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="result">The result.</param>
        public void Project(ref Vector3 source, out Vector3 result)
        {
            Matrix viewProjectionMatrix = this.ViewProjection;
            viewProjectionMatrix = this.viewProjection;
            Vector3.Transform(ref source, ref viewProjectionMatrix, out result);
            // The reciprocal is applied here, so pw is compared to 1 after inversion. A W of 0
            // produces infinity.
            float pw = 1.0f / ((source.X * this.viewProjection.M14) + (source.Y * this.viewProjection.M24) + (source.Z * this.viewProjection.M34) + this.viewProjection.M44);
            if (!this.WithinEpsilon(pw, 1.0f))
            {
                result.X *= pw;
                result.Y *= pw;
                result.Z *= pw;
            }

            result.X = ((result.X + 1.0f) * 0.5f) * this.viewportWidth;
            result.Y = ((1.0f - result.Y) * 0.5f) * this.viewportHeight;
            result.Z = (result.Z * (this.maxZ - this.minZ)) + this.minZ;
        }

        /// <summary>
        /// Projects the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="view">The view.</param>
        /// <param name="projection">The projection.</param>
        /// <param name="world">The world.</param>
        /// <returns>The projected vector3</returns>
        public Vector3 Project(ref Vector3 source, ref Matrix view, ref Matrix projection, ref Matrix world)
        {
            Matrix worldView, worldViewProjection;
            Matrix.Multiply(ref world, ref view, out worldView);
            Matrix.Multiply(ref worldView, ref projection, out worldViewProjection);

            Vector3 result;
            Vector3.Transform(ref source, ref worldViewProjection, out result);
            // This follows the same homogeneous steps as the instance overloads, but uses the
            // matrices passed in. The viewport size and depth range still come from this camera.
            float pw = 1.0f / ((source.X * worldViewProjection.M14) + (source.Y * worldViewProjection.M24) + (source.Z * worldViewProjection.M34) + worldViewProjection.M44);
            if (!this.WithinEpsilon(pw, 1.0f))
            {
                result.X *= pw;
                result.Y *= pw;
                result.Z *= pw;
            }

            result.X = ((result.X + 1.0f) * 0.5f) * this.viewportWidth;
            result.Y = ((1.0f - result.Y) * 0.5f) * this.viewportHeight;
            result.Z = (result.Z * (this.maxZ - this.minZ)) + this.minZ;

            return result;
        }

        /// <summary>
        /// Maps specified point source from viewport 
        /// (that means coordinate space after projection is given) 
        /// and gives the corresponding point in the world scene.
        /// </summary>
        /// <param name="source">The point source.</param>
        /// <param name="view">The view.</param>
        /// <param name="projection">The projection.</param>
        /// <param name="world">The world.</param>
        /// <returns>The unproject point vector3</returns>
        public Vector3 Unproject(ref Vector3 source, ref Matrix view, ref Matrix projection, ref Matrix world)
        {
            Matrix worldView, worldViewProjection, worldViewProjectionInverse;
            Matrix.Multiply(ref world, ref view, out worldView);
            Matrix.Multiply(ref worldView, ref projection, out worldViewProjection);
            Matrix.Invert(ref worldViewProjection, out worldViewProjectionInverse);

            // This reverses the screen mapping. For example, with a width of 800, x = 400 gives 0
            // before the viewportFactor scale. The source is passed by ref and is overwritten.
            source.X = (((source.X / this.viewportWidth) * 2.0f) - 1.0f) * this.viewportFactor.X;
            source.Y = -(((source.Y / this.viewportHeight) * 2.0f) - 1.0f) * this.viewportFactor.Y;
            // When maxZ equals minZ, this divides by zero.
            source.Z = (source.Z - this.minZ) / (this.maxZ - this.minZ);

            float pw = (source.X * worldViewProjectionInverse.M14) + (source.Y * worldViewProjectionInverse.M24) + (source.Z * worldViewProjectionInverse.M34) + worldViewProjectionInverse.M44;
            Vector3 result;
            Vector3.Transform(ref source, ref worldViewProjectionInverse, out result);
            if (!this.WithinEpsilon(pw, 1.0f))
            {
                result.X /= pw;
                result.Y /= pw;
                result.Z /= pw;
            }

            return result;
        }

        /// <summary>
        /// Unprojects the specified point source from viewport 
        /// (that means coordinate space after projection is given) 
        /// and gives the corresponding point in the world scene.
        /// </summary>
        /// <param name="source">The point source.</param>
        /// <returns>
        /// The unprojected point in world-space
        /// </returns>
        public Vector3 Unproject(ref Vector3 source)
        {
            Matrix inverseViewProjection = this.ViewProjectionInverse;
            // As in Project, the property read refreshes the cache, and the screen inverse is then
            // used regardless of the bound target.
            inverseViewProjection = this.viewProjectionInverse;

            // The caller's source is modified in place, so the input is lost after the call.
            source.X = (((source.X / this.viewportWidth) * 2f) - 1.0f) * this.viewportFactor.X;
            source.Y = -(((source.Y / this.viewportHeight) * 2f) - 1.0f) * this.viewportFactor.Y;
            source.Z = (source.Z - this.minZ) / (this.maxZ - this.minZ);

            float pw = (source.X * inverseViewProjection.M14) + (source.Y * inverseViewProjection.M24) + (source.Z * inverseViewProjection.M34) + inverseViewProjection.M44;
            Vector3 result;
            Vector3.Transform(ref source, ref inverseViewProjection, out result);
            if (!this.WithinEpsilon(pw, 1.0f))
            {
                result.X /= pw;
                result.Y /= pw;
                result.Z /= pw;
            }

            return result;
        }

        /// <summary>
        /// Unprojects the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="result">The result.</param>
        public void Unproject(ref Vector3 source, out Vector3 result)
        {
            Matrix inverseViewProjection = this.ViewProjectionInverse;
            inverseViewProjection = this.viewProjectionInverse;

            source.X = (((source.X / this.viewportWidth) * 2.0f) - 1.0f) * this.viewportFactor.X;
            source.Y = -(((source.Y / this.viewportHeight) * 2.0f) - 1.0f) * this.viewportFactor.Y;
            source.Z = (source.Z - this.minZ) / (this.maxZ - this.minZ);

            float pw = (source.X * inverseViewProjection.M14) + (source.Y * inverseViewProjection.M24) + (source.Z * inverseViewProjection.M34) + inverseViewProjection.M44;
            Vector3.Transform(ref source, ref inverseViewProjection, out result);
            if (!this.WithinEpsilon(pw, 1.0f))
            {
                result.X /= pw;
                result.Y /= pw;
                result.Z /= pw;
            }
        }
    
        /// <summary>
        /// Refreshes the layer mask.
        /// </summary>
        private void RefreshLayerMask()
        {
            int count = this.RenderManager.LayerList.Count;
            // The arrays are indexed by position in the layer list. layerIdMask records which
            // layer ID each position holds.
            this.LayerBoolMask = new bool[count];
            this.layerIdMask = new int[count];

            for (int i = 0; i < count; i++)
            {
                RenderLayer layer = this.RenderManager.LayerList[i];

                // A layer can be visible only if the camera value is visible and the LayerMaskDefaultValue of the laye rvalue is visible.
                this.LayerBoolMask[i] = this.LayerMaskDefaultValue && layer.LayerMaskDefaultValue;
                this.layerIdMask[i] = layer.Id;
            }

            // Now we have to refresh custom LayerMask valiues on the camera.
            for (int i = 0; i < count; i++)
            {
                int layerId = this.layerIdMask[i];

                // Checks if the camera contains a value for the layerId.
                if (this.LayerMask.ContainsKey(layerId))
                {
                    this.LayerBoolMask[i] = this.LayerMask[layerId];
                }
                else
                {
                    // If the camera does not contain a value, then we put it to the default value.
                    this.LayerMask[layerId] = this.LayerBoolMask[i];
                }
            }
        }

        /// <summary>
        /// Refreshes the aspect ratio.
        /// </summary>
        protected void RefreshAspectRatio()
        {
            if (this.RenderTarget == null)
            {
                // With no render target, a height of zero yields infinity or NaN.
                this.aspectRatio = this.width / this.height;
            }
            else
            {
                this.aspectRatio = (float)this.RenderTarget.Width / (float)this.RenderTarget.Height;
            }
        }

        /// <summary>
        /// Gets whether or not two values are equal within the smallest float epsilon.
        /// </summary>
        /// <param name="a">The first value.</param>
        /// <param name="b">The second value.</param>
        /// <returns>True if the values are equivalent, otherwise false.</returns>
        protected bool WithinEpsilon(float a, float b)
        {
            float difference = a - b;
            // -float.Epsilon and float.Epsilon are the smallest nonzero floats, so this returns
            // true only when a equals b, or differs by at most one denormal step.
            return ((difference >= -float.Epsilon) && (difference <= float.Epsilon));
        }

        /// <summary>
        /// Refreshes all dependant camera values before first render.
        /// </summary>
        protected abstract void RefreshDimensions();

        /// <summary>
        /// Refreshes the view.
        /// </summary>
        protected abstract void RefreshView();

        /// <summary>
        /// Refreshes the projection.
        /// </summary>
        protected abstract void RefreshProjection();

        /// <summary>
        /// Renders this specified game time.
        /// Abstract method to be implmented by the child classes. Each camera its specific rendering method
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        protected internal abstract void Render(TimeSpan gameTime);

        /// <summary>
        /// Event fired before render the scene
        /// </summary>
        public event EventHandler<RenderEventArgs> OnPreRender;

        /// <summary>
        /// Event fired after render the scene and the image effects
        /// </summary>
        public event EventHandler<RenderEventArgs> OnPostRender;

        /// <summary>
        /// Event fired after render the scene but before the image effects
        /// </summary>
        public event EventHandler<RenderEventArgs> OnPreImageEffects;
    }
}
