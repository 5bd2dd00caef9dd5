/*
 * Keeps a 2D camera facade sized to the camera's virtual screen. UpdateSize picks the camera's
 * custom virtual screen or, failing that, the VirtualScreen category of the current scene's
 * settings. It then sets the facade rectangle and the background child's scale to that screen's
 * virtual width and height. It reruns when the camera's custom screen changes, when the chosen
 * screen refreshes, when scene settings are refreshed through the messenger, and once at
 * initialisation. Unilitialize drops the messenger and refresh subscriptions.
 */
using WaveEditor.Core;
using WaveEditor.Core.Shared.Messages.Viewport;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;

namespace WaveEditor.Viewport.Shared.EditorHelpers.Entities.Components
{
    public class CameraHelper2DComponent : Component
    {
        private Camera2D camera2D;
        private VirtualScreenManager currentVirtualScreen;

        [RequiredComponent]
        public Transform2D Transform;
        private Transform2D backgroundTransform;

        public CameraHelper2DComponent(Camera2D camera)
        {
            this.camera2D = camera;

            // Removing the handler before adding it stops it from being attached twice to the same
            // camera.
            this.camera2D.CustomVirtualScreenChanged -= this.OnCustomVirtualScreenChanged;
            this.camera2D.CustomVirtualScreenChanged += this.OnCustomVirtualScreenChanged;
            this.camera2D.IgnoreVirtualScreenRefresh = true;
        }

        protected override void ResolveDependencies()
        {
            base.ResolveDependencies();

            // Needs a child named background on the owner, which CameraHelper2D creates.
            this.backgroundTransform = Owner.FindChild("background").FindComponent<Transform2D>();
        }

        private void OnCustomVirtualScreenChanged(object sender, VirtualScreenManager e)
        {
            this.UpdateSize();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // If the camera entity is not initialised yet, sizing waits for its EntityInitialized
            // event.
            if (this.camera2D.Owner.IsInitialized)
            {
                this.UpdateSize();
            }
            else
            {
                this.camera2D.Owner.EntityInitialized += (s, args) =>
                {
                    this.UpdateSize();
                };
            }

            WaveEditorServices.MessengerService.Register<RefreshSceneSettingsMessage>(this, this.OnRefreshSettings, true);
        }

        private void OnRefreshSettings(RefreshSceneSettingsMessage message)
        {
            this.UpdateSize();
        }

        protected override void DeleteDependencies()
        {
            base.DeleteDependencies();

            this.Unilitialize();
        }

        private void UpdateSize()
        {
            VirtualScreenManager virtualScreen = null;

            if (this.camera2D.CustomVirtualScreen != null)
            {
                virtualScreen = this.camera2D.CustomVirtualScreen;
            }
            else
            {
                var scene = WaveEditorServices.ProjectService.CurrentScene;
                if (scene?.Settings != null)
                {
                    var settings = scene.Settings;
                    if (settings != null)
                    {
                        virtualScreen = settings.Categories["VirtualScreen"] as VirtualScreenManager;
                    }
                }
            }

            // When the chosen virtual screen changes, the OnRefresh handler moves from the old
            // screen to the new one, so only the current screen triggers resizing.
            if (virtualScreen != currentVirtualScreen)
            {
                if (this.currentVirtualScreen != null)
                {
                    currentVirtualScreen.OnRefresh -= OnVirtualScreenRefresh;
                }

                currentVirtualScreen = virtualScreen;

                if (this.currentVirtualScreen != null)
                {
                    currentVirtualScreen.OnRefresh += OnVirtualScreenRefresh;
                }
            }

            if (virtualScreen != null)
            {
                // For example, a 1280 by 720 virtual screen gives a rectangle 1280 wide and 720
                // high, and a background scale of (1280, 720). The rectangle is read, changed and
                // written back so the transform receives the new size. With no virtual screen, the
                // sizes are left unchanged.
                var rectangle = this.Transform.Rectangle;
                rectangle.Width = this.currentVirtualScreen.VirtualWidth;
                rectangle.Height = this.currentVirtualScreen.VirtualHeight;

                this.Transform.Rectangle = rectangle;

                this.backgroundTransform.LocalScale = new Vector2(
                    currentVirtualScreen.VirtualWidth,
                    currentVirtualScreen.VirtualHeight);
            }
        }

        private void OnVirtualScreenRefresh(object sender, VirtualScreenManager e)
        {
            this.UpdateSize();
        }

        public void Unilitialize()
        {
            WaveEditorServices.MessengerService.Unregister<RefreshSceneSettingsMessage>(this);

            if (currentVirtualScreen != null)
            {
                this.currentVirtualScreen.OnRefresh -= OnVirtualScreenRefresh;
            }
        }
    }
}
