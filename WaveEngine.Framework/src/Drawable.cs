using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework
{
    /// <summary>
    /// A component that the render manager draws. It draws into the render layer given by its
    /// layer id.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework")]
    public abstract class Drawable : Component, IDisposable
    {
        /// <summary>
        /// The render layer the drawable draws into, found from the layer id when the
        /// dependencies are resolved.
        /// </summary>
        protected RenderLayer layer;

        /// <summary>
        /// The id of the render layer.
        /// </summary>
        [DataMember(Name = "LayerId")]
        private int layerId;

        /// <summary>
        /// Whether the drawable has been disposed.
        /// </summary>
        protected bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="Drawable"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="layerId">The id of the render layer.</param>
        protected Drawable(string name, int layerId)
            : base(name)
        {
            this.layerId = layerId;
            this.IsVisible = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the drawable is drawn. It draws only when its
        /// entity and every ancestor are visible too.
        /// </summary>
        [DataMember]
        public bool IsVisible { get; set; }

        /// <summary>
        /// Gets the graphics device the drawable draws with.
        /// </summary>
        [DontRenderProperty]
        protected GraphicsDevice GraphicsDevice { get; private set; }

        /// <summary>
        /// Draws the drawable.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        public abstract void Draw(TimeSpan gameTime);

        /// <summary>
        /// Disposes the drawable.
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                this.Dispose(true);
                this.disposed = true;
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Checks whether the drawable is to be drawn by a camera.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <returns>True if it is to be drawn.</returns>
        internal virtual bool CheckVisibility(Camera camera)
        {
            return this.CheckVisibility();
        }

        /// <summary>
        /// Checks whether the drawable and its entity tree are visible.
        /// </summary>
        /// <returns>True if it is to be drawn.</returns>
        internal bool CheckVisibility()
        {
            return this.IsVisible && this.Owner != null && this.Owner.IsVisibleInTree;
        }

        /// <summary>
        /// Sets the graphics device.
        /// </summary>
        /// <param name="graphicsDevice">The graphics device.</param>
        internal void SetGraphicsDevice(GraphicsDevice graphicsDevice)
        {
            this.GraphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// Draws the debug lines when the render manager shows them, then draws the drawable.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        internal void BaseDraw(TimeSpan gameTime)
        {
            try
            {
                if (this.RenderManager.DebugLines)
                {
                    this.DrawDebugLines();
                }

                this.Draw(gameTime);
            }
            catch (Exception ex) when (!this.CaptureComponentException(ex))
            {
            }
        }

        /// <summary>
        /// Finds the render layer of the drawable after resolving the dependencies.
        /// </summary>
        protected internal override void ResolveDependencies()
        {
            base.ResolveDependencies();
            this.layer = this.RenderManager.FindLayer(this.layerId);
        }

        /// <summary>
        /// Sets the default values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.IsVisible = true;
        }

        /// <summary>
        /// Draws the debug lines.
        /// </summary>
        protected virtual void DrawDebugLines()
        {
        }

        /// <summary>
        /// Releases the resources of the drawable.
        /// </summary>
        /// <param name="disposing">True when called from <see cref="Dispose()"/>.</param>
        protected internal abstract void Dispose(bool disposing);
    }
}
