/*
 * Tests of the OpenGL adapter under the engine. Each drawing or error case is a static method run
 * through AdapterDomain.Run in a fresh application domain. It starts an ExampleHost, changes the
 * example scene or calls the engine, and returns plain bytes or strings for the [Fact] method to
 * assert on. Frames come back as RGBA rows 320 pixels wide and are read by Pixel. The stencil test
 * needs no game: it builds the GL state description directly and reads its fields by reflection.
 */
using System;
using System.IO;
using AdapterExample;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Graphics.VertexFormats;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;
using WaveEngine.OpenGL;
using Xunit;

namespace WaveEngine.Tests.Adapter
{
    /// <summary>
    /// What the engine asks of the OpenGL adapter beyond the example's frame: the compressed
    /// formats the desktop profiles export, and the mistakes the engine checks for.
    /// </summary>
    public class EngineOnAdapterTests
    {
        [Fact]
        public void Dxt1AndDxt5SpritesShowTheirColours()
        {
            // The frame is rendered in the other domain, and only its byte copy comes back here.
            byte[] frame = AdapterDomain.Run(DrawDxtSprites);

            // Pixel (202, 12) lies two pixels right of and below the DXT1 sprite's position (200,
            // 10), so it reads that sprite's colour; (242, 12) does the same for the DXT5 sprite
            // at x = 240.
            Assert.Equal(new Color(255, 0, 0, 255), Pixel(frame, 202, 12));
            Assert.Equal(new Color(0, 255, 0, 255), Pixel(frame, 242, 12));
        }

        [Fact]
        public void MipmappedSpriteShowsTheColourGivenBySetData()
        {
            byte[] frame = AdapterDomain.Run(DrawRefilledMipmappedSprite);

            // Blue is the SetData colour, not the red the texture was first uploaded with.
            Assert.Equal(new Color(0, 0, 255, 255), Pixel(frame, 202, 12));
        }

        [Fact]
        public void MissingTechniqueAndMissingGameInfoFileEndAsTheEngineSays()
        {
            // Index 0 holds the technique error and index 1 the game info error, in the order
            // MakeMistakes returns them.
            string[] messages = AdapterDomain.Run(MakeMistakes);

            Assert.Equal("Technique [Missing] not found in material [MissingShaderMaterial]", messages[0]);
            Assert.Equal("Missing game info file 'Missing.wgame'", messages[1]);
        }

        [Fact]
        public void SaturatingStencilOperationsClampAndPlainOnesWrap()
        {
            // Only the four stencil operations are set; every other member keeps its default.
            var description = default(DepthStencilStateDescription);
            description.FrontFace.StencilPassOperation = StencilOperation.IncrementSaturation;
            description.FrontFace.StencilFailOperation = StencilOperation.DecrementSaturation;
            description.BackFace.StencilPassOperation = StencilOperation.Increment;
            description.BackFace.StencilFailOperation = StencilOperation.Decrement;
            // Held as object, because its fields are read only by name through reflection below.
            object state = new DepthStencilStateDescriptionGL(ref description);

            // Read by name: the library's enum is not referenced here.
            Func<string, string> op = field => state.GetType().GetField(field).GetValue(state).ToString();
            // Saturating operations map to GL's clamping Incr and Decr, and plain ones map to the
            // wrapping IncrWrap and DecrWrap.
            Assert.Equal("Incr", op("FrontStencilPassOperation"));
            Assert.Equal("Decr", op("FrontStencilFailOperation"));
            Assert.Equal("IncrWrap", op("BackStencilPassOperation"));
            Assert.Equal("DecrWrap", op("BackStencilFailOperation"));
        }

        private static byte[] DrawDxtSprites()
        {
            var host = new ExampleHost(320, 240);
            // Run starts the host before any RenderFrame call.
            host.Run();

            // The first frame brings the example scene in.
            host.RenderFrame();
            // The example scene is the first scene of the context that frame brought in; entities
            // added to it show in the next RenderFrame.
            var scene = WaveServices.ScreenContextManager.CurrentContext[0];

            // One 4 x 4 block each. DXT1: colour 0 pure red (565), every index 0.
            // DXT5: alpha block of 255 everywhere, then colour 0 pure green, every index 0.
            scene.EntityManager.Add(Sprite(200, PixelFormat.DXT1, new byte[] { 0x00, 0xF8, 0, 0, 0, 0, 0, 0 }));
            scene.EntityManager.Add(Sprite(240, PixelFormat.DXT5, new byte[] { 0xFF, 0, 0, 0, 0, 0, 0, 0, 0xE0, 0x07, 0, 0, 0, 0, 0, 0 }));

            // The copy is taken before Dispose and is what goes back to the calling domain.
            byte[] frame = (byte[])host.RenderFrame().Clone();
            host.Dispose();
            return frame;
        }

