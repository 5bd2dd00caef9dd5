using System;
using System.Collections.Generic;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Diagnostic;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Resources;

namespace WaveEngine.Framework.Services
{
    /// <summary>
    /// The diagnostics view: frames per second, draw calls of the last frame and the
    /// <see cref="Labels"/>, drawn in the top left corner of the screen.
    /// </summary>
    public class Diagnostics : Manager, IDisposable
    {
        /// <summary>
        /// The draw calls since the last <see cref="Reset"/>; the graphics device counts them.
        /// </summary>
        public static int CallDraw;

        /// <summary>
        /// The space between two lines, in pixels.
        /// </summary>
        private const float LineHeight = 20;

        /// <summary>
        /// The time counted for the current frames per second value.
        /// </summary>
        private TimeSpan elapsed;

        /// <summary>
        /// The frames counted for the current frames per second value.
        /// </summary>
        private int frames;

        /// <summary>
        /// The frames per second of the last whole second.
        /// </summary>
        private int framesPerSecond;

        /// <summary>
        /// Initializes a new instance of the <see cref="Diagnostics"/> class.
        /// </summary>
        public Diagnostics()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Diagnostics"/> class.
        /// </summary>
        /// <param name="graphicsDevice">The graphics device.</param>
        public Diagnostics(GraphicsDevice graphicsDevice)
        {
        }

        /// <summary>
        /// Counts a frame, and every second takes the frames per second.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        public void Update(TimeSpan gameTime)
        {
            this.elapsed += gameTime;
            this.frames++;

            if (this.elapsed >= TimeSpan.FromSeconds(1))
            {
                this.framesPerSecond = this.frames;
                this.frames = 0;
                this.elapsed = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Draws the diagnostics lines.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch.</param>
        /// <param name="gameTime">The elapsed game time.</param>
        public void Draw(SpriteBatch spriteBatch, TimeSpan gameTime)
        {
            var lines = new List<string>();
            lines.Add(string.Format("FPS: {0}", this.framesPerSecond));
            lines.Add(string.Format("Draw calls: {0}", CallDraw));

            foreach (KeyValuePair<string, object> label in Labels.All)
            {
                lines.Add(string.Format("{0}: {1}", label.Key, label.Value));
            }

            for (int i = 0; i < lines.Count; i++)
            {
                spriteBatch.DrawString(StaticResources.DefaultSpriteFont, lines[i], new Vector2(10, 10 + (i * LineHeight)), Color.Yellow);
            }
        }

        /// <summary>
        /// Starts counting the draw calls of a new frame.
        /// </summary>
        public void Reset()
        {
            CallDraw = 0;
        }

        /// <summary>
        /// Releases the diagnostics.
        /// </summary>
        public void Dispose()
        {
        }

        /// <inheritdoc/>
        protected override void Initialize()
        {
            CallDraw = 0;
        }
    }
}
