/*
 * Builds the material preview scene: a fixed camera, two directional lights and one model entity
 * whose mesh and material can be swapped from outside. The model sits two levels below a root
 * carrying RotatingBehavior (root, then childRotate, then model), which gives the behavior the
 * child it yaws while the root pitches. ModelType, BackgroundColor and ModelMaterial act on
 * objects made in CreateScene, so they are set after the scene is created. PrepareToRender
 * reconfigures the same scene to show a sphere on a transparent background, seen from closer.
 */
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Cameras;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Materials;
using WaveEditor.Core.Helpers;
using WaveEditor.Core;

namespace WaveMaterialEditor.Viewport
{
    ///<summary>
    ///Escena
    ///</summary>
    public class MaterialScene : Scene
    {

        public enum ModelTypes
        {
            Sphere = 0,
            Cube = 1,
            Cylinder = 2,
            Torus = 3,
            Plane = 4
        }

        FixedCamera3D camera;

        // Directional lights
        DirectionalLightProperties backLight;

        //Entities
        Entity model;

        /// <summary>
        /// Sets the model BackgroundColor.
        /// </summary>
        /// <value>The model BackgroundColor.</value>
        public Color BackgroundColor
        {
            set
            {
                this.camera.BackgroundColor = value;
            }
        }

        public ModelTypes ModelType
        {
            set
            {
                // Only the mesh is replaced; the Transform3D, MaterialComponent and MeshRenderer
                // stay, so the current material survives a change of shape.
                model.RemoveComponent<MeshComponent>();

                Transform3D transform = model.FindComponent<Transform3D>();

                // Each shape gets its own uniform scale: 2 for the sphere, 1.3 for the cube, and
                // 1.5 for the cylinder, torus and plane.
                switch (value)
                {
                    case ModelTypes.Sphere:
                        model.AddComponent(new SphereMesh() { Tessellation = 32 });
                        transform.Scale = Vector3.One * 2;
                        break;
                    case ModelTypes.Cube:
                        model.AddComponent(new CubeMesh());
                        transform.Scale = Vector3.One * 1.3f;
                        break;
                    case ModelTypes.Cylinder:
                        model.AddComponent(new CylinderMesh() { Tessellation = 32 });
                        transform.Scale = Vector3.One * 1.5f;
                        break;
                    case ModelTypes.Torus:
                        model.AddComponent(new TorusMesh() { Tessellation = 32 });
                        transform.Scale = Vector3.One * 1.5f;
                        break;
                    case ModelTypes.Plane:
                        model.AddComponent(new PlaneMesh() { TwoSides = true });
                        transform.Scale = Vector3.One * 1.5f;
                        break;
                    // Any value outside the enum, for example (ModelTypes)7, falls back to the
                    // sphere.
                    default:
                        model.AddComponent(new SphereMesh() { Tessellation = 32 });
                        transform.Scale = Vector3.One * 2;
                        break;
                }

                // Re-resolves the model's component dependencies so the MeshRenderer works with
                // the newly added mesh instead of the removed one.
                this.model.RefreshDependencies();
            }
        }

        public Material ModelMaterial
        {
            get
            {
                return this.model.FindComponent<MaterialComponent>().Material;
            }
            set
            {
                if (model != null)
                {
                    MaterialComponent materialComponent = model.FindComponent<MaterialComponent>();

                    // The material is initialized against this scene's assets before it is
                    // attached to the model.
                    value.Initialize(this.Assets);

                    materialComponent.Material = value;

                    // Enable or disable the back light when get deferred material
                    backLight.IsLightEnabled = value is DeferredMaterial;

                    // Render layers are rebuilt from the current project's settings, so the
                    // project service must have a current project whenever a material is assigned.
                    DefaultEditorLayers.RefreshLayers(WaveEditorServices.ProjectService.CurrentProject.GameInfo.Settings.RenderLayers, this.RenderManager);
                }
            }
        }

        protected override void CreateScene()
        {
            DefaultEditorLayers.AddDefaultLayers(this.RenderManager);

            camera = new FixedCamera3D(
                "Camera3D",
                new Vector3(0, 2f, 4f),
                Vector3.Zero)
            {
                BackgroundColor = Color.Gray
            };
            this.EntityManager.Add(camera);

            // Two white lights come from opposite sides; the second is three times stronger and is
            // kept as backLight, which ModelMaterial switches on or off.
            Vector3 lightDirection1 = new Vector3(1.5f, 0.5f, 0f);
            Vector3 lightDirection2 = new Vector3(-1.3f, 1.6f, -1f);

            DirectionalLight light = new DirectionalLight("defaultLight", lightDirection1)
            {
                Color = Color.White,
                Intensity = 1.0f
            };
            this.EntityManager.Add(light);
            DirectionalLight light2 = new DirectionalLight("defaultLight2", lightDirection2)
            {
                Color = Color.White,
                Intensity = 3.0f
            };
            this.EntityManager.Add(light2);
            backLight = light2.Entity.FindComponent<DirectionalLightProperties>();

            model = new Entity()
                .AddComponent(new Transform3D() { Scale = Vector3.One * 2 })
                .AddComponent(new SphereMesh() { Diameter = 1, Tessellation = 32 })
                .AddComponent(new MaterialComponent() { Material = new StandardMaterial() { DiffuseColor = Color.LightGray, LightingEnabled = true, AmbientColor = Color.Black } })
                .AddComponent(new MeshRenderer());

            Entity root = new Entity()
                .AddComponent(new Transform3D())
                .AddComponent(new WaveMaterialEditor.Viewport.Behaviors.RotatingBehavior());

            Entity childRotate = new Entity()
                .AddComponent(new Transform3D());

            // RotatingBehavior yaws the first child of root, so childRotate must be root's first
            // child and the model must sit under it.
            root.AddChild(childRotate);
            childRotate.AddChild(model);

            this.EntityManager.Add(root);
        }

        public void PrepareToRender()
        {
            // Resets the shape to the sphere, whatever was chosen before.
            this.ModelType = Viewport.MaterialScene.ModelTypes.Sphere;

            // The camera must have background transparent
            this.camera.Entity.FindComponent<Camera>(false).BackgroundColor = Color.Transparent;

            // Change the camera position
            var cameraTransform = this.camera.Entity.FindComponent<Transform3D>();
            // The camera keeps its height but moves from z 4 to z 2, halving its horizontal
            // distance, and is re-aimed at the origin where the model sits.
            cameraTransform.Position = new Vector3(0, 2f, 2f);
            cameraTransform.LookAt(Vector3.Zero);
        }
    }
}
