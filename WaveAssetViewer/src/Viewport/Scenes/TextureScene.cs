/*
 * Displays an exported texture across the whole viewport. It uses a 2D camera that clears only
 * depth and stencil, and a virtual screen sized to the texture's pixel dimensions and stretched to
 * fill. It adds the texture sprite and a black backdrop entity scaled to the same size. If loading
 * yields no texture, only the camera is added.
 */
using System.Linq;
using WaveEngine.Common.Graphics;
using WaveEngine.Components.Cameras;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Resources;

namespace WaveAssetViewer.Viewport.Scenes
{
    public class TextureScene : AAssetScene
    {
        private Entity textureEntity;
        private Texture2D texture;
        private Camera2D camera;

        protected override void CreateScene()
        {
            base.CreateScene();

            // Create camera
            var cameraEntity = new FixedCamera2D("camera");
            cameraEntity.ClearFlags = ClearFlags.DepthAndStencil;
            this.camera = cameraEntity.Entity.FindComponent<Camera2D>();
            this.EntityManager.Add(cameraEntity);

            // Load image
            this.texture = this.Assets.LoadAsset<Texture2D>(this.ExportInfo.Outputs.First().Path);

            if (this.texture != null)
            {
                // Configure virtual screen
                this.VirtualScreenManager.Enabled = true;
                this.VirtualScreenManager.Stretch = StretchMode.Fill;
                // The virtual size equals the texture size, so the sprite and the white pixel
                // scaled by Width and Height cover exactly the same area.
                this.VirtualScreenManager.VirtualWidth = this.texture.Width;
                this.VirtualScreenManager.VirtualHeight = this.texture.Height;
                this.VirtualScreenManager.Expand = false;

                // Center the camera
                this.camera.CenterScreen();

                this.textureEntity = new Entity()
                                    .AddComponent(new Transform2D() { DrawOrder = 0.3f })
                                    .AddComponent(new Sprite(this.texture))
                                    .AddComponent(new SpriteRenderer(DefaultLayers.Alpha));
                
                this.EntityManager.Add(this.textureEntity);

                // A white pixel scaled to the texture's width and height and tinted black forms
                // the backdrop behind the image.
                var backEntity = new Entity("backEntity")
                                    .AddComponent(new Transform2D() { XScale = this.texture.Width, YScale = this.texture.Height, DrawOrder = 0.5f });

                var backSprite = backEntity.AddComponent(new Sprite(StaticResources.WhitePixel)
                {
                    TintColor = Color.Black
                })
                .AddComponent(new SpriteRenderer(DefaultLayers.Alpha));
                
                this.EntityManager.Add(backEntity);
            }
        }
    }
}
