using WaveEditor.Viewport.EditorHelpers.Cameras.Behaviors;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Services;

namespace WaveEditor.Viewport.EditorHelpers.Cameras
{
    /// <summary>
    /// Decorator of a 2D camera for scene editing only.
    /// </summary>
    public class ViewportCamera2D : BaseDecorator
    {
        /// <summary>
        /// Gets or sets the camera Field Of View (FOV) in degrees.
        /// </summary>
        /// <value>The field of view.</value>
        public float FieldOfView
        {
            get
            {
                // Each accessor looks the component up again, so it reflects whichever entity
                // Refresh last installed.
                return this.entity.FindComponent<Camera2D>().FieldOfView;
            }

            set
            {
                this.entity.FindComponent<Camera2D>().FieldOfView = value;
            }
        }

        /// <summary>
        /// Gets or sets the zoom.
        /// </summary>
        /// <value>
        /// The zoom.
        /// </value>
        public Vector2 Zoom
        {
            get
            {
                // The zoom is the camera entity's own transform scale, not a property of Camera2D.
                return this.entity.FindComponent<Transform2D>().Scale;
            }

            set
            {
                this.entity.FindComponent<Transform2D>().Scale = value;
            }
        }

        public Vector2 VanishingPoint
        {
            get
            {
                return this.entity.FindComponent<Camera2D>().VanishingPoint;
            }

            set
            {
                this.entity.FindComponent<Camera2D>().VanishingPoint = value;
            }
        }

        /// <summary>
        /// Gets or sets the camera Far plane.
        /// </summary>
        /// <value>The far plane distance.</value>
        public float FarPlane
        {
            get
            {
                return this.entity.FindComponent<Camera2D>().FarPlane;
            }

            set
            {
                this.entity.FindComponent<Camera2D>().FarPlane = value;
            }
        }

        /// <summary>
        /// Gets or sets the camera Near plane.
        /// </summary>
        /// <value>The near plane distance.</value>
        public float NearPlane
        {
            get
            {
                return this.entity.FindComponent<Camera2D>().NearPlane;
            }

            set
            {
                this.entity.FindComponent<Camera2D>().NearPlane = value;
            }
        }

        /// <summary>
        /// Gets or sets the camera clear config flags.
        /// </summary>
        /// <value>The clear flags.</value>
        public ClearFlags ClearFlags
        {
            get
            {
                return this.entity.FindComponent<Camera2D>().ClearFlags;
            }

            set
            {
                this.entity.FindComponent<Camera2D>().ClearFlags = value;
            }
        }

        /// <summary>
        /// Gets or sets the background color of the viewport.
        /// </summary>
        /// <value>The background color.</value>
        public Color BackgroundColor
        {
            get
            {
                return this.entity.FindComponent<Camera2D>().BackgroundColor;
            }

            set
            {
                this.entity.FindComponent<Camera2D>().BackgroundColor = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this ViewportCamera is active.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return this.entity.FindComponent<Camera2D>().IsActive;
            }

            set
            {
                this.entity.FindComponent<Camera2D>().IsActive = value;
            }
        }

        /// <summary>
        /// Gets or sets the position of the camera in world space.
        /// </summary>
        /// <value>The position.</value>
        public Vector2 Position
        {
            get
            {
                return this.entity.FindComponent<Transform2D>().Position;
            }

            set
            {
                this.entity.FindComponent<Transform2D>().Position = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewportCamera2D"/> class.
        /// </summary>
        /// <param name="name">The view port camera name.</param>
        /// <param name="position">The position.</param>
        public ViewportCamera2D(string name, Vector2 position)
        {
            this.entity = new Entity(name)
                             {
                                 Tag = EditorScene.HelperTag
                             }
                           .AddComponent(new Transform2D())
                           .AddComponent(new Camera2D())
                           .AddComponent(new ViewportCameraBehavior2D());

            // The entity is built with a Transform2D, and this 3D lookup relies on it also
            // answering as a Transform3D. The camera sits 10 units out and faces the origin.
            this.entity.FindComponent<Transform3D>(false).Position = position.ToVector3(10);
            this.entity.FindComponent<Transform3D>(false).LookAt(Vector3.Zero);
        }

        public void CenterScreen()
        {
            this.entity.FindComponent<Camera2D>().CenterScreen();
        }

        /// <summary>
        /// Unprojects the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="result">The result.</param>
        public void Unproject(ref Vector3 source, out Vector3 result)
        {
            this.entity.FindComponent<Camera2D>().Unproject(ref source, out result);
        }

        /// <summary>
        /// A null camera leaves the current entity in place, so earlier references stay valid.
        /// </summary>
        internal void Refresh(Entity camera)
        {
            if (camera != null)
            {
                this.Entity = camera;
            }
        }
    }
}
