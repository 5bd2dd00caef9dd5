using System;
using System.Threading.Tasks;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Services
{
    /// <summary>
    /// Service that gives the screen and platform information of the running application.
    /// </summary>
    public class Platform : Service
    {
        /// <summary>
        /// The application.
        /// </summary>
        private IApplication application;

        /// <summary>
        /// The adapter of the application.
        /// </summary>
        private IAdapter adapter;

        /// <summary>
        /// Occurs when the screen size changes.
        /// </summary>
        public event EventHandler<SizeEventArgs> OnScreenSizeChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="Platform"/> class.
        /// </summary>
        /// <param name="application">The application.</param>
        public Platform(IApplication application)
        {
            this.application = application;
            this.adapter = application.Adapter;
            this.adapter.OnScreenSizeChanged += this.OnAdapterScreenSizeChanged;
        }

        /// <summary>
        /// Gets the screen width.
        /// </summary>
        public int ScreenWidth
        {
            get { return this.adapter.Width; }
        }

        /// <summary>
        /// Gets the screen height.
        /// </summary>
        public int ScreenHeight
        {
            get { return this.adapter.Height; }
        }

        /// <summary>
        /// Gets the screen rectangle, from the origin to the screen size.
        /// </summary>
        public RectangleF ScreenRectangle
        {
            get { return new RectangleF(0, 0, this.adapter.Width, this.adapter.Height); }
        }

        /// <summary>
        /// Gets the adapter type.
        /// </summary>
        public AdapterType AdapterType
        {
            get { return this.adapter.AdapterType; }
        }

        /// <summary>
        /// Gets the platform type.
        /// </summary>
        public PlatformType PlatformType
        {
            get { return this.adapter.Platform; }
        }

        /// <summary>
        /// Gets the platform family.
        /// </summary>
        public PlatformFamily PlatformFamily
        {
            get { return this.adapter.PlatformFamily; }
        }

        /// <summary>
        /// Gets a value indicating whether the application was asked to exit.
        /// </summary>
        public bool HasExited { get; private set; }

        /// <summary>
        /// Exits the application.
        /// </summary>
        public void Exit()
        {
            this.HasExited = true;
            this.application.Exit();
        }

        /// <summary>
        /// Shows a message box with OK and Cancel.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="text">The text.</param>
        /// <returns>True when the user accepts.</returns>
        public Task<bool> ShowMessageBoxAsync(string title, string text)
        {
            return this.adapter.Guide.ShowMessageBoxAsync(title, text);
        }

        /// <inheritdoc/>
        protected override void Initialize()
        {
        }

        /// <inheritdoc/>
        protected override void Terminate()
        {
            this.adapter.OnScreenSizeChanged -= this.OnAdapterScreenSizeChanged;
        }

        /// <summary>
        /// Forwards the adapter's screen size change.
        /// </summary>
        private void OnAdapterScreenSizeChanged(object sender, SizeEventArgs e)
        {
            if (this.OnScreenSizeChanged != null)
            {
                this.OnScreenSizeChanged(this, e);
            }
        }
    }
}
