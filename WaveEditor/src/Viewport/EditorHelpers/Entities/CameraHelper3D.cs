using WaveEditor.Core;
using WaveEditor.Core.Helpers;
using WaveEditor.Viewport.EditorHelpers.Entities.Behaviors;
using WaveEditor.Viewport.EditorHelpers.Entities.Components;
using WaveEditor.Viewport.EditorHelpers.Entities.Drawables;
using WaveEditor.Viewport.Resources;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Components.Shared.Graphics3D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;

namespace WaveEditor.Viewport.EditorHelpers.Entities
{
    /// <summary>
    /// Entity facade for <see cref="Camera3D"/> <see cref="Entity"/>.
    /// </summary>
    public class CameraHelper3D : BaseDecorator
    {
        /// <summary>
        /// This property is write-only. Each set looks up the CameraDrawable again and toggles its
        /// visibility, so the frustum shows or hides without rebuilding the facade.
        /// </summary>
        public bool DrawFrustum
        {
            set
            {
                this.entity.FindComponent<CameraDrawable>().IsVisible = value;
            }
        }

        public CameraHelper3D(Entity camera)
        {
            var cameraTransform = camera.FindComponent<Transform3D>();
            var camera3D = camera.FindComponent<Camera3D>(false);

            // Position and orientation are copied from the camera when the facade is built. The
            // drawable has frustum culling turned off and no debug bounding box.
            this.entity = new Entity
            {
                Tag = EditorScene.FacadeEntity
            }
                .AddComponent(new Transform3D()
                {
                    Position = cameraTransform.Position,
                    Orientation = cameraTransform.Orientation,
                    Scale = new Vector3(0.75f)
                })
                .AddComponent(new EditorBoxCollider3D())
                .AddComponent(new FacadeEntityData()
                {
                    OriginalEntity = camera
                })
                .AddComponent(new CubeMesh())
                .AddComponent(new Billboard(ViewportResources.Camera)
                {
                    IsGlobalAsset = true
                })
                    .AddComponent(new BillboardBehavior())
                    .AddComponent(new WaveEditor.Viewport.EditorHelpers.Entities.Behaviors.CameraSelectBehavior())
                    .AddComponent(new BillboardRenderer(DefaultEditorLayers.Billboard)
                    {
                        DebugBoundingbox = false
                    })
                .AddComponent(new CameraDrawable()
                {
                    Camera = camera3D,
                    FrustumCullingEnabled = false,
                    DebugBoundingbox = false
                });
        }
    }
}