        private static byte[] DrawRefilledMipmappedSprite()
        {
            var host = new ExampleHost(320, 240);
            host.Run();
            host.RenderFrame();
            var scene = WaveServices.ScreenContextManager.CurrentContext[0];

            // A 4 x 4 RGBA texture with its three levels, uploaded red and then refilled blue.
            var texture = new Texture2D() { Width = 4, Height = 4, Format = PixelFormat.Rgba, Levels = 3, Data = new[] { new[] { Fill(4 * 4, 255, 0, 0), Fill(2 * 2, 255, 0, 0), Fill(1, 255, 0, 0) } } };
            WaveServices.GraphicsDevice.Textures.UploadTexture(texture);
            // SetData passes 16 pixels, one 4 x 4 level's worth, in blue, and the test then
            // expects blue inside the sprite.
            WaveServices.GraphicsDevice.Textures.SetData(texture, Fill(4 * 4, 0, 0, 255));
            scene.EntityManager.Add(new Entity("Refilled")
                .AddComponent(new Transform2D() { X = 200, Y = 10 })
                .AddComponent(new SpriteDrawable(texture)));

            byte[] frame = (byte[])host.RenderFrame().Clone();
            host.Dispose();
            return frame;
        }

        /// <summary>
        /// Builds RGBA bytes, four per pixel with alpha 255; for example, Fill(2 * 2, 255, 0, 0)
        /// gives 16 bytes of opaque red.
        /// </summary>
        private static byte[] Fill(int pixels, byte r, byte g, byte b)
        {
            var data = new byte[pixels * 4];
            for (int i = 0; i < pixels; i++)
            {
                data[(i * 4) + 0] = r;
                data[(i * 4) + 1] = g;
                data[(i * 4) + 2] = b;
                data[(i * 4) + 3] = 255;
            }

            return data;
        }

        /// <summary>
        /// Uploads one compressed 4 x 4 block as a single-level texture and returns an entity named
        /// after the format, placed at (x, 10).
        /// </summary>
        private static Entity Sprite(int x, PixelFormat format, byte[] block)
        {
            var texture = new Texture2D() { Width = 4, Height = 4, Format = format, Levels = 1, Data = new[] { new[] { block } } };
            WaveServices.GraphicsDevice.Textures.UploadTexture(texture);
            return new Entity(format.ToString())
                .AddComponent(new Transform2D() { X = x, Y = 10 })
                .AddComponent(new SpriteDrawable(texture));
        }

        /// <summary>
        /// Each Assert.Throws runs inside the other domain, so only the two messages cross back; a
        /// failed assert comes back through Runner as an InvalidOperationException.
        /// </summary>
        private static string[] MakeMistakes()
        {
            var host = new ExampleHost(64, 64);
            host.Run();
            // The material is asked about the very vertex format its one technique declares.
            string technique = Assert.Throws<InvalidOperationException>(() => new MissingShaderMaterial().CheckFormatCompatibility(VertexPositionColor.VertexFormat)).Message;
            string gameInfo = Assert.Throws<FileNotFoundException>(() => host.Game.Load("Missing.wgame")).Message;
            host.Dispose();
            return new[] { technique, gameInfo };
        }

        private static Color Pixel(byte[] frame, int x, int y)
        {
            // Rows are taken as 320 pixels wide, the width both drawing cases use; for example,
            // (202, 12) gives ((12 * 320) + 202) * 4 = 16168, the red byte of that pixel.
            int i = ((y * 320) + x) * 4;
            return new Color(frame[i], frame[i + 1], frame[i + 2], frame[i + 3]);
        }

        /// <summary>
        /// A material whose shaders are in no content folder and no assembly.
        /// </summary>
        private class MissingShaderMaterial : Material
        {
            /// <summary>
            /// Static, so every instance shares this single technique, whose name CurrentTechnique
            /// returns.
            /// </summary>
            private static ShaderTechnique[] techniques = { new ShaderTechnique("Missing", "vsMissing", "psMissing", VertexPositionColor.VertexFormat) };

            public MissingShaderMaterial()
                : base(DefaultLayers.Opaque)
            {
                this.InitializeTechniques(techniques);
            }

            public override string CurrentTechnique
            {
                get { return "Missing"; }
            }

            /// <summary>
            /// Empty, since these tests never draw with this material.
            /// </summary>
            public override void SetParameters(bool cached)
            {
            }
        }
    }
}
