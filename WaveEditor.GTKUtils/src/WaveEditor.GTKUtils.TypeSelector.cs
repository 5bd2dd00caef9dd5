/*
 * Lays out TypeSelector: a text-only combo box inside a vertical box, created with NewText so that
 * TypeSelector can fill it with AppendText. The combo keeps its natural height, and the container
 * stays hidden until its parent shows it.
 */
namespace WaveEditor.GTKUtils
{
    public partial class TypeSelector
    {
        private Gtk.VBox vbox2;
        private Gtk.ComboBox typeCombo;

        protected virtual void Build()
        {
            Stetic.BinContainer.Attach(this);
            this.Name = "WaveEditor.GTKUtils.TypeSelector";

            this.vbox2 = new Gtk.VBox();
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;

            this.typeCombo = Gtk.ComboBox.NewText();
            this.typeCombo.Name = "typeCombo";
            this.vbox2.Add(this.typeCombo);
            Gtk.Box.BoxChild comboChild = (Gtk.Box.BoxChild)this.vbox2[this.typeCombo];
            comboChild.Position = 0;
            comboChild.Expand = false;
            comboChild.Fill = false;

            this.Add(this.vbox2);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }
            this.Hide();
        }
    }
}
