/*
 * Camera3D is a perspective camera that takes its position and orientation from the entity's world
 * transform and its size from the platform screen and the normalized viewport. Setters forward to
 * the base properties and set dirty flags, and the far and near planes are adjusted so far always
 * stays above near. RefreshDimensions recomputes sizes, aspect ratio and the pixel viewport,
 * RefreshView looks along the transform's forward vector, and RefreshProjection builds a
 * field-of-view perspective plus a render-target copy. Render draws the 3D drawables that are
 * visible to the render manager's frustum culling camera.
 */
using System;
using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// 3D Camera.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public class Camera3D : Camera
    {
        /// <summary>
        /// Gets Sets the FieldOfView in Radians.
        /// </summary>
        /// <value>
        /// Field of View.
        /// </value>
        [RenderPropertyAsSlider(0.017f, 3.141f, .01f)]
        [DataMember]
        public override float FieldOfView
        {
            get
            {
                return base.FieldOfView;
            }

            set
            {
                // Field of view changes only the projection.
                base.FieldOfView = value;
                this.dirtyProjection = true;
            }
        }

        /// <summary>
        /// Gets or sets the distance to the nearn clipping plane for the frustum.
        /// </summary>
        /// <value>
        /// The NearPlane value.
        /// </value>
        [RenderPropertyAsFInput(.1f, float.MaxValue)]
        [DataMember]
        public override float NearPlane
        {
            get
            {
                return base.NearPlane;
            }

            set
            {
                base.NearPlane = value;

                // Keeps far above near, e.g. setting near to 5 while far is 3 moves far to 5.1.
                if (this.farPlane <= this.nearPlane)
                {
                    this.farPlane = this.nearPlane + 0.1f;
                }

                this.dirtyProjection = true;
                this.dirtyViewProjection = true;
            }
        }

        /// <summary>
        /// Gets or sets the render target.
        /// </summary>
        /// <value>
        /// The render target.
        /// </value>
        [DontRenderProperty]
        public override RenderTarget RenderTarget
        {
            get
            {
                return base.RenderTarget;
            }

            set
            {
                base.RenderTarget = value;
                // The projection is flagged again when the target changes.
                this.dirtyProjection = true;
            }
        }

        /// <summary>
        /// Gets or sets the distance to the far clipping plane for the frustum.
        /// </summary>
        /// <value>
        /// The FarPlane value.
        /// </value>
        [RenderPropertyAsFInput(2f, float.MaxValue)]
        [DataMember]
        public override float FarPlane
        {
            get
            {
                return base.FarPlane;
            }

            set
            {
                base.FarPlane = value;

                // Mirrors the NearPlane rule: setting far to 1 while near is 2 moves near to 0.9.
                if (this.farPlane <= this.nearPlane)
                {
                    this.nearPlane = this.farPlane - 0.1f;
                }

                this.dirtyProjection = true;
                this.dirtyViewProjection = true;
            }
        }

        /// <summary>
        /// Gets or sets the AspectRatio property.
        /// </summary>
        /// <value>
        /// The AspectRatio between width and height.
        /// </value>
        [DontRenderProperty]
        [DataMember]
        public float AspectRatio
        {
            get
            {
                return this.aspectRatio;
            }

            set
            {
                // Aspect ratio feeds RefreshProjection.
                this.aspectRatio = value;
                this.dirtyProjection = true;
            }
        }

        /// <summary>
        /// p <see cref="WaveEngine.Framework.Component.Initialize"/>
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // -1 marks an unset aspect ratio to be derived.
            if (this.aspectRatio == -1)
            {
                this.RefreshAspectRatio();
            }

            this.dirtyProjection = true;
            this.boundingFrustum = new BoundingFrustum(Matrix.Identity);
        }

        #region Render
        /// <summary>
        /// <see cref="WaveEngine.Framework.Graphics.RenderManager.Render" />
        /// </summary>
        /// <param name="gameTime">gameTime</param>
        protected internal override void Render(TimeSpan gameTime)
        {
            // Visibility is tested against the render manager's frustum culling camera, which may
            // be a different camera from the one rendering.
            Camera3D camera3Dused = this.RenderManager.FrustumCullingCamera;

            for (int i = 0; i < this.RenderManager.Drawables3D.Count; i++)
            {
                Drawable cmp = this.RenderManager.Drawables3D[i];

                if (cmp.CheckVisibility(camera3Dused))
                {
                    cmp.BaseDraw(gameTime);
                }
            }
        }
        #endregion

        /// <summary>
        /// <see cref="WaveEngine.Framework.Graphics.Component.DefaultValues"/>
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();

            // Without a platform service the width and height keep their base defaults.
            if (Camera.platformService != null)
            {
                this.width = Camera.platformService.ScreenWidth;
                this.height = Camera.platformService.ScreenHeight;
            }

            // Defaults: 45° field of view, near 0.1, far 1000, Y up.
            this.fieldOfView = MathHelper.PiOver4;
            this.nearPlane = 0.1f;
            this.farPlane = 1000f;
            this.upVector = new Vector3(0, 1, 0);
            this.dirtyPosition = true;
            this.dirtyProjection = true;
            this.viewportFactor = Vector2.One;
        }

        /// <summary>
        /// <see cref="WaveEngine.Framework.Graphics.Camera.RefreshDimensions"/>
        /// </summary>
        protected override void RefreshDimensions()
        {
            this.dirtyProjection = true;

            // Both the logical size and the viewport size equal screen size times the viewport
            // fraction, e.g. 1920 × 0.5 = 960.
            this.viewportWidth = this.width = Camera.platformService.ScreenWidth * this.viewport.Width;
            this.viewportHeight = this.height = Camera.platformService.ScreenHeight * this.viewport.Height;

            // Aspect ratio is recomputed from the new size.
            this.RefreshAspectRatio();

            this.dirtyView = this.dirtyProjection = this.dirtyViewProjection = true;

            // Pixel viewport on the screen, or on the render target when one is set.
            if (this.renderTarget == null)
            {
                this.screenViewport = new Viewport(
                    this.viewport.X * Camera.platformService.ScreenWidth,
                    this.viewport.Y * Camera.platformService.ScreenHeight,
                    Camera.platformService.ScreenWidth * this.viewport.Width,
                    Camera.platformService.ScreenHeight * this.viewport.Height);
            }
            else
            {
                this.screenViewport = new Viewport(
                     this.viewport.X * this.renderTarget.Width,
                     this.viewport.Y * this.renderTarget.Height,
                     this.renderTarget.Width * this.viewport.Width,
                     this.renderTarget.Height * this.viewport.Height);
            }
        }

        /// <summary>
        /// <see cref="WaveEngine.Graphics.Camera.RefreshView"/>
        /// </summary>
        protected override void RefreshView()
        {
            Vector3 position = this.Position;
            // Up and forward come from the world matrix, so parent rotations are included.
            Vector3 upVector = this.Transform.WorldTransform.Up;
            Vector3 cameraDirection = this.Transform.WorldTransform.Forward;
            // Target is one unit ahead along forward; only the direction matters to CreateLookAt.
            Vector3 target = position + cameraDirection;

            Matrix.CreateLookAt(ref position, ref target, ref upVector, out this.view);
        }

        /// <summary>
        /// <see cref="WaveEngine.Graphics.Camera.RefreshProjection"/>
        /// </summary>
        protected override void RefreshProjection()
        {
            // Standard perspective from field of view, aspect ratio and the near and far planes.
            Matrix.CreatePerspectiveFieldOfView(this.fieldOfView, this.aspectRatio, this.nearPlane, this.farPlane, out this.projection);

            this.projectionRenderTarget = this.projection;
            // As in Camera2D, the render-target copy has Y flipped on adapters other than
            // XNA_DirectX.
            if (Camera.platformService.AdapterType != AdapterType.XNA_DirectX)
            {
                this.projectionRenderTarget.M22 = -this.projectionRenderTarget.M22;
            }
        }
    }
}
