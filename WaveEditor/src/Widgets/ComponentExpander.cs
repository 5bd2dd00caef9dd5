/*
 * An expander shows one component view model under a bold header that names the model's runtime
 * type, and it starts open or closed according to the view model's Collapsed flag. Activating the
 * expander writes its state back to that flag. A right-click opens a context menu that is built on
 * first use. Its Delete, Expand All and Collapse All items only raise events, so handlers attached
 * to those events do the actual work.
 */
namespace WaveEditor.Widgets
{
    using System;
    using System.ComponentModel;
    using System.Security.Cryptography;
    using Gdk;
    using Gtk;
    using WaveEditor.Core;
    using WaveEditor.Core.Services;
    using Widget = Gtk.Widget;

      using Core.ViewModels;

    [ToolboxItem(true)]
    public class ComponentExpander : Expander
    {
        private Menu contextMenu;

        public ComponentVM component;

        public ComponentExpander(ComponentVM component) : base(string.Empty)
        {
            this.component = component;

            // The type name is wrapped in <b> markup, which renders bold only because UseMarkup is
            // set on the next line.
            var componentTypeLabel = new Label(string.Format("<b>{0}</b>", component.Model.GetType().Name));
            componentTypeLabel.UseMarkup = true;
            componentTypeLabel.Xalign = 0;

            this.LabelWidget = componentTypeLabel;
            // For example, Collapsed true makes the expander start closed.
            this.Expanded = !component.Collapsed;
            this.Activated += (sender, argas) => this.component.Collapsed = !this.Expanded;
        }

        public event EventHandler ExpandAllEvent;
        public event EventHandler CollapseAllEvent;
        public event EventHandler DeleteComponentEvent;

        protected override bool OnButtonReleaseEvent(EventButton evnt)
        {
            // Button 3 is the secondary mouse button; returning true marks this release as
            // handled, so the base handler does not see it.
            if (evnt.Button == 3)
            {
                // The menu is built on the first right-click and reused afterwards, so each item's
                // handler is attached only once.
                if (this.contextMenu == null)
                {
                    this.contextMenu = new Menu();

                    var deleteMenuItem = new MenuItem("Delete");
                    deleteMenuItem.Activated += (s, o) =>
                    {
                        if (this.DeleteComponentEvent != null)
                        {
                            // Handlers receive null as the EventArgs, not EventArgs.Empty; the
                            // same holds for the other two menu events.
                            this.DeleteComponentEvent(this, null);
                        }
                    };

                    var expandAllMenuItem = new MenuItem("Expand All");
                    expandAllMenuItem.Activated += (s, o) =>
                    {
                        if (this.ExpandAllEvent != null)
                        {
                            this.ExpandAllEvent(this, null);
                        }
                    };
                    
                    var collapseAllMenuItem = new MenuItem("Collapse All");
                    collapseAllMenuItem.Activated += (s, o) =>
                    {
                        if (this.CollapseAllEvent != null)
                        {
                            this.CollapseAllEvent(this, null);
                        }
                    };

                    this.contextMenu.Add(deleteMenuItem);
                    this.contextMenu.Add(new SeparatorMenuItem());
                    this.contextMenu.Add(expandAllMenuItem);
                    this.contextMenu.Add(collapseAllMenuItem);
                    this.contextMenu.ShowAll();
                }

                // Later right-clicks skip the building step and show the cached menu again.
                this.contextMenu.Popup();
                return true;
            }

            return base.OnButtonReleaseEvent(evnt);
        }
    }
}
