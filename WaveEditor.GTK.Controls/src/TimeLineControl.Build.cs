/*
 * Builds the control's widget tree as a vertical box with three rows. The top row holds the
 * selection-length caption, its value and an FPS label on the right. The middle row is the
 * timeline canvas that TimeLineControl.cs paints and fills with draggable drawables. The bottom
 * row holds the start and end spin buttons with their captions. The constructor must call Build
 * before touching any of these fields, because they are only assigned here.
 */
namespace WaveEditor.GTK.Controls
{
    using Cairo;
    using Gtk;
    using WaveEditor.GTK.Controls.Drawables;
    using WaveEditor.GTK.Controls.Extensions;
    using WaveEditor.GTK.Controls.Models;

    public partial class TimeLineControl
    {
        /// <summary>
        /// Root container that stacks the header row, the canvas and the entry row at positions 0,
        /// 1 and 2.
        /// </summary>
        private VBox vbox1;

        private HBox hbox1;

        private Label lengthLabel;

        private Label lengthValueLabel;

        private Label fpsLabel;

        /// <summary>
        /// Canvas that hosts the selector and keyframe drawables and is repainted by the expose
        /// handler in TimeLineControl.cs.
        /// </summary>
        private DrawableObjectManager timelineCanvas;

        private HBox hbox2;

        private Label startEntryLabel;

        /// <summary>
        /// Start-frame spin button, read by EntryRangeChanged and written by UpdateSelectionRange.
        /// </summary>
        private SpinButton entry1;

        /// <summary>
        /// End-frame spin button, paired with entry1 in the same way.
        /// </summary>
        private SpinButton entry2;

        private Label endEntryLabel;

