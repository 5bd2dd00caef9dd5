// Stand-in for the docking library's location, state and capability values that the editor's
// panels (WaveEditor) name.
using System;

namespace Docking
{
    /// <summary>
    /// Where a panel sits in a <see cref="DockPanel"/>.
    /// </summary>
    [Flags]
    public enum DockingLocation
    {
        None = 0,
        Left = 1,
        Right = 2,
        Bottom = 4,
        Center = 8,
    }

    /// <summary>
    /// The state of a docked panel.
    /// </summary>
    public enum DockingState
    {
        Hidden,
        Docked,
    }

    /// <summary>
    /// What may be done with a panel.
    /// </summary>
    [Flags]
    public enum DockingCapability
    {
        None = 0,
        Dock = 1,
    }
}
