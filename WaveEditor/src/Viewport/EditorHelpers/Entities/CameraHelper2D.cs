using WaveEditor.Core;
using WaveEditor.Core.Helpers;
using WaveEditor.Viewport.EditorHelpers.Entities.Behaviors;
using WaveEditor.Viewport.EditorHelpers.Entities.Components;
using WaveEditor.Viewport.Resources;
using WaveEditor.Viewport.Shared.EditorHelpers.Entities.Components;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Resources;

namespace WaveEditor.Viewport.EditorHelpers.Entities
{
    /// <summary>
    /// Entity facade for <see cref="Camera2D"/> <see cref="Entity"/>.
    /// </summary>
    public class CameraHelper2D : BaseDecorator
    {
        /// <summary>
        /// The main entity transform.
        /// </summary>
        private Transform2D mainTransform;
        private Transform2D backgroundTransform;
        /// <summary>
        /// Reads the VirtualScreen category from the current scene's settings, and gives null when
        /// there is no scene or the scene has no settings.
        /// </summary>
        private VirtualScreenManager VirtualScreen
        {
            get
            {
                var scene = Core.WaveEditorServices.ProjectService.CurrentScene;
                if (scene?.Settings != null)
                {
                    var settings = scene.Settings;
                    if (settings != null)
                    {
                        return settings.Categories["VirtualScreen"] as VirtualScreenManager;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraHelper2D"/> class.
        /// </summary>
        /// <param name="camera">The camera entity.</param>
        public CameraHelper2D(Entity camera)
        {
            var transform2D = camera.FindComponent<Transform2D>();
            var camera2D = camera.FindComponent<Camera2D>();

            // Position and orientation are copied from the camera when the facade is built. The
            // zero rectangle is widened to the virtual screen size later by
            // CameraHelper2DComponent.
            this.mainTransform = new Transform2D()
            {
                Origin = Vector2.Center,
                Position = transform2D.Position,
                Orientation = transform2D.Orientation,
                Rectangle = new RectangleF(0, 0, 0, 0),
                DrawOrder = 10
            };

            // Zero scale hides the background until UpdateSize sets it to the virtual width and
            // height, which stretches the white pixel over the camera area.
            this.backgroundTransform = new Transform2D()
            {
                Origin = Vector2.Center,
                LocalPosition = Vector2.Zero,
                LocalScale = Vector2.Zero,
                LocalDrawOrder = -1
            };

            this.entity = new Entity
            {
                Tag = EditorScene.FacadeEntity
            }
            .AddComponent(this.mainTransform)
            .AddComponent(new CameraHelper2DComponent(
                    camera2D
                ))
            .AddComponent(new FacadeEntityData()
            {
                OriginalEntity = camera
            })
            .AddComponent(new EditorRectangleCollider2D())
            ;

            // The name background must stay as it is, because CameraHelper2DComponent looks this
            // child up by that name in ResolveDependencies.
            var background = new Entity("background")
                .AddComponent(this.backgroundTransform)
                .AddComponent(new Sprite()
                {
					Texture = WaveEngine.Framework.Resources.StaticResources.WhitePixel,
					TintColor = camera2D.BackgroundColor
                })
                .AddComponent(new SpriteRenderer(DefaultEditorLayers.Camera2D))
                ;

            this.entity.AddChild(background);

            // Creates the guizmo entity and adds it as a childentity.
            var guizmoTransform = new WaveEngine.Framework.Graphics.Transform2D()
            {
                Origin = Vector2.Center,
                LocalPosition = Vector2.Zero,
                LocalDrawOrder = -2
            };

            var entityGuizmo = new Entity("icon")
                .AddComponent(guizmoTransform);

            // AddComponent returns the entity, so guizmo is entityGuizmo itself, and that entity
            // is what gets added as a child.
            var guizmo = entityGuizmo
                .AddComponent(new Sprite()
                {
                    Texture = ViewportResources.Camera
                })
                .AddComponent(new SpriteRenderer(DefaultEditorLayers.Camera2D))
                ;

            this.entity.AddChild(guizmo);
        }
    }
}
