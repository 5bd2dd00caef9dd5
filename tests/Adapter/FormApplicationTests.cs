using System.Linq;
using AdapterExample;
using WaveEngine.Common.Graphics;
using Xunit;

namespace WaveEngine.Tests.Adapter
{
    /// <summary>
    /// A game hosted through <see cref="WaveEngine.Adapter.FormApplication"/> draws into its own
    /// framebuffer on Mesa's GL, and the host gets each frame back as RGBA bytes, top row first.
    /// </summary>
    public class FormApplicationTests
    {
        [Fact]
        public void FramesShowClearColourSpriteAndBoxLinesBeforeAndAfterResize()
        {
            byte[][] frames = AdapterDomain.Run(RenderBeforeAndAfterResize);

            AssertExampleFrame(frames[0], 320, 240);
            AssertExampleFrame(frames[1], 400, 300);
        }

        private static byte[][] RenderBeforeAndAfterResize()
        {
            var host = new ExampleHost(320, 240);
            host.Run();
            byte[] first = (byte[])host.RenderFrame().Clone();
            host.ResizeScreen(400, 300);
            byte[] second = (byte[])host.RenderFrame().Clone();
            host.Dispose();
            return new[] { first, second };
        }

        private static void AssertExampleFrame(byte[] frame, int width, int height)
        {
            Assert.Equal(width * height * 4, frame.Length);

            // Bottom left corner: nothing drawn there but the 3D camera's clear.
            Assert.Equal(ExampleScene.ClearColor, Pixel(frame, width, 2, height - 3));

            // The sprite's 64 x 64 checker at (40, 40): yellow, then red 16 pixels to the right.
            Assert.Equal(new Color(255, 255, 0, 255), Pixel(frame, width, 48, 48));
            Assert.Equal(new Color(255, 0, 0, 255), Pixel(frame, width, 64, 48));

            // The box's white edges, outside the sprite.
            int white = Enumerable.Range(0, width * height).Count(i => Pixel(frame, width, i % width, i / width) == Color.White);
            Assert.True(white > 300, white + " white pixels");
        }

        private static Color Pixel(byte[] frame, int width, int x, int y)
        {
            int i = ((y * width) + x) * 4;
            return new Color(frame[i], frame[i + 1], frame[i + 2], frame[i + 3]);
        }
    }
}