        /// <summary>
        /// Only assigns and packs widgets and wires no events, so the constructor subscribes
        /// handlers after this returns.
        /// </summary>
        protected virtual void Build()
        {
            Stetic.Gui.Initialize(this);
            Stetic.BinContainer.Attach(this);
            this.WidthRequest = 300;
            this.Name = "WaveEditor.GTK.Controls.TimeLineControl";
            this.vbox1 = new Gtk.VBox();
            this.vbox1.Name = "vbox1";
            this.vbox1.Spacing = 6;
            // BorderWidth is unsigned, hence the cast.
            this.vbox1.BorderWidth = ((uint)(3));
            this.hbox1 = new Gtk.HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;

            // Container child hbox1.Gtk.Box+BoxChild
            this.lengthLabel = new Gtk.Label();
            this.lengthLabel.Name = "lengthLabel";
            this.lengthLabel.LabelProp = Mono.Unix.Catalog.GetString("Selection length");
            this.hbox1.Add(this.lengthLabel);
            var w1 = (Gtk.Box.BoxChild)(this.hbox1[this.lengthLabel]);
            w1.Position = 0;
            w1.Expand = false;
            w1.Fill = false;

            // Container child hbox1.Gtk.Box+BoxChild
            this.lengthValueLabel = new Gtk.Label();
            this.lengthValueLabel.Name = "lengthValueLabel";
            // Placeholder until UpdateSelectionRange writes the selection length formatted with
            // two decimals.
            this.lengthValueLabel.LabelProp = Mono.Unix.Catalog.GetString("??");
            this.hbox1.Add(this.lengthValueLabel);
            var w2 = (Gtk.Box.BoxChild)(this.hbox1[this.lengthValueLabel]);
            w2.Position = 1;
            w2.Expand = false;
            w2.Fill = false;

            // Container child hbox1.Gtk.Box+BoxChild
            this.fpsLabel = new Gtk.Label();
            this.fpsLabel.Name = "fpsLabel";
            // Placeholder until FpsUpdated writes "{Fps} FPS".
            this.fpsLabel.LabelProp = Mono.Unix.Catalog.GetString("30FPS");
            this.hbox1.Add(this.fpsLabel);
            var w3 = (Gtk.Box.BoxChild)(this.hbox1[this.fpsLabel]);
            // Packing from the end keeps the FPS label at the right edge while the two length
            // labels stay on the left.
            w3.PackType = Gtk.PackType.End;
            w3.Position = 2;
            w3.Expand = false;
            w3.Fill = false;
            this.vbox1.Add(this.hbox1);
            var w4 = (Gtk.Box.BoxChild)(this.vbox1[this.hbox1]);
            w4.Position = 0;
            w4.Expand = false;
            w4.Fill = false;

            // Container child vbox1.Gtk.Box+BoxChild
            this.timelineCanvas = new DrawableObjectManager();
            // With 42 px allocated, GetTicksPaintArea takes off the 12 px picker strip, which
            // leaves a 30 px band for ticks.
            this.timelineCanvas.HeightRequest = 42;
            this.timelineCanvas.Name = "timelineCanvas";
            this.vbox1.Add(this.timelineCanvas);
            var w5 = (Gtk.Box.BoxChild)(this.vbox1[this.timelineCanvas]);
            w5.Position = 1;
            // Fill is left at its default, unlike the other rows.
            w5.Expand = false;
            this.hbox2 = new Gtk.HBox();
            this.hbox2.Name = "hbox2";
            this.hbox2.Spacing = 6;

            // Container child hbox2.Gtk.Box+BoxChild
            this.startEntryLabel = new Gtk.Label();
            this.startEntryLabel.Name = "startEntryLabel";
            this.startEntryLabel.LabelProp = Mono.Unix.Catalog.GetString("Start");

            this.hbox2.Add(this.startEntryLabel);
            var w6 = (Gtk.Box.BoxChild)(this.hbox2[this.startEntryLabel]);
            w6.Position = 0;
            w6.Expand = false;
            w6.Fill = false;

            // Container child hbox2.Gtk.Box+BoxChild
            this.entry1 = new Gtk.SpinButton(0, 100, 1);
            this.entry1.CanFocus = true;
            this.entry1.Name = "entry1";
            this.entry1.Adjustment.PageIncrement = 10;
            this.entry1.ClimbRate = 1;
            this.entry1.Digits = ((uint)(2));
            this.entry1.Numeric = true;
            this.hbox2.Add(this.entry1);
            var w7 = (Gtk.Box.BoxChild)(this.hbox2[this.entry1]);
            w7.Position = 1;
            w7.Expand = false;
            w7.Fill = false;

            // Container child hbox2.Gtk.Box+BoxChild
            this.entry2 = new Gtk.SpinButton(0, 100, 1);
            this.entry2.CanFocus = true;
            this.entry2.Name = "entry2";
            this.entry2.Adjustment.PageIncrement = 10;
            this.entry2.ClimbRate = 1;
            this.entry2.Digits = ((uint)(2));
            this.entry2.Numeric = true;
            this.hbox2.Add(this.entry2);
            var w9 = (Gtk.Box.BoxChild)(this.hbox2[this.entry2]);
            // Both end-packed children are laid out from the right, so entry2 sits at the far
            // right with the End label just to its left.
            w9.PackType = Gtk.PackType.End;
            w9.Position = 2;
            w9.Expand = false;
            w9.Fill = false;

            // Container child hbox2.Gtk.Box+BoxChild
            this.endEntryLabel = new Gtk.Label();
            this.endEntryLabel.Name = "endEntryLabel";
            this.endEntryLabel.LabelProp = Mono.Unix.Catalog.GetString("End");
            this.hbox2.Add(this.endEntryLabel);
            var w10 = (Gtk.Box.BoxChild)(this.hbox2[this.endEntryLabel]);
            w10.PackType = Gtk.PackType.End;
            w10.Position = 3;
            w10.Expand = false;
            w10.Fill = false;
            this.vbox1.Add(this.hbox2);
            var w11 = (Gtk.Box.BoxChild)(this.vbox1[this.hbox2]);
            w11.Position = 2;
            w11.Expand = false;
            w11.Fill = false;
            this.Add(this.vbox1);
            // The children are shown but the control itself is hidden, so whoever adds the control
            // has to show it.
            if ((this.Child != null))
            {
                this.Child.ShowAll();
            }
            this.Hide();
        }
    }
}
