/*
 * Renders a clickable view helper into its own render target. A click on one of its parts turns
 * the editor's viewport camera to a preset view. The helper camera follows the editor viewport
 * through the shared AxisSceneBehavior. NotifyMouseEvent casts a ray from the mouse and highlights
 * the nearest part hit. On a left press it calls UpdateViewCamera, which needs the editor camera
 * behaviour that is found once the editor scene has started.
 */
using System;

using WaveEditor.Core.Helpers;
using WaveEditor.Viewport.EditorHelpers.Cameras;
using WaveEditor.Viewport.EditorHelpers.Cameras.Behaviors;
using WaveEditor.Viewport.EditorHelpers.Entities;
using WaveEditor.Viewport.EditorHelpers.Entities.Behaviors;

using WaveEngine.Components.Cameras;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;
using WaveEditor.Core;
using WaveEngine.Framework;
using WaveEngine.Materials;

namespace WaveEditor.Viewport.EditorHelpers.Scenes
{
    public class ViewHelperScene : WaveEngine.Framework.Scene, IMouseNotify
    {
        public RenderTarget RenderTarget;
        public FixedCamera3D Camera;
        private Ray ray;

        private Color defaultColor = Color.LightGray;
        private Color defaultSelectedColor = Color.DarkGray;
        private float? collisionResult;
        private Entity selectedEntity;
        private StandardMaterial selectedEntityMaterial;
        private ViewportCamera3D editorCamera;
        private ViewportCameraBehavior3D editorCameraBehavior;

        protected override void CreateScene()
        {
            DefaultEditorLayers.AddDefaultLayers(this.RenderManager);

            this.RenderTarget = WaveServices.GraphicsDevice.RenderTargets.CreateRenderTarget(100, 100, PixelFormat.R8G8B8A8);
            this.Camera = new ViewCamera3D("camera3d", Vector3.UnitZ, Vector3.Zero)
            {
                FieldOfView = 0.62831855f,
                BackgroundColor = Color.Transparent,
                RenderTarget = this.RenderTarget
            };

            this.Camera.Entity.FindComponent<Camera3D>().UpVector = new Vector3(0, 1, 0.0001f);

            this.EntityManager.Add(this.Camera);

            var viewHelper = new ViewHelper(defaultColor);

            this.EntityManager.Add(viewHelper);

            this.AddSceneBehavior(new AxisSceneBehavior(), WaveEngine.Framework.SceneBehavior.Order.PostUpdate);

            // The editor camera and its behaviour are looked up when the editor scene raises
            // Started. Before that, editorCameraBehavior is null.
            EditorScene editorScene = WaveServices.ScreenContextManager.CurrentContext.FindScene<EditorScene>();

            if (editorScene != null)
            {
                editorScene.Started += (s, o) =>
                {
                    editorCamera = editorScene.EntityManager.Find<ViewportCamera3D>("viewportCamera3D");
                    if (editorCamera != null)
                    {
                        editorCameraBehavior = editorCamera.Entity.FindComponent<ViewportCameraBehavior3D>(true);
                    }
                };
            }
        }

        public void NotifyMouseEvent(Vector2 mousePosition, bool mouseLeftButtonPressed)
        {
            this.RenderManager.ActiveCamera3D.CalculateRay(ref mousePosition, out ray);

            // The part highlighted by the previous call goes back to the default colour, so a
            // highlight lasts only until the next mouse event.
            if (selectedEntity != null)
            {
                selectedEntityMaterial.DiffuseColor = this.defaultColor;
                selectedEntity = null;
            }

            float distance = Single.MaxValue;

            // Keeps the closest hit. With intersections at 4.0 and 2.5, distance ends at 2.5 and
            // that entity is selected. Entities without an EditorBoxCollider3D are ignored.
            foreach (Entity entity in this.EntityManager.AllEntities)
            {
                var col = entity.FindComponent<EditorBoxCollider3D>();

                if (col != null)
                {
                    this.collisionResult = col.Intersects(ref ray);

                    if (this.collisionResult.HasValue && this.collisionResult.Value < distance)
                    {
                        distance = this.collisionResult.Value;
                        this.selectedEntity = entity;
                    }
                }
            }

            if (this.selectedEntity != null)
            {
                // The selected entity must have a MaterialComponent whose material is a
                // StandardMaterial, because its diffuse colour is changed directly.
                this.selectedEntityMaterial = selectedEntity.FindComponent<WaveEngine.Components.Graphics3D.MaterialComponent>().Material as StandardMaterial;
                this.selectedEntityMaterial.DiffuseColor = this.defaultSelectedColor;

                if (mouseLeftButtonPressed)
                {
                    this.UpdateViewCamera();
                }
            }
        }

        public void UpdateViewCamera()
        {
            // The part's entity name must match a CameraView member name exactly, since Enum.Parse
            // throws for any other name.
            object selectedView = Enum.Parse(typeof(CameraView), selectedEntity.Name);

            if (selectedView != null)
            {
                this.editorCameraBehavior.ConfigureView((CameraView)selectedView);
            }
        }
    }
}
