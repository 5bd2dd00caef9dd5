// Stand-in for the docking library's dockable panel contract, as the editor's panels (WaveEditor
// DockPanels/*, ViewportContainer) declare it: eight auto-properties. No docking engine stands
// behind it; DockPanel only shows each panel in its place.
namespace Docking
{
    /// <summary>
    /// A panel that a <see cref="DockPanel"/> shows.
    /// </summary>
    public interface IDockableWidget
    {
        /// <summary>
        /// Gets or sets the title shown on the panel's tab.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Gets or sets the locations where the panel may be docked.
        /// </summary>
        DockingLocation DockableLocation { get; set; }

        /// <summary>
        /// Gets or sets the location the panel takes when first docked.
        /// </summary>
        DockingLocation DefaultDockingLocation { get; set; }

        /// <summary>
        /// Gets or sets what may be done with the panel.
        /// </summary>
        DockingCapability DockingCapability { get; set; }

        /// <summary>
        /// Gets or sets the dock panel that shows the panel.
        /// </summary>
        DockPanel DockPanel { get; set; }

        /// <summary>
        /// Gets or sets the location where the panel is docked.
        /// </summary>
        DockingLocation DockingLocation { get; set; }

        /// <summary>
        /// Gets or sets the panel's state.
        /// </summary>
        DockingState DockingState { get; set; }

        /// <summary>
        /// Gets or sets an extra initialization parameter.
        /// </summary>
        string Parameter { get; set; }
    }
}
