/*
 * Renders a scene with a lit red cube and a white sprite on a 320 x 240 FormApplication host and
 * reads pixels back from the result. Host builds the Game in Initialize, switches to the scene,
 * and then forwards each update and draw to that game. The first RenderFrame after Run brings the
 * scene in, so the second frame is the one read. One test reads the window's frame, while the
 * other redirects the 3D camera into a render target for a single draw and flattens its colours
 * into the same RGBA byte layout.
 */
using System;
using System.Linq;
using WaveEngine.Adapter;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Cameras;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Resources;
using WaveEngine.Framework.Services;
using WaveEngine.Materials;
using WaveEngine.Tests.Adapter;
using Xunit;

namespace WaveEngine.Tests.Components
{
    /// <summary>
    /// A lit cube with a standard material and a sprite, each behind its fixed camera, drawn on the
    /// OpenGL adapter: the frame the host reads back shows both over the clear colour, and the
    /// cube's top face, turned to the camera and the light, is lit.
    /// </summary>
    public class ComponentsFrameTests
    {
        /// <summary>
        /// The scene's 3D camera and the corner check share this value, so both change together.
        /// </summary>
        private static readonly Color ClearColor = new Color(0, 0, 64, 255);

        [Fact]
        public void AFrameOnTheAdapterShowsTheCubeAndTheSprite()
        {
            byte[] frame = AdapterDomain.Run(RenderOneFrame);

            // Pixel (2, 2) is a corner where neither the cube nor the sprite lands.
            Assert.Equal(ClearColor, Pixel(frame, 2, 2));
            Color top = Pixel(frame, 160, 120);
            // The centre looks onto the cube's top face from the camera above it at (0, 3, 0.5),
            // so a red material lit from above must read strongly red there.
            Assert.True(top.R > 200 && top.G < 30 && top.B < 30, top.ToString());
            // The sprite is placed at (10, 210) with scale 20, and (20, 220) lies ten pixels into
            // it on each axis.
            Assert.Equal(Color.White, Pixel(frame, 20, 220));
        }

        [Fact]
        public void TheCubeDrawnIntoARenderTargetShowsItsLitTopFace()
        {
            byte[] frame = AdapterDomain.Run(RenderIntoATarget);

            // Drawn with Y flipped, the faces turned to the camera are still the ones drawn.
            Color top = Pixel(frame, 160, 120);
            Assert.True(top.R > 200 && top.G < 30 && top.B < 30, top.ToString());
        }

        private static byte[] RenderIntoATarget()
        {
            var host = new Host();
            host.Run();
            host.RenderFrame();
            var target = WaveServices.GraphicsDevice.RenderTargets.CreateRenderTarget(320, 240);
            var camera = WaveServices.ScreenContextManager.CurrentContext[0].RenderManager.ActiveCamera3D;
            // The target is set only for this one draw and cleared afterwards, so later frames go
            // back to the window.
            camera.RenderTarget = target;
            WaveServices.ScreenContextManager.CurrentContext.Draw(TimeSpan.Zero);
            camera.RenderTarget = null;
            // The colours are flattened to R, G, B, A bytes so Pixel can index them the same way
            // it indexes the window frame.
            var colors = WaveServices.GraphicsDevice.RenderTargets.GetData(target);
            host.Dispose();
            return colors.SelectMany(c => new[] { c.R, c.G, c.B, c.A }).ToArray();
        }

        private static byte[] RenderOneFrame()
        {
            var host = new Host();
            host.Run();
            host.RenderFrame();
            byte[] frame = (byte[])host.RenderFrame().Clone();
            host.Dispose();
            return frame;
        }

        private static Color Pixel(byte[] frame, int x, int y)
        {
            // Rows are 320 pixels of four bytes each, matching the host size: (160, 120) gives
            // ((120 * 320) + 160) * 4 = 154240.
            int i = ((y * 320) + x) * 4;
            return new Color(frame[i], frame[i + 1], frame[i + 2], frame[i + 3]);
        }

        private class Host : FormApplication
        {
            private Game game;

            public Host()
                : base(320, 240)
            {
            }

            public override void Initialize()
            {
                this.game = new Game();
                this.game.Initialize(this);
                // The scene is entered through WaveServices.ScreenContextManager, so this call
                // comes after Game.Initialize.
                WaveServices.ScreenContextManager.To(new ScreenContext(new CubeAndSpriteScene()));
            }

            public override void Update(TimeSpan elapsedTime)
            {
                this.game.UpdateFrame(elapsedTime);
            }

            public override void Draw(TimeSpan elapsedTime)
            {
                this.game.DrawFrame(elapsedTime);
            }
        }

        private class CubeAndSpriteScene : Scene
        {
            protected override void CreateScene()
            {
                // Both layers are registered before any entity that draws into them is added.
                this.RenderManager.RegisterLayer(new RenderLayer(DefaultLayers.OpaqueLayer));
                this.RenderManager.RegisterLayer(new RenderLayer(DefaultLayers.AlphaLayer));

                this.EntityManager.Add(new FixedCamera3D("camera3D", new Vector3(0, 3, 0.5f), Vector3.Zero) { BackgroundColor = ClearColor });
                // Its order puts this camera after the 3D camera, and it clears only depth and
                // stencil, so the cube's colours stay under the sprite.
                this.EntityManager.Add(new FixedCamera2D("camera2D") { CameraOrder = 1, ClearFlags = ClearFlags.DepthAndStencil });

                // No rotation: the light shines straight down.
                this.EntityManager.Add(new DirectionalLight("light", Vector3.Zero));
                this.EntityManager.Add(new Entity("cube")
                    .AddComponent(new Transform3D())
                    .AddComponent(new CubeMesh())
                    .AddComponent(new MaterialComponent() { Material = new StandardMaterial(Color.Red, DefaultLayers.Opaque) { LightingEnabled = true } })
                    .AddComponent(new MeshRenderer()));

                this.EntityManager.Add(new Entity("sprite")
                    .AddComponent(new Transform2D() { Position = new Vector2(10, 210), Scale = new Vector2(20, 20) })
                    .AddComponent(new Sprite(StaticResources.WhitePixel))
                    .AddComponent(new SpriteRenderer()));
            }
        }
    }
}
