/*
 * Shows a sprite sheet's texture over a dark gray backdrop and builds one clickable rectangle
 * entity per sprite, keyed by sprite name in spriteDictionary; rectangles stay hidden unless
 * selected. Selection travels both ways through SpriteSelectedMessage. Clicks in the view update
 * selectedSprites and send it with FromViewport set. Messages from elsewhere replace the visible
 * set, while messages marked FromViewport are ignored so the scene does not react to its own
 * sends. The handler is registered in CreateScene and unregistered in End.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Cameras;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Components.Gestures;
using WaveEngine.Components.UI;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Physics2D;
using WaveEngine.Framework.Resources;
using WaveEngine.Framework.Services;
using WaveEditor.Core;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.Messages.AssetViewer;
using WaveEditor.Exporter.Utils;

namespace WaveAssetViewer.Viewport.Scenes
{
    public class SpriteSheetScene : AAssetScene
    {
        /// <summary>
        /// Names in the current viewport selection, in click order; this list is sent with each
        /// SpriteSelectedMessage.
        /// </summary>
        private List<string> selectedSprites = new List<string>();
        private Dictionary<string, Entity> spriteDictionary = new Dictionary<string, Entity>();

        private Entity textureEntity;
        private Texture2D texture;
        private SpriteSheet spriteSheet;
        private Camera2D camera;

        protected override bool HasThumbnail
        {
            get { return true; }
        }

        protected override void CreateScene()
        {
            base.CreateScene();

            // Emptied before the sprites are added again, since Dictionary.Add throws on a key
            // that already exists.
            spriteDictionary.Clear();

            // Create render layer for sprites after the default layers
            var spriteLayer = new RenderLayer(DefaultEditorLayers.SpriteLayer);
            this.RenderManager.RegisterLayerAfter(spriteLayer, DefaultLayers.GUI);

            // Load sprite sheet
            this.spriteSheet = this.Assets.LoadAsset<SpriteSheet>(this.ExportInfo.Outputs.First().Path);
            this.texture = this.spriteSheet.Texture;

            // If the asset has no texture, the scene gets no sprites and no camera, but the
            // message handler is still registered below.
            if (this.texture != null)
            {
                // Create texture entity
                this.textureEntity = new Entity()
                                    .AddComponent(new Transform2D() { DrawOrder = 0.3f })
                                    .AddComponent(new Sprite(this.texture))
                                    .AddComponent(new SpriteRenderer(DefaultLayers.Alpha));

                this.EntityManager.Add(this.textureEntity);

                // Create texture background entity
                var backEntity = new Entity("backEntity")
                                    .AddComponent(new Transform2D() { XScale = this.texture.Width, YScale = this.texture.Height, DrawOrder = 0.5f });

                var backSprite = backEntity.AddComponent(new Sprite(StaticResources.WhitePixel)
                {
                    TintColor = Color.DarkGray
                })
                .AddComponent(new SpriteRenderer(DefaultLayers.Alpha));

                this.EntityManager.Add(backEntity);

                // Create sprites
                foreach (var spriteSheetResource in this.spriteSheet.Sprites)
                {
                    this.CreateSpriteRectangle(spriteSheetResource);
                }

                // Every rectangle starts out hidden.
                this.DeselectAll();

                // Configure virtual screen
                var cameraEntity = new FixedCamera2D("spriteSheetCamera");
                cameraEntity.BackgroundColor = Color.Gray;
                this.camera = cameraEntity.Entity.FindComponent<Camera2D>();

                // The virtual screen matches the texture's size in pixels, so sprite rectangles
                // given in texture coordinates line up with the image; Fill stretches it across
                // the viewport.
                this.VirtualScreenManager.Enabled = true;
                this.VirtualScreenManager.Stretch = StretchMode.Fill;
                this.VirtualScreenManager.VirtualWidth = this.texture.Width;
                this.VirtualScreenManager.VirtualHeight = this.texture.Height;
                this.VirtualScreenManager.Expand = false;

                // Center the camera
                this.camera.CenterScreen();

                this.EntityManager.Add(cameraEntity);
            }

            WaveEditorServices.MessengerService.Register<SpriteSelectedMessage>(this, this.SpriteSelectedExecute);
        }

        protected override void End()
        {
            base.End();
            WaveEditorServices.MessengerService.Unregister<SpriteSelectedMessage>(this);
        }

        /// <summary>
        /// Messages sent by this scene are skipped. For any other message, all rectangles are
        /// hidden and then the listed sprites are shown; unknown names are ignored.
        /// </summary>
        private void SpriteSelectedExecute(SpriteSelectedMessage message)
        {
            if (message.FromViewport)
            {
                return;
            }

            List<string> spriteNames = message.SelectedSprites;
            this.DeselectAll();
            foreach (var name in spriteNames)
            {
                this.SetSpriteVisibility(name, true);
            }
        }

        private void DeselectAll()
        {
            foreach (var key in this.spriteDictionary.Keys)
            {
                this.SetSpriteVisibility(key, false);
            }

            this.selectedSprites.Clear();
        }

        private void SetSpriteVisibility(string spriteName, bool visible)
        {

            // A name that has no rectangle is a no-op.
            if (!this.spriteDictionary.ContainsKey(spriteName))
            {
                return;
            }

            Entity entity = this.spriteDictionary[spriteName];
            SpriteRenderer spriteRenderer = entity.FindComponent<SpriteRenderer>();
            spriteRenderer.IsVisible = visible;

            // Border and fill are shown or hidden together.
            BorderRenderer selectedSpiteRenderer = entity.FindComponent<BorderRenderer>();
            selectedSpiteRenderer.IsVisible = visible;
        }

        private void CreateSpriteRectangle(SpriteSheetResource resource)
        {
            string spriteName = resource.Name;
            Rectangle rectangle = resource.Rectangle;

            var touchGestures = new TouchGestures();

            // The rectangle grows by one pixel on each side. A sprite at (10, 20) sized 32x16
            // gives an entity at (9, 19) scaled to 34x18, so the border sits outside the sprite.
            var spriteEntity = new Entity()
            {
                Name = "rectangle_" + spriteName,
                Tag = spriteName
            }
            .AddComponent(new Transform2D()
            {
                LocalXScale = rectangle.Width + 2,
                LocalYScale = rectangle.Height + 2,
                LocalX = rectangle.X - 1,
                LocalY = rectangle.Y - 1,
                DrawOrder = 0.4f
            })
            .AddComponent(new Sprite(StaticResources.WhitePixel)
            {
                TintColor = new Color("#80ff80")
            })
            .AddComponent(new RectangleCollider2D())
            .AddComponent(new SpriteRenderer())
            .AddComponent(new BorderRenderer(Color.Black))
            .AddComponent(touchGestures);

            this.EntityManager.Add(spriteEntity);

            // The handler reads the sprite name back from the entity's Tag.
            touchGestures.TouchPressed += this.OnSpritePressed;

            // Duplicate sprite names within one sheet throw here.
            this.spriteDictionary.Add(spriteName, spriteEntity);
        }

        private void OnSpritePressed(object sender, GestureEventArgs e)
        {
            Entity s = sender as Entity;
            string spriteName = s.Tag;

            // Clicking a sprite that is already selected does nothing; it does not deselect it.
            if (this.selectedSprites.Contains(spriteName))
            {
                return;
            }

            // With neither Control key held, the click replaces the selection; with either one
            // held, the click adds to it.
            if (WaveServices.Input.KeyboardState.LeftControl == WaveEngine.Common.Input.ButtonState.Release &&
                WaveServices.Input.KeyboardState.RightControl == WaveEngine.Common.Input.ButtonState.Release)
            {
                this.DeselectAll();
            }

            this.selectedSprites.Add(spriteName);
            this.SetSpriteVisibility(spriteName, true);

            WaveEditorServices.MessengerService.Send(
                new SpriteSelectedMessage()
                {
                    FromViewport = true,
                    SelectedSprites = this.selectedSprites
                });
        }

        /// <summary>
        /// For the thumbnail, the backdrop is hidden and the camera clears only depth and stencil.
        /// The SpriteAnimationScene at index 2 of the current screen context is also hidden.
        /// </summary>
        protected override void PrepareThumbnailRender()
        {
            base.PrepareThumbnailRender();
            this.EntityManager.Find("backEntity").IsVisible = false;
            this.camera.ClearFlags = ClearFlags.DepthAndStencil;

            var animationScene = WaveServices.ScreenContextManager.CurrentContext[2] as SpriteAnimationScene;
            animationScene.HideScene();
        }
    }
}
