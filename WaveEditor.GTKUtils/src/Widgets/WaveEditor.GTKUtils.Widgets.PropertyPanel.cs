/*
 * Builds the panel's contents as one vertical box with 6-pixel spacing and an 8-pixel border,
 * showing that box and its children while leaving the panel itself hidden.
 */
namespace WaveEditor.GTKUtils.Widgets
{
    public partial class PropertyPanel
    {
        private global::Gtk.VBox panel;

        protected virtual void Build()
        {
            global::Stetic.BinContainer.Attach(this);

            // Widget WaveEditor.GTKUtils.Widgets.PropertyPanel
            this.Name = "WaveEditor.GTKUtils.Widgets.PropertyPanel";

            // Container child WaveEditor.GTKUtils.Widgets.PropertyPanel.Gtk.Container+ContainerChild
            this.panel = new global::Gtk.VBox();
            this.panel.Name = "panel";
            this.panel.Spacing = 6;
            this.panel.BorderWidth = 8;
            this.Add(this.panel);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            // Hide affects only the panel, not the children already shown, so a single Show call
            // on the panel displays the whole tree.
            this.Hide();
        }
    }
}
