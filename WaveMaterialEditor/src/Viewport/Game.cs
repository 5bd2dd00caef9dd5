/*
 * Drives the preview inside the viewport. Initialize builds a MaterialScene, makes it the current
 * screen and subscribes to the window's messages. Background, model type and material messages
 * only update the scene. CreateMaterialFileMessage renders a thumbnail off-screen, serializes the
 * material, thumbnail and Id to the given path, then sends ExitMessage to close the editor.
 * OnDeactivated drops the subscriptions.
 */
using System;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.GTKUtils.Helpers;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Services;

namespace WaveMaterialEditor.Viewport
{
    public class Game : WaveEngine.Framework.Game
    {
        private MaterialScene materialScene;
        /// <summary>
        /// Id from the latest MaterialChangedMessage, written into the saved model so an updated
        /// file keeps its Id.
        /// </summary>
        private string materialId;

        public override void Initialize(WaveEngine.Common.IApplication application)
        {
            base.Initialize(application);

            this.RegisterMessages();

            this.materialScene = new MaterialScene();
            this.materialScene.Initialize(WaveServices.GraphicsDevice);

            var screen = new ScreenContext(this.materialScene);
            WaveServices.ScreenContextManager.To(screen);
        }

        private void RegisterMessages()
        {
            WaveEditorServices.MessengerService.Register<BackgroundColorMessage>(this, (p) =>
            {
                this.BackgroundColorEvent(p);
            }, true);

            WaveEditorServices.MessengerService.Register<ModelTypeMessage>(this, (p) =>
            {
                this.ModelTypeEvent(p);
            }, true);

            WaveEditorServices.MessengerService.Register<MaterialChangedMessage>(this, (p) =>
            {
                this.MaterialChangedEvent(p);
            }, true);

            WaveEditorServices.MessengerService.Register<CreateMaterialFileMessage>(this, (p) =>
            {
                this.CreateMaterialFileEvent(p);
            }, true);
        }

        private void BackgroundColorEvent(BackgroundColorMessage message)
        {
            this.materialScene.BackgroundColor = message.BackgroundColor;
        }

        /// <summary>
        /// The message enum and the scene enum are matched by name, and a value with no counterpart
        /// in MaterialScene.ModelTypes is ignored.
        /// </summary>
        private void ModelTypeEvent(ModelTypeMessage message)
        {
            MaterialScene.ModelTypes modelType;
            if (Enum.TryParse(message.ModelType.ToString(), true, out modelType))
            {
                this.materialScene.ModelType = modelType;
            }
        }

        /// <summary>
        /// A null material is ignored, so the previous material and Id remain.
        /// </summary>
        private void MaterialChangedEvent(MaterialChangedMessage message)
        {
            if (message.NewMaterial != null)
            {
                this.materialScene.ModelMaterial = message.NewMaterial;
                this.materialId = message.Id;
            }
        }

        private void CreateMaterialFileEvent(CreateMaterialFileMessage message)
        {
            // The scene is readied before the off-screen draw so the thumbnail shows the current
            // material and model.
            this.materialScene.PrepareToRender();

            var renderTarget = WaveServices.GraphicsDevice.RenderTargets.GetTemporalRenderTarget(PixbufHelper.ThumbnailSize, PixbufHelper.ThumbnailSize, PixelFormat.R8G8B8A8);

            var viewport = WaveServices.GraphicsDevice.Viewport;
            var screen = WaveServices.ScreenContextManager.CurrentContext;
            // The camera is pointed at the temporary target for a single draw, then reset to null
            // so the live preview goes back to the screen.
            this.materialScene.RenderManager.ActiveCamera3D.RenderTarget = renderTarget;
            screen.Draw(TimeSpan.Zero);
            this.materialScene.RenderManager.ActiveCamera3D.RenderTarget = null;

            var colors = WaveServices.GraphicsDevice.RenderTargets.GetData(renderTarget);

            // Four bytes per pixel in RGBA order, so pixel i fills bytes 4i to 4i+3; for example,
            // pixel 2 goes to bytes 8–11. This needs colors to hold no more than ThumbnailSize
            // squared entries.
            var imageData = new byte[(4 * PixbufHelper.ThumbnailSize) * PixbufHelper.ThumbnailSize];
            for (int i = 0, k = 0; i < colors.Length; i++, k += 4)
            {
                imageData[k + 0] = colors[i].R;
                imageData[k + 1] = colors[i].G;
                imageData[k + 2] = colors[i].B;
                imageData[k + 3] = colors[i].A;
            }

            var material = new MaterialModel()
            {
                Version = new Version(1, 0),
                Material = this.materialScene.ModelMaterial,
                Thumbnail = imageData
            };

            // With no Id the model keeps whatever Id MaterialModel gives it on construction.
            if (!string.IsNullOrEmpty(this.materialId))
            {
                material.Id = this.materialId;
            }

            WaveEditorServices.SerializationService.Serialize(message.FilePath, material);

            WaveServices.GraphicsDevice.RenderTargets.ReleaseTemporalRenderTarget(renderTarget);

            // Saving ends the session; the window handles this message by calling Exit.
            WaveEditorServices.MessengerService.Send(new ExitMessage());
        }

        public override void OnDeactivated()
        {
            base.OnDeactivated();

            WaveEditorServices.MessengerService.Unregister<BackgroundColorMessage>(this);
            WaveEditorServices.MessengerService.Unregister<ModelTypeMessage>(this);
            WaveEditorServices.MessengerService.Unregister<MaterialChangedMessage>(this);
            WaveEditorServices.MessengerService.Unregister<CreateMaterialFileMessage>(this);
        }
    }
}
