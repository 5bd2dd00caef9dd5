/*
 * Renders an axis gizmo into a small off-screen render target that mirrors the orientation of the
 * editor viewport. AxisScene sets up the target, a 3D camera and a 2D camera that both draw into
 * it, and an entity with an AxisDrawable. After each update, AxisSceneBehavior moves the 3D camera
 * so it views the origin from the direction the viewport camera is looking.
 */
using WaveEditor.Core.Helpers;
using WaveEditor.Viewport.EditorHelpers.Entities.Drawables;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Cameras;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Services;
using WaveEngine.Components.Graphics3D;
using System;
using WaveEngine.Framework;

namespace WaveEditor.Viewport.EditorHelpers.Scenes
{
    public class AxisScene : WaveEngine.Framework.Scene
    {
        public RenderTarget Target;
        public FixedCamera3D Camera;

        protected override void CreateScene()
        {
            DefaultEditorLayers.AddDefaultLayers(this.RenderManager);

            this.Target = WaveServices.GraphicsDevice.RenderTargets.CreateRenderTarget(100, 100, PixelFormat.R8G8B8A8);
            // The virtual screen is sized to the 100 by 100 target, so the scene's layout matches
            // the texture it renders into.
            this.VirtualScreenManager.Activate(this.Target.Width, this.Target.Height, StretchMode.Fill, true);

            this.Camera = new FixedCamera3D("camera3d", Vector3.UnitZ, Vector3.Zero)
            {
                FieldOfView = 0.62831855f,
                BackgroundColor = Color.Transparent,
                RenderTarget = this.Target
            };

            // The small Z component keeps the up vector from being exactly parallel to the view
            // direction when the camera looks straight along the Y axis.
            this.Camera.Entity.FindComponent<Camera3D>().UpVector = new Vector3(0, 1, 0.0001f);

            this.EntityManager.Add(this.Camera);

            // 2D Camera
            var camera2D = new FixedCamera2D("camera2D")
            {
                ClearFlags = WaveEngine.Common.Graphics.ClearFlags.Depth,
                CameraOrder = 1,
                RenderTarget = this.Target,
            };

            // The 2D camera clears only depth, so it draws over the 3D image already in the shared
            // target.
            this.EntityManager.Add(camera2D);

            var axis = new WaveEngine.Framework.Entity()
                .AddComponent(new AxisDrawable());

            this.EntityManager.Add(axis);

            this.AddSceneBehavior(new AxisSceneBehavior(), WaveEngine.Framework.SceneBehavior.Order.PostUpdate);
        }
    }

    public class AxisSceneBehavior : WaveEngine.Framework.SceneBehavior
    {
        public const float DefaultOffset = 4;
        private Camera3D axisCamera;
        private Camera3D viewportCamera;

        protected override void ResolveDependencies()
        {
        }

        protected override void Update(TimeSpan gameTime)
        {
            // Until both cameras are found, the behaviour only looks them up. The frame that finds
            // them does not move the camera yet.
            if (this.viewportCamera == null || this.axisCamera == null)
            {
                this.axisCamera = this.Scene.RenderManager.ActiveCamera3D;

                if (WaveServices.ScreenContextManager.CurrentContext != null)
                {
                    var vieportScene = WaveServices.ScreenContextManager.CurrentContext.FindScene<EditorScene>(true);

                    if (vieportScene != null)
                    {
                        this.viewportCamera = vieportScene.RenderManager.ActiveCamera3D;
                    }
                }
            }
            else
            {
                // Normalising keeps the distance at exactly DefaultOffset. For example, a viewport
                // forward of (0, 0, -1) puts the axis camera at (0, 0, 4) looking at the origin.
                var forward = this.viewportCamera.Transform.WorldTransform.Forward;
                forward.Normalize();

                this.axisCamera.Transform.Position = -forward * DefaultOffset;
                this.axisCamera.Transform.LookAt(Vector3.Zero);
            }
        }
    }
}
