/*
 * Build sets up Stetic, adds a 1 by 1 non-homogeneous table as the widget's only child, and hides
 * the widget; MultiSelector's Init then fills that table.
 */
namespace WaveEditor.GTK.Controls
{
    public partial class MultiSelector
    {
        private global::Gtk.Table container;

        protected virtual void Build()
        {
            global::Stetic.Gui.Initialize(this);
            global::Stetic.BinContainer.Attach(this);
            this.Name = "WaveEditor.GTK.Controls.MultiSelector";
            this.container = new global::Gtk.Table(1u, 1u, false);
            this.container.Name = "container";
            this.Add(this.container);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            this.Hide();
        }
    }
}
