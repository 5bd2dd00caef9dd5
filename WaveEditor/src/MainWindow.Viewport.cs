using Docking;

namespace WaveEditor
{
    /// <summary>
    /// The scene viewport of the main window.
    /// </summary>
    public partial class MainWindow
    {
        private ViewportContainer viewportContainer;

        partial void AddViewport()
        {
            this.viewportContainer = new ViewportContainer() { DefaultDockingLocation = DockingLocation.Center };
            this.dockPanel.AddItem(this.viewportContainer);
        }
    }
}
