// Stand-in for the docking library's dock panel: a plain container that shows each panel it is
// given in one of four places (left, center, bottom, right), as tabs of a notebook per place,
// with draggable dividers between the places. It does not float, move or save panels.
using System.Collections.Generic;
using Gtk;

namespace Docking
{
    /// <summary>
    /// Shows dockable panels: a left column, a center over a bottom row, and a right column.
    /// </summary>
    public class DockPanel : HPaned
    {
        private readonly Dictionary<DockingLocation, Notebook> places = new Dictionary<DockingLocation, Notebook>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DockPanel"/> class.
        /// </summary>
        public DockPanel()
        {
            foreach (var location in new[] { DockingLocation.Left, DockingLocation.Center, DockingLocation.Bottom, DockingLocation.Right })
            {
                this.places[location] = new Notebook() { Scrollable = true };
            }

            var centerAndBottom = new VPaned();
            centerAndBottom.Pack1(this.places[DockingLocation.Center], true, false);
            centerAndBottom.Pack2(this.places[DockingLocation.Bottom], false, false);

            var inner = new HPaned();
            inner.Pack1(centerAndBottom, true, false);
            inner.Pack2(this.places[DockingLocation.Right], false, false);

            this.Pack1(this.places[DockingLocation.Left], false, false);
            this.Pack2(inner, true, false);
        }

        /// <summary>
        /// Shows a panel at its default docking location (the center when it has none), as a tab
        /// titled with its title.
        /// </summary>
        /// <param name="dockable">The panel, a Gtk widget.</param>
        public void AddItem(IDockableWidget dockable)
        {
            var location = dockable.DefaultDockingLocation;
            Notebook place;
            if (!this.places.TryGetValue(location, out place))
            {
                location = DockingLocation.Center;
                place = this.places[location];
            }

            var widget = (Widget)dockable;
            place.AppendPage(widget, new Label(dockable.Title));
            widget.Show();

            dockable.DockPanel = this;
            dockable.DockingLocation = location;
            dockable.DockingState = DockingState.Docked;
        }
    }
}
