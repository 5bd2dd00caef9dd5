namespace WaveEngine.Framework.Services
{
    using System;
    using WaveEngine.Common;
    using WaveEngine.Common.Helpers;
    using WaveEngine.Framework.UI;

    /// <summary>
    /// Layout manager service.
    /// </summary>
    public sealed class Layout : Service
    {
        /// <summary>
        /// Device adapter.
        /// </summary>
        private IAdapter adapter;

        /// <summary>
        /// Initializes a new instance of the <see cref="Layout" /> class.
        /// </summary>
        /// <param name="adapter">Device adapter.</param>
        public Layout(IAdapter adapter)
        {
            this.adapter = adapter;
        }

        /// <summary>
        /// Initializes the service.
        /// </summary>
        protected override void Initialize()
        {
            this.adapter.OnScreenSizeChanged += this.OnScreenSizeChanged;
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        protected override void Terminate()
        {
            this.adapter.OnScreenSizeChanged -= this.OnScreenSizeChanged;
        }

        /// <summary>
        /// Executes the layout.
        /// </summary>
        public void PerformLayout()
        {
            if (WaveServices.ScreenContextManager != null)
            {
                var context = WaveServices.ScreenContextManager.CurrentContext;
                if (context != null)
                {
                    for (int i = 0; i < context.Count; i++)
                    {
                        this.PerformLayout(context[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Every entity's Control is measured against, and arranged into, the full virtual screen
        /// rectangle. A null scene is ignored.
        /// </summary>
        public void PerformLayout(Scene scene)
        {
            if (scene == null)
            {
                return;
            }

            float width = scene.VirtualScreenManager.VirtualScreenRectangle.Width;
            float height = scene.VirtualScreenManager.VirtualScreenRectangle.Height;

            foreach (var entity in scene.EntityManager.EntityGraph)
            {
                // The false argument is passed to FindComponent as is.
                Control control = entity.FindComponent<Control>(false);
                if (control != null)
                {
                    var availableSize = new Common.Math.Vector2(width, height);
                    control.Measure(availableSize);

                    control.Arrange(scene.VirtualScreenManager.VirtualScreenRectangle);
                }
            }
        }

        /// <summary>
        /// Handles screen size changed method.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void OnScreenSizeChanged(object sender, SizeEventArgs e)
        {
            this.PerformLayout();
        }
    }
}
