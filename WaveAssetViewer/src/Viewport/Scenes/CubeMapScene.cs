/*
 * Shows a cube map asset two ways at once: a sphere textured through an environment material, and
 * a skybox attached to the camera's entity. CreateScene loads the first export output as a
 * TextureCube, builds the camera, sphere and skybox, then sets SceneType, whose setter switches
 * each view on or off by flag. For thumbnails it moves the camera closer, enlarges the sphere and
 * hides the skybox, so the sphere is captured alone on a transparent background.
 */
using System.Linq;
using WaveAssetViewer.Viewport.Entities;
using WaveEditor.Exporter.Utils;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Materials;

namespace WaveAssetViewer.Viewport.Scenes
{
    public class CubeMapScene : AAssetScene
    {
        /// <summary>
        /// The camera entity
        /// </summary>
        private CustomCamera camera;

        /// <summary>
        /// The sphere entity
        /// </summary>
        private Entity sphere;

        /// <summary>
        /// The skybox component
        /// </summary>
        private Skybox skybox;

        /// <summary>
        /// The texture cube
        /// </summary>
        private TextureCube texture;

        /// <summary>
        /// The texture path
        /// </summary>
        private string texturePath;

        /// <summary>
        /// The scene type visualization
        /// </summary>
        private CubeMapVisualization sceneType;

        /// <summary>
        /// Has a thumbnail?
        /// </summary>
        protected override bool HasThumbnail
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets or sets the type of the scene.
        /// </summary>
        /// <value>The type of the scene.</value>
        public CubeMapVisualization SceneType
        {
            get
            {
                return this.sceneType;
            }

            set
            {
                this.sceneType = value;
                this.UpdateVisibility();
            }
        }

        /// <summary>
        /// Creates the scene.
        /// </summary>
        protected override void CreateScene()
        {
            base.CreateScene();
            // The camera starts at (0, 2, 4) aimed at the origin and clears only depth and
            // stencil, not color.
            this.camera = new CustomCamera("Camera3D", new Vector3(0, 2, 4), Vector3.Zero)
            {
                ClearFlags = WaveEngine.Common.Graphics.ClearFlags.DepthAndStencil
            };

            // Load the cubemap
            if (this.ExportInfo.Outputs.Count > 0)
            {
                // Only the first output is used. With no outputs, both the texture and the path
                // stay null, and the sphere and skybox are built without a cube map.
                this.texturePath = this.ExportInfo.Outputs.First().Path;
                this.texture = this.Assets.LoadAsset<TextureCube>(this.texturePath);
            }
            else
            {
                this.texture = null;
            }

            this.EntityManager.Add(this.camera);

            this.CreateSphere();
            this.CreateSkyBox();

            // Must come after CreateSphere and CreateSkyBox, because the setter calls
            // UpdateVisibility, which dereferences both fields.
            this.SceneType = CubeMapVisualization.Sphere | CubeMapVisualization.Skybox;
        }

        /// <summary>
        /// Updates the sphere and skybox visibility.
        /// </summary>
        private void UpdateVisibility()
        {
            // Everything is switched off first, then each flag turns its part back on. For
            // example, Skybox alone leaves the sphere inactive and hidden while the skybox shows;
            // Sphere | Skybox shows both.
            this.sphere.IsActive = false;
            this.sphere.IsVisible = false;
            this.skybox.IsVisible = false;

            if ((this.sceneType & CubeMapVisualization.Sphere) == CubeMapVisualization.Sphere)
            {
                this.sphere.IsActive = true;
                this.sphere.IsVisible = true;
            }

            if ((this.sceneType & CubeMapVisualization.Skybox) == CubeMapVisualization.Skybox)
            {
                this.skybox.IsVisible = true;
            }
        }

        private void CreateSkyBox()
        {
            this.skybox = new Skybox(this.texturePath);
            // The skybox is a component on the camera entity, not an entity of its own.
            this.camera.Entity.AddComponent(this.skybox);
        }

        /// <summary>
        /// Creates the entities.
        /// </summary>
        private void CreateSphere()
        {
            // Lighting is off and EnvironmentAmount is 1, so the sphere's look comes from the
            // environment texture with no lighting applied.
            var material = new EnvironmentMaterial
            {
                LightingEnabled = false,
                Environment = this.texture,
                EnvironmentAmount = 1,
            };

            this.sphere = new Entity("sphereEntity")
                                .AddComponent(new Transform3D())
                                .AddComponent(new SphereMesh { Tessellation = 32 })
                                .AddComponent(new MaterialComponent { Material = material })
                                .AddComponent(new MeshRenderer());

            this.EntityManager.Add(this.sphere);
        }

        protected override void Start()
        {
            base.Start();
            // Runs in Start, after CreateScene has added the camera entity, to adjust its zoom and
            // aim.
            this.camera.Zoom(2);
            this.camera.LookAt = Vector3.Zero;
        }

        protected override void PrepareThumbnailRender()
        {
            // These changes apply to the engine Camera component found on the custom camera's
            // entity.
            var camera = this.camera.Entity.FindComponent<WaveEngine.Framework.Graphics.Camera>(false);

            camera.BackgroundColor = Color.Transparent;
            // Moving from z = 4 to z = 2 halves the distance to the sphere, and doubling the
            // sphere's scale makes it fill more of the small square image. Hiding the skybox lets
            // the transparent background show around it.
            camera.Transform.Position = new Vector3(0, 2, 2);
            camera.Transform.LookAt(Vector3.Zero);

            this.sphere.FindComponent<Transform3D>(true).Scale = new Vector3(2f);
            this.skybox.IsVisible = false;
        }
    }
}
