namespace WaveEditor.Viewport
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using WaveEditor.Core;
    using WaveEditor.Core.Commands;
    using WaveEditor.Core.Helpers;
    using WaveEditor.Core.Messages;
    using WaveEditor.Core.Shared.Services;
    using WaveEditor.Core.ViewModels;
    using WaveEditor.Viewport.EditorHelpers.Cameras;
    using WaveEditor.Viewport.EditorHelpers.Entities;
    using WaveEditor.Viewport.EditorHelpers.Entities.Behaviors;
    using WaveEditor.Viewport.EditorHelpers.Entities.Components;
    using WaveEditor.Viewport.EditorHelpers.Entities.Drawables;
    using WaveEditor.Viewport.EditorHelpers.Scenes;
    using WaveEditor.Viewport.Resources;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Components.Cameras;
    using WaveEngine.Components.Graphics2D;
    using WaveEngine.Components.Graphics3D;
    using WaveEngine.Components.Particles;
    using WaveEngine.Components.Toolkit;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Models;
    using WaveEngine.Framework.Models.Entities;
    using WaveEngine.Framework.Physics2D;
    using WaveEngine.Framework.Physics3D;
    using WaveEngine.Framework.Services;
    using WaveEngine.Framework.Sound;
    using WaveEngine.Materials;

    /// <summary>
    /// The scene the editor's viewport shows. It holds the entities of the current scene or prefab
    /// (the entities of their view models, so an edit in either shows in both), and beside them the
    /// editor's own entities: the two viewport cameras, the grids, the manipulators of the
    /// selection, and a facade for each camera, light and trigger volume, an icon that can be
    /// picked and moved and that its entity follows; in the corners of the 3D view the axis gizmo
    /// and the view cube (a click on it turns the camera) and, in the lower right, the view of a
    /// selected camera; in 2D the world coordinates under the mouse. A click in the viewport
    /// selects the entity under the mouse.
    /// </summary>
    public class EditorScene : Scene
    {
        /// <summary>
        /// The tag of the facades that stand in for cameras, lights and trigger volumes.
        /// </summary>
        public static readonly string FacadeEntity = "FacadeEntity";

        /// <summary>
        /// The tag of the editor's own root entities (cameras, grids, manipulators).
        /// </summary>
        public static readonly string HelperTag = "HelperTag";

        /// <summary>
        /// The tag of the parts of a manipulator.
        /// </summary>
        public static readonly string InnerHelperTag = "InnerHelperTag";

        /// <summary>
        /// The entities of the scene: the root entities that are neither the editor's own nor
        /// facades.
        /// </summary>
        private readonly List<Entity> sceneEntities = new List<Entity>();

        /// <summary>
        /// The facade of each entity that has one.
        /// </summary>
        private readonly Dictionary<Entity, Entity> facades = new Dictionary<Entity, Entity>();

        /// <summary>
        /// Entities created since the last update, which get their facade once their model has
        /// been taken, so the editor's components stay out of the model.
        /// </summary>
        private readonly List<Entity> pendingFacades = new List<Entity>();

        private readonly List<Entity> selectedEntities = new List<Entity>();

        private readonly HashSet<Entity> lockedEntities = new HashSet<Entity>();

        private BaseHelper currentHelper;

        private Modes mode = Modes.mode3D;

        private FillMode renderFillMode = FillMode.Solid;

        private bool showGrid = true;

        private ViewportGrid3D grid3D;

        private ViewportGrid2D grid2D;

        /// <summary>
        /// The corners of the view: the axis gizmo and the view cube in 3D, the world coordinates
        /// under the mouse in 2D.
        /// </summary>
        private Entity axisGizmo;

        private Entity viewCube;

        private Entity coordinates;

        /// <summary>
        /// The manipulators, by kind.
        /// </summary>
        public enum HelperType
        {
            Move2D,
            Rotate2D,
            Scale2D,
            Move3D,
            Rotate3D,
            Scale3D,
        }

        /// <summary>
        /// The kinds of light the editor creates.
        /// </summary>
        public enum LightType
        {
            Point,
            Directional,
            Spot,
        }

        /// <summary>
        /// The kinds of camera the editor creates, as the entity hierarchy offers them.
        /// </summary>
        public enum CameraType
        {
            FixedCamera3D,
            ViewCamera3D,
            FreeCamera3D,
            ThirdCamera3D,
            PathCamera3D,
            FixedCamera2D,
            FreeCamera2D,
        }

        /// <summary>
        /// The editing modes: a 3D or a 2D view of the scene.
        /// </summary>
        public enum Modes
        {
            mode3D,
            mode2D,
        }

        /// <summary>
        /// Gets the camera of the 3D view.
        /// </summary>
        public ViewportCamera3D ViewportCamera3D { get; private set; }

        /// <summary>
        /// Gets the camera of the 2D view.
        /// </summary>
        public ViewportCamera2D ViewportCamera2D { get; private set; }

        /// <summary>
        /// Gets the manipulators, by kind.
        /// </summary>
        public Dictionary<HelperType, BaseHelper> Helpers { get; private set; }

        /// <summary>
        /// Gets the render target a selected camera draws its view into.
        /// </summary>
        public RenderTarget CameraPreview { get; private set; }

        /// <summary>
        /// Gets the entity that shows <see cref="CameraPreview"/>; visible while a camera is
        /// selected.
        /// </summary>
        public Entity CameraPreviewRender { get; private set; }

        /// <summary>
        /// Gets or sets the field of view of the viewport camera, kept for the cameras the editor
        /// creates.
        /// </summary>
        public float DefaultCameraFOV
        {
            get { return this.ViewportCamera3D.FieldOfView; }
            set { this.ViewportCamera3D.FieldOfView = value; }
        }

        /// <summary>
        /// Gets or sets the near plane of the viewport camera, kept for the cameras the editor
        /// creates.
        /// </summary>
        public float DefaultCameraNearPlane
        {
            get { return this.ViewportCamera3D.NearPlane; }
            set { this.ViewportCamera3D.NearPlane = value; }
        }

        /// <summary>
        /// Gets or sets the far plane of the viewport camera, kept for the cameras the editor
        /// creates.
        /// </summary>
        public float DefaultCameraFarPlane
        {
            get { return this.ViewportCamera3D.FarPlane; }
            set { this.ViewportCamera3D.FarPlane = value; }
        }

        /// <summary>
        /// Gets or sets the speed of the viewport camera, kept for the cameras the editor creates.
        /// </summary>
        public float DefaulCameraSpeed
        {
            get { return this.ViewportCamera3D.Speed; }
            set { this.ViewportCamera3D.Speed = value; }
        }

        /// <summary>
        /// Gets or sets the manipulator of the selection; the one before is hidden.
        /// </summary>
        public BaseHelper CurrentHelper
        {
            get
            {
                return this.currentHelper;
            }

            set
            {
                if (this.currentHelper != null)
                {
                    this.currentHelper.Visible = false;
                }

                this.currentHelper = value;
                this.LinkHelper();
            }
        }

        /// <summary>
        /// Gets or sets the editing mode: the camera, grid and kind of manipulator that go with it.
        /// </summary>
        public Modes Mode
        {
            get
            {
                return this.mode;
            }

            set
            {
                this.mode = value;
                bool is3D = value == Modes.mode3D;
                this.ViewportCamera3D.IsActive = is3D;
                this.ViewportCamera2D.IsActive = !is3D;
                this.ShowHideGrid = this.showGrid;
                this.axisGizmo.IsVisible = is3D;
                this.viewCube.IsVisible = this.viewCube.IsActive = is3D;
                this.coordinates.IsVisible = !is3D;

                var current = this.Helpers.FirstOrDefault(h => h.Value == this.currentHelper).Key;
                int kind = (int)current % 3;
                this.CurrentHelper = this.Helpers[(HelperType)(kind + (is3D ? 3 : 0))];
            }
        }

        /// <summary>
        /// Gets or sets how the scene's own layers fill their triangles.
        /// </summary>
        public FillMode RenderFillMode
        {
            get
            {
                return this.renderFillMode;
            }

            set
            {
                this.renderFillMode = value;
                foreach (var layer in this.RenderManager.Layers.Where(l => !IsEditorLayer(l.Id)))
                {
                    layer.RenderState.RasterizerState.FillMode = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the grid of the current mode is shown.
        /// </summary>
        public bool ShowHideGrid
        {
            get
            {
                return this.showGrid;
            }

            set
            {
                this.showGrid = value;
                this.grid3D.IsVisible = value && this.mode == Modes.mode3D;
                this.grid2D.IsVisible = value && this.mode == Modes.mode2D;
            }
        }

        #region Scene

        /// <summary>
        /// Creates the editor's layers and entities.
        /// </summary>
        protected override void CreateScene()
        {
            DefaultEditorLayers.AddDefaultLayers(this.RenderManager);

            this.ViewportCamera3D = new ViewportCamera3D("viewportCamera3D", new Vector3(0, 5, 10), Vector3.Zero);
            this.ViewportCamera2D = new ViewportCamera2D("viewportCamera2D", Vector2.Zero);
            this.EntityManager.Add(this.ViewportCamera3D);
            this.EntityManager.Add(this.ViewportCamera2D);

            // The view is cleared to grey, as the other programs' views are, so the grids' black
            // lines show.
            this.ViewportCamera3D.BackgroundColor = this.ViewportCamera2D.BackgroundColor = Color.Gray;

            // The 3D view draws after the scene's cameras, so a selected camera has drawn its
            // preview into its target first.
            this.ViewportCamera3D.Entity.FindComponent<Camera3D>(false).CameraOrder = 1;

            this.grid3D = new ViewportGrid3D();
            this.grid2D = new ViewportGrid2D();
            this.EntityManager.Add(this.grid3D);
            this.EntityManager.Add(this.grid2D);

            this.Helpers = new Dictionary<HelperType, BaseHelper>
            {
                { HelperType.Move2D, new Helper2D(Helper2D.Helper2DTypes.Move) },
                { HelperType.Rotate2D, new Helper2D(Helper2D.Helper2DTypes.Rotate) },
                { HelperType.Scale2D, new Helper2D(Helper2D.Helper2DTypes.Scale) },
                { HelperType.Move3D, new MoveHelper3D() },
                { HelperType.Rotate3D, new RotateHelper3D() },
                { HelperType.Scale3D, new ScaleHelper3D() },
            };

            foreach (var helper in this.Helpers.Values)
            {
                helper.Visible = false;
                this.EntityManager.Add(helper);
            }

            var platform = WaveServices.Platform;
            this.CameraPreview = WaveServices.GraphicsDevice.RenderTargets.CreateRenderTarget(Math.Max(1, platform.ScreenWidth / 4), Math.Max(1, platform.ScreenHeight / 4));
            this.CameraPreviewRender = new Entity("cameraPreview") { Tag = HelperTag, IsVisible = false }
                .AddComponent(new Transform2D())
                .AddComponent(new Sprite(this.CameraPreview))
                .AddComponent(new SpriteGUIDrawable(DefaultLayers.GUI));
            this.EntityManager.Add(this.CameraPreviewRender);

            // The axis and view cube scenes come before this one in the game's context, so their
            // render targets exist; the behavior keeps the entities, and the camera preview above,
            // in their corners. They draw in the engine's GUI layer, which culls no faces (the
            // editor's GUI2D layer culls the screen-space quads of its sprites).
            var context = WaveServices.ScreenContextManager.CurrentContext;
            var viewHelperScene = context.FindScene<ViewHelperScene>();
            this.axisGizmo = new Entity("axisGizmo") { Tag = HelperTag }
                .AddComponent(new Transform2D())
                .AddComponent(new Sprite(context.FindScene<AxisScene>().Target))
                .AddComponent(new SpriteGUIDrawable(DefaultLayers.GUI));
            this.viewCube = new Entity("viewCube") { Tag = HelperTag }
                .AddComponent(new Transform2D())
                .AddComponent(new Sprite(viewHelperScene.RenderTarget))
                .AddComponent(new SpriteGUIDrawable(DefaultLayers.GUI))
                .AddComponent(new RectangleCollider2D())
                .AddComponent(new RenderTargetMouseInteraction(viewHelperScene));
            this.coordinates = new Entity("coordinatesHelper") { Tag = HelperTag }
                .AddComponent(new Transform2D())
                .AddComponent(new CoordinatesHelperDrawable(DefaultLayers.GUI));
            this.EntityManager.Add(this.axisGizmo);
            this.EntityManager.Add(this.viewCube);
            this.EntityManager.Add(this.coordinates);

            this.AddSceneBehavior(new EditorSceneBehavior(), SceneBehavior.Order.PostUpdate);

            this.Mode = Modes.mode3D;
            this.CurrentHelper = this.Helpers[HelperType.Move3D];
        }

        /// <summary>
        /// Adds the entities of a scene or prefab.
        /// </summary>
        /// <param name="entitiesVM">The root entities; null adds none.</param>
        public void CreateEntitiesCollection(List<EntityVM> entitiesVM)
        {
            if (entitiesVM == null)
            {
                return;
            }

            foreach (var entityVM in entitiesVM)
            {
                var entity = entityVM.Model.Entity;
                this.EntityManager.Add(entity);
                this.sceneEntities.Add(entity);
                this.AddFacades(entity);
            }
        }

        /// <summary>
        /// Takes the scene's entities out of the view, keeping them whole for their view models.
        /// </summary>
        public void DetachAllEntities()
        {
            this.ClearEntitySelection();
            foreach (var entity in this.sceneEntities.ToList())
            {
                this.RemoveFacades(entity);
                this.EntityManager.Detach(entity);
            }

            this.sceneEntities.Clear();
        }

        /// <summary>
        /// Removes the scene's entities from the view and disposes them, as a closed project does.
        /// </summary>
        public void RemoveAllEntities()
        {
            this.ClearEntitySelection();
            foreach (var entity in this.sceneEntities.ToList())
            {
                this.RemoveFacades(entity);
                this.EntityManager.Remove(entity);
            }

            this.sceneEntities.Clear();
            this.lockedEntities.Clear();
        }

        /// <summary>
        /// Shows or hides a layer.
        /// </summary>
        /// <param name="layerId">The layer id.</param>
        /// <param name="isVisible">Whether it is shown.</param>
        public void SetVisibilityLayer(int layerId, bool isVisible)
        {
            var layer = this.RenderManager.FindLayer(layerId);
            if (layer != null)
            {
                layer.IsVisible = isVisible;
            }
        }

        #endregion

        #region Create entities

        public Entity CreateEmptyEntity(CreateEmptyEntityMessage message)
        {
            var entity = message.Type == CreateEmptyEntityMessage.Types.Empty2D
                ? new Entity("entity2D").AddComponent(new Transform2D())
                : new Entity("entity3D").AddComponent(new Transform3D());
            return this.AddNewEntity(entity, message.Parent);
        }

        public Entity CreateText3D(CreateText3DMessage message)
        {
            return this.AddNewEntity(new Entity("text3D").AddComponent(new Transform3D()).AddComponent(new TextComponent() { Text = "Text" }).AddComponent(new TextRenderer3D()), message.Parent);
        }

        public Entity CreateText2D(CreateText2DMessage message)
        {
            return this.AddNewEntity(new Entity("text2D").AddComponent(new Transform2D()).AddComponent(new TextComponent() { Text = "Text" }).AddComponent(new TextRenderer2D()), message.Parent);
        }

        /// <summary>
        /// Creates a primitive: its mesh, a white material and a renderer.
        /// </summary>
        /// <param name="primitive">The primitive.</param>
        /// <param name="parent">The parent, or null for a root entity.</param>
        /// <returns>The entity.</returns>
        public Entity CreatePrimitive(CreatePrimitiveMessage.PrimitiveType primitive, EntityVM parent)
        {
            MeshComponent mesh;
            switch (primitive)
            {
                case CreatePrimitiveMessage.PrimitiveType.Cone: mesh = new ConeMesh(); break;
                case CreatePrimitiveMessage.PrimitiveType.Cube: mesh = new CubeMesh(); break;
                case CreatePrimitiveMessage.PrimitiveType.Cylinder: mesh = new CylinderMesh(); break;
                case CreatePrimitiveMessage.PrimitiveType.Plane: mesh = new PlaneMesh(); break;
                case CreatePrimitiveMessage.PrimitiveType.Sphere: mesh = new SphereMesh(); break;
                case CreatePrimitiveMessage.PrimitiveType.Torus: mesh = new TorusMesh(); break;
                case CreatePrimitiveMessage.PrimitiveType.Capsule: mesh = new CapsuleMesh(); break;
                case CreatePrimitiveMessage.PrimitiveType.Pyramid: mesh = new PyramidMesh(); break;
                case CreatePrimitiveMessage.PrimitiveType.Teapot: mesh = new TeapotMesh(); break;
                default: throw Missing(primitive + " mesh");
            }

            var entity = new Entity(primitive.ToString().ToLowerInvariant())
                .AddComponent(new Transform3D())
                .AddComponent(new MaterialComponent { Material = new StandardMaterial(Color.White, DefaultLayers.Opaque) })
                .AddComponent(mesh)
                .AddComponent(new MeshRenderer());
            return this.AddNewEntity(entity, parent);
        }

        /// <summary>
        /// Creates a line of a kind with its default points: a 3D line about the origin in the XY
        /// plane, two units wide, or a 2D line of two hundred pixels from the origin down and to
        /// the right.
        /// </summary>
        /// <param name="line">The kind of line.</param>
        /// <param name="parent">The parent, or null for a root entity.</param>
        /// <param name="is3D">Whether the line is drawn in the 3D world.</param>
        /// <returns>The entity.</returns>
        public Entity CreateLine(CreateLineMessage.LineType line, EntityVM parent, bool is3D)
        {
            var type = (WaveEngine.Components.Lines.LineType)Enum.Parse(typeof(WaveEngine.Components.Lines.LineType), line.ToString());
            Vector3[] points;
            switch (type)
            {
                case WaveEngine.Components.Lines.LineType.Bezier:
                    points = new[] { new Vector3(-1, 0, 0), new Vector3(-0.5f, 1, 0), new Vector3(0.5f, -1, 0), new Vector3(1, 0, 0) };
                    break;
                case WaveEngine.Components.Lines.LineType.Polygon:
                    points = Enumerable.Range(0, 5).Select(i => new Vector3((float)Math.Sin(i * MathHelper.TwoPi / 5), (float)Math.Cos(i * MathHelper.TwoPi / 5), 0)).ToArray();
                    break;
                case WaveEngine.Components.Lines.LineType.Rectangle:
                    points = new[] { new Vector3(-1, -0.5f, 0), new Vector3(1, 0.5f, 0) };
                    break;
                case WaveEngine.Components.Lines.LineType.Arc:
                    points = new[] { Vector3.Zero, Vector3.UnitX, Vector3.UnitY };
                    break;
                default:
                    points = new[] { new Vector3(-1, 0, 0), new Vector3(1, 0, 0) };
                    break;
            }

            string name = line.ToString().ToLowerInvariant() + (is3D ? "3D" : "2D");
            var entity = is3D
                ? new Entity(name).AddComponent(new Transform3D()).AddComponent(new WaveEngine.Components.Lines.Line3D { Type = type, Points = points.ToList() })
                : new Entity(name).AddComponent(new Transform2D()).AddComponent(new WaveEngine.Components.Lines.Line2D { Type = type, Points = points.Select(p => new Vector2(p.X + 1, 1 - p.Y) * 100).ToList() });
            return this.AddNewEntity(entity, parent);
        }

        public Entity CreateParticle3D(EntityVM parent)
        {
            return this.AddNewEntity(new Entity("particles3D").AddComponent(new Transform3D()).AddComponent(new ParticleSystem3D()).AddComponent(new ParticleSystemRenderer3D()), parent);
        }

        public Entity CreateParticle2D(EntityVM parent)
        {
            return this.AddNewEntity(new Entity("particles2D").AddComponent(new Transform2D()).AddComponent(new ParticleSystem2D()).AddComponent(new ParticleSystemRenderer2D()), parent);
        }

        public Entity CreateTriggerVolume(EntityVM parent)
        {
            var entity = new Entity("trigger")
                .AddComponent(new Transform3D())
                .AddComponent(new BoxCollider3D())
                .AddComponent(new TriggerVolume3D());
            return this.AddNewEntity(entity, parent);
        }

        public Entity CreateEmptySprite(EntityVM parent)
        {
            var entity = new Entity("sprite")
                .AddComponent(new Transform2D())
                .AddComponent(new Sprite())
                .AddComponent(new SpriteRenderer());
            return this.AddNewEntity(entity, parent);
        }

        public Entity Create3DSound(EntityVM parent)
        {
            return this.AddNewEntity(new Entity("sound3D").AddComponent(new Transform3D()).AddComponent(new SoundEmitter3D()), parent);
        }

        /// <summary>
        /// Creates a camera with the editor's default lens values.
        /// </summary>
        /// <param name="type">The kind of camera.</param>
        /// <param name="parent">The parent, or null for a root entity.</param>
        /// <returns>The entity.</returns>
        public Entity CreateCamera(CameraType type, EntityVM parent)
        {
            Entity entity;
            switch (type)
            {
                case CameraType.FixedCamera3D:
                    entity = new FixedCamera3D("camera3D", new Vector3(0, 2, 10), Vector3.Zero).Entity;
                    break;
                case CameraType.ViewCamera3D:
                    entity = new ViewCamera3D("viewCamera3D", new Vector3(0, 2, 10), Vector3.Zero).Entity;
                    break;
                case CameraType.FreeCamera3D:
                    entity = new FreeCamera3D("freeCamera3D", new Vector3(0, 2, 10), Vector3.Zero).Entity;
                    break;
                case CameraType.FixedCamera2D:
                    entity = new FixedCamera2D("camera2D").Entity;
                    break;
                case CameraType.FreeCamera2D:
                    entity = new FreeCamera2D("freeCamera2D").Entity;
                    break;
                default:
                    throw Missing(type.ToString());
            }

            var camera3D = entity.FindComponent<Camera3D>(false);
            if (camera3D != null)
            {
                camera3D.FieldOfView = this.DefaultCameraFOV;
                camera3D.NearPlane = this.DefaultCameraNearPlane;
                camera3D.FarPlane = this.DefaultCameraFarPlane;
            }

            return this.AddNewEntity(entity, parent);
        }

        public Entity CreateLight(LightType type, EntityVM parent)
        {
            LightProperties light;
            switch (type)
            {
                case LightType.Directional: light = new DirectionalLightProperties(); break;
                case LightType.Spot: light = new SpotLightProperties(); break;
                default: light = new PointLightProperties(); break;
            }

            var entity = new Entity(type.ToString().ToLowerInvariant() + "Light")
                .AddComponent(new Transform3D { Position = new Vector3(0, 2, 0) })
                .AddComponent(light);
            return this.AddNewEntity(entity, parent);
        }

        /// <summary>
        /// Creates an entity that draws a model asset: each of its materials mapped to the .wmat
        /// that the import wrote for it (beside the model or in the Materials folder there), the
        /// rest white.
        /// </summary>
        /// <param name="asset">The model asset.</param>
        /// <returns>The entity.</returns>
        public Entity LoadMeshes(AssetVM asset)
        {
            var folder = asset.ParentFolder;
            var files = folder == null ? new List<MaterialVM>() : folder.MaterialsVM.Concat(folder.FoldersVM.Where(f => f.Name == "Materials").SelectMany(f => f.MaterialsVM)).ToList();
            var map = new MaterialsMap();
            foreach (var material in ((WaveEngine.Framework.Models.Assets.ModelAssetModel)asset.Asset).Materials)
            {
                var file = files.FirstOrDefault(m => m.NameWithoutExtension == material.Name);
                if (file != null)
                {
                    map.Materials[material.Name] = file.ExportPath;
                }
            }

            var entity = new Entity(asset.NameWithoutExtension)
                .AddComponent(new Transform3D())
                .AddComponent(new MaterialComponent { Material = new StandardMaterial(Color.White, DefaultLayers.Opaque) })
                .AddComponent(map)
                .AddComponent(new MeshComponent { ModelPath = asset.ExportPaths[0].Path })
                .AddComponent(new MeshRenderer());
            return this.AddNewEntity(entity, null);
        }

        public Entity CreateSprite(AssetVM asset, Vector2 mousePosition)
        {
            var entity = new Entity(asset.NameWithoutExtension)
                .AddComponent(new Transform2D { Position = this.ToWorld2D(mousePosition) })
                .AddComponent(new Sprite(asset.ExportPaths[0].Path))
                .AddComponent(new SpriteRenderer());
            return this.AddNewEntity(entity, null);
        }

        public Entity CreateSpriteSheet(AssetVM asset, Vector2 mousePosition)
        {
            var sheet = (WaveEngine.Framework.Models.Assets.SpriteSheetModel)asset.Asset;
            var entity = new Entity(asset.NameWithoutExtension)
                .AddComponent(new Transform2D { Position = this.ToWorld2D(mousePosition) })
                .AddComponent(new SpriteAtlas(asset.ExportPaths[0].Path, sheet.Resources?.Keys.FirstOrDefault()))
                .AddComponent(new SpriteAtlasRenderer(DefaultLayers.Alpha));
            return this.AddNewEntity(entity, null);
        }

        /// <summary>
        /// Creates an entity that draws a dropped TMX map, its top left corner at the drop point.
        /// The images of its tilesets must be textures of the project.
        /// </summary>
        /// <param name="asset">The TMX asset.</param>
        /// <param name="mousePosition">The drop point.</param>
        /// <returns>The entity.</returns>
        public Entity CreateTiledMap(AssetVM asset, Vector2 mousePosition)
        {
            var map = new WaveEngine.Components.TiledMap.TiledMap { TmxPath = asset.RelativePath };
            using (var stream = System.IO.File.OpenRead(asset.FullPath))
            {
                map.Load(stream, image =>
                {
                    string imagePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(asset.FullPath), image));
                    string texture = WaveEditorServices.ProjectService.CurrentProject.Assets.Values
                        .FirstOrDefault(a => a.Asset is WaveEngine.Framework.Models.Assets.TextureModel && System.IO.Path.GetFullPath(a.FullPath) == imagePath)?.ExportPaths?.FirstOrDefault()?.Path;
                    if (texture == null)
                    {
                        throw new System.IO.FileNotFoundException("The tileset image " + image + " of " + asset.Name + " is not an exported texture of the project.", imagePath);
                    }

                    return texture;
                });
            }

            var entity = new Entity(asset.NameWithoutExtension)
                .AddComponent(new Transform2D { Position = this.ToWorld2D(mousePosition) })
                .AddComponent(map);
            return this.AddNewEntity(entity, null);
        }

        /// <summary>
        /// Creates an entity that holds a dropped skeleton and the atlas beside it, at the drop
        /// point.
        /// </summary>
        /// <param name="asset">The skeleton asset.</param>
        /// <param name="mousePosition">The drop point.</param>
        /// <returns>The entity.</returns>
        public Entity CreateSkeletalSpine(AssetVM asset, Vector2 mousePosition)
        {
            var entity = new Entity(asset.NameWithoutExtension)
                .AddComponent(new Transform2D { Position = this.ToWorld2D(mousePosition) })
                .AddComponent(new WaveEngine.Spine.SkeletalAnimation { SkeletonPath = asset.RelativePath, AtlasPath = System.IO.Path.ChangeExtension(asset.RelativePath, ".atlas") });
            return this.AddNewEntity(entity, null);
        }

        /// <summary>
        /// Gives the model entity under the mouse a dropped material: its material component
        /// takes the .wmat's path.
        /// </summary>
        /// <param name="material">The material.</param>
        /// <param name="mousePosition">The drop point.</param>
        public void LoadMaterial(MaterialVM material, Vector2 mousePosition)
        {
            var target = this.Pick(mousePosition);
            var materialComponent = target?.FindComponent<MaterialComponent>();
            if (materialComponent != null)
            {
                materialComponent.MaterialPath = material.ExportPath;
                WaveEditorServices.ProjectService.MadeChanges = true;
            }
        }

        /// <summary>
        /// Adds an instance of a prefab as a root entity, with undo.
        /// </summary>
        /// <param name="prefab">The prefab.</param>
        /// <param name="mousePosition">The drop point.</param>
        public void CreatePrefabInstance(PrefabVM prefab, Vector2 mousePosition)
        {
            var model = PrefabInstanceModel.Factory(prefab.Model, prefab.FullPath);
            var entity = this.AddNewEntity(model.Entity, null);
            this.AddToSceneWithUndo(entity, model);
        }

        /// <summary>
        /// Undoes the changes of a prefab instance and shows it again.
        /// </summary>
        /// <param name="prefabInstance">The instance.</param>
        public void RevertPrefab(PrefabInstanceModel prefabInstance)
        {
            string path = prefabInstance.EntityPath;
            prefabInstance.Reset();
            prefabInstance.RecreateEntity();
            this.RecreateEntity(path, prefabInstance.Entity);
            WaveEditorServices.ProjectService.CurrentScene.AddEntity(path, prefabInstance);
        }

        #endregion

        #region Entities

        /// <summary>
        /// Puts an entity rebuilt by undo or redo in place of the one at a path, or at that path
        /// if none is there.
        /// </summary>
        /// <param name="entityPath">The path.</param>
        /// <param name="entity">The entity.</param>
        public void RecreateEntity(string entityPath, Entity entity)
        {
            if (this.EntityManager.Find(entityPath) != null)
            {
                this.RemoveEntity(entityPath);
            }

            int separator = entityPath.LastIndexOf(Entity.PathSeparatorChar);
            var parent = separator < 0 ? null : this.EntityManager.Find(entityPath.Substring(0, separator));
            if (parent != null)
            {
                parent.AddChild(entity);
            }
            else
            {
                this.EntityManager.Add(entity);
                this.sceneEntities.Add(entity);
            }

            this.AddFacades(entity);
        }

        /// <summary>
        /// Removes the entity at a path and its facades.
        /// </summary>
        /// <param name="entityPath">The path.</param>
        public void RemoveEntity(string entityPath)
        {
            var entity = this.EntityManager.Find(entityPath);
            if (entity == null)
            {
                return;
            }

            if (this.selectedEntities.Contains(entity))
            {
                this.ClearEntitySelection();
            }

            this.RemoveFacades(entity);
            this.lockedEntities.Remove(entity);
            if (this.sceneEntities.Remove(entity))
            {
                this.EntityManager.Remove(entity);
            }
            else
            {
                entity.Parent?.RemoveChild(entity.Name);
            }
        }

        /// <summary>
        /// Removes the selected entities, with undo, as the entity hierarchy's delete does.
        /// </summary>
        public void RemoveSelectedEntity()
        {
            var scene = WaveEditorServices.ProjectService.CurrentScene;
            var removed = new List<RemoveEntityCommand.RemoveInfo>();
            foreach (var entity in this.selectedEntities)
            {
                var entityVM = scene?.FindEntity(entity.EntityPath);
                if (entityVM != null)
                {
                    removed.Add(new RemoveEntityCommand.RemoveInfo
                    {
                        EntityPath = entityVM.EntityPath,
                        JsonEntity = WaveEditorServices.SerializationService.SerializeEntity(entityVM.Model),
                    });
                }
            }

            if (removed.Count > 0)
            {
                WaveEditorServices.MessengerService.Send(new RemoveEntityMessage(removed.Select(r => r.EntityPath).ToList()));
                WaveEditorServices.UndoRedoService.Push(new RemoveEntityCommand(removed));
            }
        }

        /// <summary>
        /// Moves an entity under another parent, or to the root when the parent is null.
        /// </summary>
        /// <param name="parent">The new parent.</param>
        /// <param name="child">The entity.</param>
        /// <param name="index">Its place among its new siblings, or -1.</param>
        public void AddChildEntity(EntityVM parent, EntityVM child, int index)
        {
            var scene = WaveEditorServices.ProjectService.CurrentScene;
            var entity = child.Model.Entity;
            this.ClearEntitySelection();
            this.RemoveFacades(entity);

            if (child.Parent == null)
            {
                scene.RemoveEntity(child);
                this.sceneEntities.Remove(entity);
                this.EntityManager.Detach(entity);
            }

            if (parent != null)
            {
                parent.AddChild(child, index);
            }
            else
            {
                child.Parent.DetachChild(child);
                scene.AddEntity(child, index, -1);
                this.EntityManager.Add(entity);
                this.sceneEntities.Add(entity);
            }

            this.AddFacades(entity);
            this.SelectEntity(new List<string> { entity.EntityPath });
        }

        public void MoveEntity3D(string entityPath, Vector3 position)
        {
            this.Transform<Transform3D>(entityPath, t => t.LocalPosition = position);
        }

        public void RotateEntity3D(string entityPath, Quaternion orientation)
        {
            this.Transform<Transform3D>(entityPath, t => t.LocalOrientation = orientation);
        }

        public void ScaleEntity3D(string entityPath, Vector3 scale)
        {
            this.Transform<Transform3D>(entityPath, t => t.LocalScale = scale);
        }

        public void MoveEntity2D(string entityPath, Vector2 position)
        {
            this.Transform<Transform2D>(entityPath, t => t.LocalPosition = position);
        }

        public void RotateEntity2D(string entityPath, float rotation)
        {
            this.Transform<Transform2D>(entityPath, t => t.LocalRotation = rotation);
        }

        public void ScaleEntity2D(string entityPath, Vector2 scale)
        {
            this.Transform<Transform2D>(entityPath, t => t.LocalScale = scale);
        }

        #endregion

        #region Selection

        /// <summary>
        /// Selects the entities at the paths and links the current manipulator to them.
        /// </summary>
        /// <param name="entityPaths">The paths.</param>
        public void SelectEntity(List<string> entityPaths)
        {
            this.Deselect();
            foreach (var path in entityPaths)
            {
                var entity = this.EntityManager.Find(path);
                if (entity != null && !this.selectedEntities.Contains(entity))
                {
                    this.selectedEntities.Add(entity);
                }
            }

            this.LinkHelper();
        }

        /// <summary>
        /// Clears the selection and hides the manipulator.
        /// </summary>
        public void ClearEntitySelection()
        {
            this.Deselect();
            this.LinkHelper();
        }

        /// <summary>
        /// Locks or unlocks the selected entities: a locked entity gets no manipulator.
        /// </summary>
        /// <param name="isLocked">Whether they are locked.</param>
        public void LockSelectedEntity(bool isLocked)
        {
            foreach (var entity in this.selectedEntities)
            {
                if (isLocked)
                {
                    this.lockedEntities.Add(entity);
                }
                else
                {
                    this.lockedEntities.Remove(entity);
                }
            }

            this.LinkHelper();
        }

        #endregion

        #region Clipboard

        public void CopySelectedEntity()
        {
            var entityVM = this.SelectedEntityVM();
            if (entityVM != null)
            {
                WaveEditorServices.ClipboardService.Copy(entityVM);
            }
        }

        public void CutSelectedEntity()
        {
            var entityVM = this.SelectedEntityVM();
            if (entityVM != null)
            {
                WaveEditorServices.ClipboardService.Cut(entityVM);
            }
        }

        /// <summary>
        /// Adds a copy of the entity on the clipboard under a parent, with undo; a cut entity is
        /// removed from its place.
        /// </summary>
        /// <param name="parent">The parent, or null for a root entity.</param>
        public void PasteCopiedEntity(EntityVM parent)
        {
            var clipboard = WaveEditorServices.ClipboardService;
            var source = clipboard.Value as EntityVM;
            if (source == null || source.IsDisposed)
            {
                return;
            }

            bool cut = clipboard.Action == ClipboardService.ActionType.CUT;
            this.PasteCopy(source, parent);
            if (cut)
            {
                clipboard.Clear();
                WaveEditorServices.MessengerService.Send(new RemoveEntityMessage(new List<string> { source.EntityPath }));
            }
        }

        public void DuplicateSelectedEntity()
        {
            var entityVM = this.SelectedEntityVM();
            if (entityVM != null)
            {
                this.PasteCopy(entityVM, entityVM.Parent);
            }
        }

        #endregion

        #region Private

        private static bool IsEditorLayer(int id)
        {
            return id >= DefaultEditorLayers.Grid3D && id < RenderLayerDescription.UserEditorLayer;
        }

        private static NotSupportedException Missing(string what)
        {
            return new NotSupportedException("This build has no " + what + " to create it with.");
        }

        /// <summary>
        /// Names a new entity so its siblings keep unique names, and adds it under its parent or
        /// as a root entity. Its facade follows once its model has been taken.
        /// </summary>
        private Entity AddNewEntity(Entity entity, EntityVM parent)
        {
            var parentEntity = parent?.Model.Entity;
            var siblings = parentEntity != null ? parentEntity.ChildEntities : this.EntityManager.AllEntities.Where(e => e.Parent == null);
            entity.Name = WaveEditorServices.NameService.NewName(entity.Name, siblings.Select(e => e.Name).ToList());

            if (parentEntity != null)
            {
                parentEntity.AddChild(entity);
            }
            else
            {
                this.EntityManager.Add(entity);
                this.sceneEntities.Add(entity);
            }

            this.pendingFacades.Add(entity);
            return entity;
        }

        /// <summary>
        /// Adds a new entity's model to the current scene, pushes its undo and selects it, as the
        /// game's create handlers do.
        /// </summary>
        private void AddToSceneWithUndo(Entity entity, BaseEntityModel model)
        {
            string json = WaveEditorServices.SerializationService.SerializeEntity(model);
            WaveEditorServices.ProjectService.CurrentScene.AddEntity(entity.EntityPath, model);
            WaveEditorServices.UndoRedoService.Push(new CreateEntityCommand(new CreateEntityCommand.CreateInfo { EntityPath = entity.EntityPath, JsonEntity = json }));

            var path = new List<string> { entity.EntityPath };
            this.SelectEntity(path);
            WaveEditorServices.MessengerService.Send(this, new SelectEntityMessage(path));
        }

        private void PasteCopy(EntityVM source, EntityVM parent)
        {
            var model = WaveEditorServices.SerializationService.DeserializeEntity(WaveEditorServices.SerializationService.SerializeEntity(source.Model));
            if (model == null)
            {
                return;
            }

            var entity = this.AddNewEntity(model.Entity, parent);
            this.AddToSceneWithUndo(entity, model);
        }

        private EntityVM SelectedEntityVM()
        {
            var entity = this.selectedEntities.LastOrDefault();
            return entity == null ? null : WaveEditorServices.ProjectService.CurrentScene?.FindEntity(entity.EntityPath);
        }

        private void Transform<T>(string entityPath, Action<T> change)
            where T : Transform3D
        {
            var transform = this.EntityManager.Find(entityPath)?.FindComponent<T>();
            if (transform != null)
            {
                change(transform);
            }
        }

        private void Deselect()
        {
            foreach (var entity in this.selectedEntities)
            {
                this.FacadeOf(entity).FindComponent<SelectBehavior>(false)?.OnDeselect();
            }

            this.selectedEntities.Clear();
        }

        /// <summary>
        /// Links the current manipulator to the unlocked selected entities (or their facades), or
        /// hides it when there are none.
        /// </summary>
        private void LinkHelper()
        {
            if (this.currentHelper == null)
            {
                return;
            }

            var targets = this.selectedEntities.Where(e => !this.lockedEntities.Contains(e)).Select(this.FacadeOf).ToList();
            this.currentHelper.Visible = false;
            this.currentHelper.LinkTo(targets);
        }

        private Entity FacadeOf(Entity entity)
        {
            Entity facade;
            return this.facades.TryGetValue(entity, out facade) ? facade : entity;
        }

        /// <summary>
        /// Gives an entity and its children the facades their kind has: cameras, lights and
        /// trigger volumes get an icon that can be picked and that the entity follows.
        /// </summary>
        private void AddFacades(Entity entity)
        {
            foreach (var child in entity.ChildEntities.ToList())
            {
                this.AddFacades(child);
            }

            if (this.facades.ContainsKey(entity))
            {
                return;
            }

            Entity facade;
            var entityType = EntityVM.GetEntityType(entity);
            if (entityType == EntityVM.EntityTypes.Camera)
            {
                // The editor shows the scene through its own viewport cameras; Play and Build save
                // the scene's cameras switched on (SceneVM.ActiveDefaultCamera).
                entity.FindComponent<Camera>(false).IsActive = false;
                facade = entity.FindComponent<Camera2D>() != null ? new CameraHelper2D(entity).Entity : new CameraHelper3D(entity).Entity;
            }
            else if (entityType == EntityVM.EntityTypes.PointLight)
            {
                facade = this.IconFacade(entity, ViewportResources.PointLight, new PointLightDrawable(), new LightSelectBehavior());
            }
            else if (entityType == EntityVM.EntityTypes.DirectionalLight)
            {
                facade = this.IconFacade(entity, ViewportResources.DirectionalLight, new DirectionalLightDrawable(), new LightSelectBehavior());
            }
            else if (entityType == EntityVM.EntityTypes.SpotLight)
            {
                facade = this.IconFacade(entity, ViewportResources.SpotLight, new SpotLightDrawable(), new LightSelectBehavior());
            }
            else if (entityType == EntityVM.EntityTypes.Trigger)
            {
                facade = this.IconFacade(entity, ViewportResources.TriggerVolume, new TriggerVolumeDrawable(), new TriggerVolumeSelectBehavior());
            }
            else
            {
                return;
            }

            this.facades.Add(entity, facade);
            this.EntityManager.Add(facade);
            entity.AddComponent(new FollowingBehavior(facade));
        }

        private Entity IconFacade(Entity entity, Texture2D icon, LightDrawable drawable, SelectBehavior select)
        {
            var transform = entity.FindComponent<Transform3D>();
            drawable.IsVisible = false;

            // The cube, not drawn, gives the collider its box, as on a camera's facade.
            return new Entity { Tag = FacadeEntity }
                .AddComponent(new Transform3D { Position = transform.Position, Orientation = transform.Orientation })
                .AddComponent(new EditorBoxCollider3D())
                .AddComponent(new CubeMesh())
                .AddComponent(new FacadeEntityData { OriginalEntity = entity })
                .AddComponent(new Billboard(icon) { IsGlobalAsset = true })
                .AddComponent(new BillboardRenderer(DefaultEditorLayers.Billboard))
                .AddComponent(new BillboardBehavior())
                .AddComponent(select)
                .AddComponent(drawable);
        }

        private void RemoveFacades(Entity entity)
        {
            foreach (var child in entity.ChildEntities.ToList())
            {
                this.RemoveFacades(child);
            }

            this.pendingFacades.Remove(entity);
            Entity facade;
            if (this.facades.TryGetValue(entity, out facade))
            {
                this.facades.Remove(entity);
                entity.RemoveComponent<FollowingBehavior>();
                this.EntityManager.Remove(facade);
            }
        }

        private static bool Contains(Transform2D transform, Vector2 point)
        {
            float width = transform.Rectangle.Width * transform.Scale.X;
            float height = transform.Rectangle.Height * transform.Scale.Y;
            var position = transform.Position;
            float left = position.X - (transform.Origin.X * width);
            float top = position.Y - (transform.Origin.Y * height);
            return point.X >= left && point.X <= left + width && point.Y >= top && point.Y <= top + height;
        }

        private Vector2 ToWorld2D(Vector2 screenPosition)
        {
            var source = new Vector3(screenPosition.X, screenPosition.Y, 0);
            Vector3 result;
            this.ViewportCamera2D.Unproject(ref source, out result);
            return result.ToVector2();
        }

        /// <summary>
        /// Finds the entity under a point of the view: in 3D the nearest scene model or facade that
        /// the mouse ray crosses, in 2D the topmost sprite whose rectangle holds the point.
        /// </summary>
        private Entity Pick(Vector2 screenPosition)
        {
            if (this.mode == Modes.mode2D)
            {
                var world = this.ToWorld2D(screenPosition);
                return this.EntityManager.AllEntities
                    .Where(e => e.Tag == null && e.FindComponent<Drawable2D>(false) != null)
                    .Select(e => e.FindComponent<Transform2D>())
                    .Where(t => t != null && Contains(t, world))
                    .OrderByDescending(t => t.DrawOrder)
                    .Select(t => t.Owner)
                    .FirstOrDefault();
            }

            Ray ray;
            this.RenderManager.ActiveCamera3D.CalculateRay(ref screenPosition, out ray);
            Entity best = null;
            float bestDistance = float.MaxValue;
            foreach (var entity in this.EntityManager.AllEntities)
            {
                float? distance = null;
                if (entity.Tag == FacadeEntity)
                {
                    distance = entity.FindComponent<EditorBoxCollider3D>()?.Intersects(ref ray);
                }
                else if (entity.Tag == null || !entity.Tag.Contains("Helper"))
                {
                    var model = entity.FindComponent<BaseModel>(false);
                    var transform = entity.FindComponent<Transform3D>();
                    if (model != null && transform != null && model.BoundingBox.HasValue)
                    {
                        var box = BoundingOrientedBox.CreateFromBoundingBox(model.BoundingBox.Value);
                        box.Center = Vector3.Transform(box.Center, transform.WorldTransform);
                        box.HalfExtent = box.HalfExtent * transform.Scale;
                        box.Orientation = transform.Orientation;
                        distance = box.Intersects(ref ray);
                    }
                }

                if (distance.HasValue && distance.Value < bestDistance)
                {
                    bestDistance = distance.Value;
                    best = entity;
                }
            }

            return best == null ? null : best.FindComponent<FacadeEntityData>()?.OriginalEntity ?? best;
        }

        #endregion

        /// <summary>
        /// The scene's own step after each update: facades for the entities created since the last
        /// one, the corner entities kept in their corners, and the selection of the entity under a
        /// click.
        /// </summary>
        private class EditorSceneBehavior : SceneBehavior
        {
            private bool leftWasPressed;

            protected override void ResolveDependencies()
            {
            }

            protected override void Update(TimeSpan gameTime)
            {
                var scene = (EditorScene)this.Scene;
                foreach (var entity in scene.pendingFacades.ToList())
                {
                    scene.AddFacades(entity);
                }

                // A new entity, selected before its facade was made, is linked to its facade.
                if (scene.pendingFacades.Any(scene.selectedEntities.Contains))
                {
                    scene.LinkHelper();
                }

                scene.pendingFacades.Clear();

                var platform = WaveServices.Platform;
                scene.axisGizmo.FindComponent<Transform2D>().Y = platform.ScreenHeight - 100;
                scene.viewCube.FindComponent<Transform2D>().X = platform.ScreenWidth - 100;
                scene.coordinates.FindComponent<Transform2D>().Position = new Vector2(10, platform.ScreenHeight - 30);
                scene.CameraPreviewRender.FindComponent<Transform2D>().Position = new Vector2(platform.ScreenWidth - scene.CameraPreview.Width, platform.ScreenHeight - scene.CameraPreview.Height);

                var mouse = WaveServices.Input.MouseState;
                bool pressed = mouse.LeftButton == WaveEngine.Common.Input.ButtonState.Pressed;
                if (pressed && !this.leftWasPressed && scene.RenderManager.ActiveCamera3D != null)
                {
                    var picked = scene.Pick(new Vector2(mouse.X, mouse.Y));
                    if (picked != null && !scene.selectedEntities.Contains(picked))
                    {
                        Helper3DBehavior.SelectionClickFlag = true;
                        var path = new List<string> { picked.EntityPath };
                        scene.SelectEntity(path);
                        WaveEditorServices.MessengerService.Send(scene, new SelectEntityMessage(path));
                    }
                }

                this.leftWasPressed = pressed;
            }
        }
    }
}
