/*
 * Builds the fixed part of the bit widget: a vertical box, Container, holding a row with a
 * select-all and a clear-all button. Their clicks go to OnMarkAllBtnClicked and
 * OnClearAllBtnClicked. The constructor calls Build first and only then packs the bit grid into
 * Container, so Container must exist before the grid is added.
 */
namespace WaveEditor.GTKUtils
{
    public partial class BitWiseWidget
    {
        /// <summary>
        /// The constructor packs the bit table into this box as well, so both halves of the class
        /// use it.
        /// </summary>
        private global::Gtk.VBox Container;
        private global::Gtk.HBox hbox1;
        private global::Gtk.Button MarkAllBtn;
        private global::Gtk.Button ClearAllBtn;

        protected virtual void Build()
        {
            global::Stetic.BinContainer.Attach(this);
            this.Name = "WaveEditor.GTKUtils.BitWiseWidget";

            // Container child WaveEditor.GTKUtils.BitWiseWidget
            this.Container = new global::Gtk.VBox();
            this.Container.Name = "Container";

            // Container child Container
            this.hbox1 = new global::Gtk.HBox();
            this.hbox1.Name = "hbox1";

            // Container child hbox1
            this.MarkAllBtn = new global::Gtk.Button();
            this.MarkAllBtn.TooltipMarkup = "Select all";
            this.MarkAllBtn.CanFocus = true;
            this.MarkAllBtn.Name = "MarkAllBtn";
            this.MarkAllBtn.UseUnderline = true;
            // Relief None draws the buttons flat, showing only their icons, while the tooltips say
            // what each one does.
            this.MarkAllBtn.Relief = global::Gtk.ReliefStyle.None;
            var markAllImage = new global::Gtk.Image();
            markAllImage.Pixbuf = global::Stetic.IconLoader.LoadIcon(this, "gtk-zoom-in", global::Gtk.IconSize.Menu);
            this.MarkAllBtn.Image = markAllImage;
            this.hbox1.Add(this.MarkAllBtn);
            var markAllChild = (global::Gtk.Box.BoxChild)this.hbox1[this.MarkAllBtn];
            markAllChild.Position = 0;
            // With Expand and Fill off, both buttons keep their natural size instead of stretching
            // across the row.
            markAllChild.Expand = false;
            markAllChild.Fill = false;

            // Container child hbox1
            this.ClearAllBtn = new global::Gtk.Button();
            this.ClearAllBtn.TooltipMarkup = "Clear all";
            this.ClearAllBtn.CanFocus = true;
            this.ClearAllBtn.Name = "ClearAllBtn";
            this.ClearAllBtn.UseUnderline = true;
            this.ClearAllBtn.Relief = global::Gtk.ReliefStyle.None;
            var clearAllImage = new global::Gtk.Image();
            clearAllImage.Pixbuf = global::Stetic.IconLoader.LoadIcon(this, "gtk-zoom-out", global::Gtk.IconSize.Menu);
            this.ClearAllBtn.Image = clearAllImage;
            this.hbox1.Add(this.ClearAllBtn);
            var clearAllChild = (global::Gtk.Box.BoxChild)this.hbox1[this.ClearAllBtn];
            clearAllChild.Position = 1;
            clearAllChild.Expand = false;
            clearAllChild.Fill = false;
            this.Container.Add(this.hbox1);
            var buttonsChild = (global::Gtk.Box.BoxChild)this.Container[this.hbox1];
            buttonsChild.Position = 1;
            buttonsChild.Expand = false;
            buttonsChild.Fill = false;
            this.Add(this.Container);
            // Child is Container here. ShowAll makes it and the buttons visible, while Hide leaves
            // the widget itself hidden until its owner shows it.
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            this.Hide();
            // Handlers are attached last, after every widget they touch exists.
            this.MarkAllBtn.Clicked += new global::System.EventHandler(this.OnMarkAllBtnClicked);
            this.ClearAllBtn.Clicked += new global::System.EventHandler(this.OnClearAllBtnClicked);
        }
    }
}
