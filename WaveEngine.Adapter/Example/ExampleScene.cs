/*
 * Builds a scene of four entities after registering render layers: a 3D camera at (3, 2, 4) aimed
 * at the origin and carrying KeysBehavior, a 2D camera with CameraOrder 1 that clears only depth
 * and stencil, a line-drawn box, and a sprite whose texture is generated in code and uploaded to
 * the graphics device. KeysBehavior polls the keyboard on each update and keeps the last Space
 * state between calls so it can tell a new press from a held key.
 */
using System;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Input;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;

namespace AdapterExample
{
    /// <summary>
    /// A 3D camera looking at a box drawn with lines, and a 2D camera over it showing a sprite.
    /// Space prints a line; Escape exits.
    /// </summary>
    public class ExampleScene : Scene
    {
        public static readonly Color ClearColor = new Color(40, 60, 90, 255);

        protected override void CreateScene()
        {
            // Without a game info file the scene registers its own layers.
            this.RenderManager.RegisterLayer(new RenderLayer(DefaultLayers.OpaqueLayer));
            this.RenderManager.RegisterLayer(new RenderLayer(DefaultLayers.SkyboxLayer));
            this.RenderManager.RegisterLayer(new RenderLayer(DefaultLayers.AlphaLayer));
            this.RenderManager.RegisterLayer(new RenderLayer(DefaultLayers.AdditiveLayer));
            this.RenderManager.RegisterLayer(new RenderLayer(DefaultLayers.GUILayer));
            this.RenderManager.RegisterLayer(new RenderLayer(DefaultLayers.DebugLayer));

            var camera3D = new Camera3D() { BackgroundColor = ClearColor };
            var cameraTransform = new Transform3D() { Position = new Vector3(3, 2, 4) };
            this.EntityManager.Add(new Entity("camera3D")
                .AddComponent(cameraTransform)
                .AddComponent(camera3D)
                .AddComponent(new KeysBehavior()));
            // LookAt turns the camera from its current Position, so it runs after Position is set;
            // here it faces from (3, 2, 4) toward (0, 0, 0).
            cameraTransform.LookAt(Vector3.Zero);

            // Leaving the colour buffer uncleared lets colour already in the target show behind
            // the sprite.
            var camera2D = new Camera2D() { CameraOrder = 1, ClearFlags = ClearFlags.DepthAndStencil };
            camera2D.LayerMask[DefaultLayers.Debug] = false;
            this.EntityManager.Add(new Entity("camera2D")
                .AddComponent(new Transform2D())
                .AddComponent(camera2D));

            this.EntityManager.Add(new Entity("box")
                .AddComponent(new Transform3D())
                .AddComponent(new BoxDrawable()));

            this.EntityManager.Add(new Entity("sprite")
                .AddComponent(new Transform2D() { X = 40, Y = 40 })
                .AddComponent(new SpriteDrawable(CreateCheckerTexture())));
        }

        /// <summary>
        /// A 64 x 64 texture of yellow and red squares.
        /// </summary>
        private static Texture2D CreateCheckerTexture()
        {
            const int Size = 64;
            var pixels = new byte[Size * Size * 4];
            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    // Squares are 16 pixels wide, giving a 4 by 4 grid: pixel (20, 5) sums 1 + 0 =
                    // 1 and is red, pixel (20, 20) sums 1 + 1 = 2 and is yellow.
                    bool yellow = ((x / 16) + (y / 16)) % 2 == 0;
                    // Pixels are stored row by row at 4 bytes each, so pixel (1, 2) starts at byte
                    // (2 * 64 + 1) * 4 = 516.
                    int i = ((y * Size) + x) * 4;
                    // Bytes go in R, G, B, A order to match R8G8B8A8; red is always full, green is
                    // full only on yellow squares, and alpha is opaque.
                    pixels[i] = 255;
                    pixels[i + 1] = yellow ? (byte)255 : (byte)0;
                    pixels[i + 2] = 0;
                    pixels[i + 3] = 255;
                }
            }

            var texture = new Texture2D()
            {
                Width = Size,
                Height = Size,
                Format = PixelFormat.R8G8B8A8,
                Levels = 1,
                Data = new[] { new[] { pixels } },
            };
            // The texture is uploaded before it is handed to the sprite, which draws it in later
            // frames.
            WaveServices.GraphicsDevice.Textures.UploadTexture(texture);
            return texture;
        }
    }

    /// <summary>
    /// Draws a texture at the entity's 2D position through the layer's sprite batch.
    /// </summary>
    public class SpriteDrawable : Drawable2D
    {
        /// <summary>
        /// Draw reads the position from this field; the sprite entity adds the Transform2D it
        /// needs.
        /// </summary>
        [RequiredComponent]
        private Transform2D transform = null;

        private Texture2D texture;

        public SpriteDrawable(Texture2D texture)
        {
            this.texture = texture;
        }

        public override void Draw(TimeSpan gameTime)
        {
            this.layer.SpriteBatch.Draw(this.texture, new Vector2(this.transform.X, this.transform.Y), Color.White);
        }

        protected override void RefreshBoundingBox()
        {
        }

        protected override void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// Draws the edges of a 2 x 2 x 2 box at the origin with the 3D line batch.
    /// </summary>
    public class BoxDrawable : Drawable3D
    {
        public override void Draw(TimeSpan gameTime)
        {
            // The box spans -1 to 1 on each axis around the origin the camera looks at; the
            // entity's Transform3D is not read here.
            this.RenderManager.LineBatch3D.DrawBoundingBox(new BoundingBox(new Vector3(-1), new Vector3(1)), Color.White);
        }

        protected override void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// Space prints a line when pressed; Escape exits the game.
    /// </summary>
    public class KeysBehavior : Behavior
    {
        private ButtonState lastSpace;

        protected override void Update(TimeSpan gameTime)
        {
            KeyboardState keyboard = WaveServices.Input.KeyboardState;
            // Holding Space over many updates prints only on the first, where the previous state
            // was not Pressed; releasing and pressing again prints again.
            if (keyboard.Space == ButtonState.Pressed && this.lastSpace != ButtonState.Pressed)
            {
                Console.WriteLine("Space pressed");
            }

            this.lastSpace = keyboard.Space;

            if (keyboard.Escape == ButtonState.Pressed)
            {
                WaveServices.Platform.Exit();
            }
        }
    }
}
