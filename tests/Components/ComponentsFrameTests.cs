using System;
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
    /// A cube with a standard material and a sprite, each behind its fixed camera, drawn on the
    /// OpenGL adapter: the frame the host reads back shows both over the clear colour.
    /// </summary>
    public class ComponentsFrameTests
    {
        private static readonly Color ClearColor = new Color(0, 0, 64, 255);

        [Fact]
        public void AFrameOnTheAdapterShowsTheCubeAndTheSprite()
        {
            byte[] frame = AdapterDomain.Run(RenderOneFrame);

            Assert.Equal(ClearColor, Pixel(frame, 2, 2));
            Assert.Equal(Color.Red, Pixel(frame, 160, 120));
            Assert.Equal(Color.White, Pixel(frame, 20, 220));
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
                this.RenderManager.RegisterLayer(new RenderLayer(DefaultLayers.OpaqueLayer));
                this.RenderManager.RegisterLayer(new RenderLayer(DefaultLayers.AlphaLayer));

                this.EntityManager.Add(new FixedCamera3D("camera3D", new Vector3(0, 0, 3), Vector3.Zero) { BackgroundColor = ClearColor });
                this.EntityManager.Add(new FixedCamera2D("camera2D") { CameraOrder = 1, ClearFlags = ClearFlags.DepthAndStencil });

                this.EntityManager.Add(new Entity("cube")
                    .AddComponent(new Transform3D())
                    .AddComponent(new CubeMesh())
                    .AddComponent(new MaterialComponent() { Material = new StandardMaterial(Color.Red, DefaultLayers.Opaque) { LightingEnabled = false } })
                    .AddComponent(new MeshRenderer()));

                this.EntityManager.Add(new Entity("sprite")
                    .AddComponent(new Transform2D() { Position = new Vector2(10, 210), Scale = new Vector2(20, 20) })
                    .AddComponent(new Sprite(StaticResources.WhitePixel))
                    .AddComponent(new SpriteRenderer()));
            }
        }
    }
}
