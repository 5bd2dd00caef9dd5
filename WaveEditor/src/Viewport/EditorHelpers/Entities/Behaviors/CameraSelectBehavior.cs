/*
 * Ties selection of a camera helper entity to a live preview of the camera it stands for.
 * ResolveDependencies finds the real Camera3D through the helper's FacadeEntityData link and takes
 * the preview render target and preview sprite from the EditorScene. Selecting or deselecting then
 * switches the frustum drawable, the camera, the preview sprite and the camera's render target
 * together.
 */
namespace WaveEditor.Viewport.EditorHelpers.Entities.Behaviors
{
    using WaveEditor.Core.Helpers;
    using WaveEditor.Viewport.EditorHelpers.Entities.Components;
    using WaveEditor.Viewport.EditorHelpers.Entities.Drawables;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    public class CameraSelectBehavior : SelectBehavior
    {
        private Entity helper;
        private Entity cameraPreviewSprite;

        private RenderTarget cameraPreview;
        private Camera3D camera3D;

        protected override void ResolveDependencies()
        {
            base.ResolveDependencies();
            this.helper = this.Owner;
            var facadeData = this.helper.FindComponent<FacadeEntityData>();

            if (facadeData != null && facadeData.OriginalEntity != null)
            {
                this.camera3D = facadeData.OriginalEntity.FindComponent<Camera3D>(isExactType: false);
            }

            // The owner's scene is expected to be an EditorScene, because CameraPreview and
            // CameraPreviewRender are read straight after the cast.
            EditorScene editorScene = this.Owner.Scene as EditorScene;
            this.cameraPreview = editorScene.CameraPreview;
            this.cameraPreviewSprite = editorScene.CameraPreviewRender;
        }

        public override void OnSelect()
        {
            this.SetSelected(true);
        }

        public override void OnDeselect()
        {
            this.SetSelected(false);
        }

        private void SetSelected(bool selected)
        {
            this.helper.FindComponent<CameraDrawable>().IsVisible = selected;
            this.camera3D.IsActive = selected;
            this.cameraPreviewSprite.IsVisible = selected;

            // While selected, the camera renders into the shared preview target shown by the
            // preview sprite; deselecting sets the target back to null.
            this.camera3D.RenderTarget = selected ? this.cameraPreview : null;
        }
    }
}
