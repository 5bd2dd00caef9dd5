/*
 * Loads a sprite font asset from the first export output and shows its font texture in a 2D view
 * sized to that texture. CreateScene runs the base setup first, then adds a fixed 2D camera that
 * clears only depth and stencil, then loads the font. The virtual screen, the texture sprite and a
 * black backing quad are created only when the font has a texture; otherwise the scene holds just
 * the camera.
 */
using System.Linq;
using WaveAssetViewer.Viewport.Entities;
using WaveEditor.Exporter.Utils;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Cameras;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Resources;
using Camera2D = WaveEngine.Framework.Graphics.Camera2D;

namespace WaveAssetViewer.Viewport.Scenes
{
    public class FontScene : AAssetScene
    {
        /// <summary>
        /// The backgound entity
        /// </summary>
        private Entity textureEntity;

        /// <summary>
        /// The texture
        /// </summary>
        private Texture2D texture;

        /// <summary>
        /// The camera
        /// </summary>
        private Camera2D camera;

        /// <summary>
        /// Creates the scene.
        /// </summary>
        protected override void CreateScene()
        {
            base.CreateScene();

            // Create Camera
            var fixedCamera = new FixedCamera2D("camera")
            {
                ClearFlags = ClearFlags.DepthAndStencil
            };

            // Add the camera to the scene
            this.camera = fixedCamera.Entity.FindComponent<Camera2D>(true);
            // The camera component is looked up on the entity before it is added, so the field is
            // set even though the scene owns the entity from here on.
            this.EntityManager.Add(fixedCamera);

            // Load the asset
            SpriteFont spriteFont = this.Assets.LoadAsset<SpriteFont>(this.ExportInfo.Outputs.First().Path);
            this.texture = spriteFont.FontTexture;

            // Create the entities
            if (this.texture != null)
            {
                // The virtual screen matches the font texture, so the glyph sheet fills the view
                // at its own size.
                this.VirtualScreenManager.Enabled = true;
                this.VirtualScreenManager.Stretch = StretchMode.Uniform;
                this.VirtualScreenManager.VirtualWidth = this.texture.Width;
                this.VirtualScreenManager.VirtualHeight = this.texture.Height;
                this.VirtualScreenManager.Expand = false;

                // The texture entity has no position or scale set, so the sprite is drawn at its
                // own pixel size.
                this.textureEntity = new Entity()
                .AddComponent(new Transform2D { DrawOrder = 0.3f })
                .AddComponent(new Sprite(this.texture))
                .AddComponent(new SpriteRenderer(DefaultLayers.Alpha));
                this.EntityManager.Add(this.textureEntity);

                // Create background
                var backEntity = new Entity("backEntity")
                                    .AddComponent(new Transform2D
                                    {
                                        XScale = this.texture.Width,
                                        YScale = this.texture.Height,
                                        DrawOrder = 0.5f
                                    });

                // A single white pixel, scaled to the texture's width and height by the transform
                // above and tinted black, covers the same area as the font texture; its draw order
                // of 0.5 against 0.3 sets the order of the two sprites on the shared Alpha layer.
                var backSpriteRenderer = backEntity.AddComponent(new Sprite(StaticResources.WhitePixel) { TintColor = WaveEngine.Common.Graphics.Color.Black })
                                    .AddComponent(new SpriteRenderer(DefaultLayers.Alpha));

                this.EntityManager.Add(backEntity);
            }
        }
    }
}
