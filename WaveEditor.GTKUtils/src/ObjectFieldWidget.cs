/*
 * Shows one object-valued property either as a "( Null )" row with a New button or as an
 * expandable frame that holds a nested PropertyPanel and a Clear button. Every change goes through
 * the PropertyInstance setter: it writes the value into the view model, switches which layout is
 * visible and raises RefreshInstance. The constructor fills the labels from the view model and
 * keeps the expander's open state mirrored in the view model's Opened flag. It forwards the
 * panel's PropertyChanged events and defers the first setter call to the GTK main loop. The New
 * and Clear buttons reach the model only through that same setter.
 */
namespace WaveEditor.GTKUtils
{
    using System;
    using Gtk;
    using WaveEditor.Core.ViewModels;
    using WaveEditor.GTKUtils.Widgets;

    [System.ComponentModel.ToolboxItem(true)]
    public class ObjectFieldWidget : Gtk.Bin
    {
        private PropertyObjectVM property;

        private Gtk.VBox vbox1;
        private Gtk.HBox nullField;
        private Gtk.Label propertyLabel;
        private Gtk.HBox hbox4;
        private Gtk.HBox hbox5;
        private Gtk.Label label3;
        private Gtk.Button newButton;
        private Gtk.Expander expander;
        private Gtk.Frame frame;
        private Gtk.Alignment GtkAlignment2;
        private Gtk.VBox vbox2;
        private Gtk.HBox hbox6;
        private Gtk.Label classLabel;
        private Gtk.Button clearButton;
        private PropertyPanel propertyPanel;
        private Gtk.Label GtkLabel2;
        private Gtk.Label propertyLabel2;

        /// <summary>
        /// The getter reads straight from the view model. The setter writes there first, so the
        /// layout and the RefreshInstance argument both follow whatever the view model then holds.
        /// </summary>
        public object PropertyInstance
        {
            get
            {
                return this.property.Value;
            }

            set
            {
                this.property.Value = value;

                // The null row and the expander are shown as an exclusive pair, and so are the New
                // and Clear buttons.
                var isNull = value == null;
                this.nullField.Visible = isNull;
                this.expander.Visible = !isNull;
                this.newButton.Visible = isNull;
                this.clearButton.Visible = !isNull;
                // The expander is opened only when there is a value and the view model remembers
                // it as opened.
                this.expander.Expanded = !isNull && property.Opened;

                if (!isNull)
                {
                    // The panel is handed the view model itself, not the raw value.
                    this.propertyPanel.CurrentInstance = this.property;

                    var type = value.GetType();
                    // This is true only for struct types that are neither enums nor primitives. A
                    // user-defined struct hides Clear, since assigning null cannot be held by such
                    // a type. An int or an enum value leaves Clear visible.
                    var isStruct = type.IsValueType && !type.IsEnum && !type.IsPrimitive;

                    this.clearButton.Visible = !isStruct;
                }
                else
                {
                    // With no value there is no new instance to hand over, so the panel is only
                    // refreshed.
                    this.propertyPanel.RefreshPanel();
                }

                this.RefreshInstance?.Invoke(this, this.property.Value);
            }
        }

        /// <summary>
        /// This is raised at the end of every setter call, including the deferred first one queued
        /// by the constructor.
        /// </summary>
        public event EventHandler<object> RefreshInstance;

        /// <summary>
        /// This re-raises the nested panel's events, keeping the panel's own sender and arguments.
        /// </summary>
        public event EventHandler<PropertyChangedHandler> PropertyChanged;

        public ObjectFieldWidget(PropertyObjectVM property)
        {
            this.Build();
            this.property = property;

            this.propertyLabel.Text = this.property.Name;
            this.propertyLabel2.Text = this.property.Name;

            this.classLabel.Text = $"({this.property.Type.Name})";
            this.classLabel.TooltipText = this.property.Type.ToString();

            // The two lambdas below capture this flag. Removal from the parent clears it, so the
            // queued initial assignment is skipped.
            var isActive = true;

            this.expander.Expanded = this.property.Opened;
            // Size allocation is used as the hook that copies the current Expanded state back into
            // Opened, so Opened follows the last layout pass.
            this.expander.SizeAllocated += (e, a) =>
            {
                this.property.Opened = this.expander.Expanded;
            };

            this.propertyPanel.PropertyChanged += (e, a) =>
            {
                this.PropertyChanged?.Invoke(e, a);
            };

            this.Removed += (e, args) =>
            {
                isActive = false;
            };

            // Application.Invoke queues this on the main loop, so it runs after the constructor
            // returns. Handlers the caller attaches right after construction therefore receive the
            // first RefreshInstance.
            Gtk.Application.Invoke((a, e) =>
            {
                if (isActive)
                {
                    this.PropertyInstance = this.property.Value;
                }
            });
        }

        /// <summary>
        /// Activator.CreateInstance needs a public parameterless constructor and throws for
        /// abstract types, interfaces or types without one. If the creation throws, the setter
        /// never runs and the property keeps its old value.
        /// </summary>
        protected void OnNewClicked(object sender, EventArgs e)
        {
            try
            {
                this.PropertyInstance = Activator.CreateInstance(this.property.Type);
            }
            catch (Exception)
            {
                MessageDialog mda = new MessageDialog(
                    this.Toplevel as Gtk.Window,
                    DialogFlags.DestroyWithParent,
                    MessageType.Error,
                    ButtonsType.Close,
                    $"Error creating instance of {this.property.Type.Name}");

                mda.ShowAll();
                // Run blocks in a nested loop until the dialog is closed, and Destroy then
                // releases it.
                mda.Run();
                mda.Destroy();
            }
        }

        /// <summary>
        /// Null sends the widget back to the "( Null )" row through the setter.
        /// </summary>
        protected void OnClearClicked(object sender, EventArgs e)
        {
            this.PropertyInstance = null;
        }

        /// <summary>
        /// Builds a vbox1 with two children. The first is nullField: the property label, then hbox4
        /// &gt; hbox5 with the "( Null )" label and the New button packed at the end. The second is
        /// the expander: frame &gt; alignment &gt; vbox2 holding hbox6 (class label and Clear
        /// button) and the PropertyPanel.
        /// </summary>
        protected virtual void Build()
        {
            Stetic.BinContainer.Attach(this);
            this.Name = "WaveEditor.GTKUtils.ObjectFieldWidget";

            this.vbox1 = new Gtk.VBox();
            this.vbox1.Name = "vbox1";
            this.vbox1.Spacing = 6;

            this.nullField = new Gtk.HBox();
            this.nullField.Name = "nullField";
            this.nullField.Spacing = 6;

            this.propertyLabel = new Gtk.Label();
            this.propertyLabel.WidthRequest = 150;
            this.propertyLabel.HeightRequest = 23;
            this.propertyLabel.Name = "propertyLabel";
            this.propertyLabel.Xalign = 0f;
            // This placeholder text is replaced by the property name in the constructor.
            this.propertyLabel.LabelProp = Mono.Unix.Catalog.GetString("label1");
            this.nullField.Add(this.propertyLabel);
            var propertyLabelChild = (Gtk.Box.BoxChild)this.nullField[this.propertyLabel];
            propertyLabelChild.Position = 0;
            propertyLabelChild.Expand = false;
            propertyLabelChild.Fill = false;

            this.hbox4 = new Gtk.HBox();
            this.hbox4.Name = "hbox4";
            this.hbox4.Spacing = 6;

            this.hbox5 = new Gtk.HBox();
            this.hbox5.Name = "hbox5";
            this.hbox5.Spacing = 6;

            this.label3 = new Gtk.Label();
            this.label3.Name = "label3";
            this.label3.Xalign = 0f;
            this.label3.LabelProp = Mono.Unix.Catalog.GetString("( Null )");
            this.hbox5.Add(this.label3);
            var label3Child = (Gtk.Box.BoxChild)this.hbox5[this.label3];
            label3Child.Position = 0;
            label3Child.Expand = false;
            label3Child.Fill = false;

            this.newButton = new Gtk.Button();
            this.newButton.CanFocus = true;
            this.newButton.Name = "newButton";
            this.newButton.UseStock = true;
            this.newButton.UseUnderline = true;
            this.newButton.Xalign = 1f;
            this.newButton.Label = "gtk-new";
            this.hbox5.Add(this.newButton);
            var newButtonChild = (Gtk.Box.BoxChild)this.hbox5[this.newButton];
            newButtonChild.PackType = PackType.End;
            newButtonChild.Position = 2;
            newButtonChild.Expand = false;
            newButtonChild.Fill = false;

            this.hbox4.Add(this.hbox5);
            var hbox5Child = (Gtk.Box.BoxChild)this.hbox4[this.hbox5];
            hbox5Child.PackType = PackType.End;
            hbox5Child.Position = 0;

            this.nullField.Add(this.hbox4);
            ((Gtk.Box.BoxChild)this.nullField[this.hbox4]).Position = 1;

            this.vbox1.Add(this.nullField);
            var nullFieldChild = (Gtk.Box.BoxChild)this.vbox1[this.nullField];
            nullFieldChild.Position = 0;
            nullFieldChild.Expand = false;
            nullFieldChild.Fill = false;

            this.expander = new Gtk.Expander(null);
            this.expander.CanFocus = true;
            this.expander.Name = "expander";
            // This initial value is overwritten in the constructor by the view model's Opened
            // flag.
            this.expander.Expanded = true;

            this.frame = new Gtk.Frame();
            this.frame.Name = "frame";

            this.GtkAlignment2 = new Gtk.Alignment(0f, 0f, 1f, 1f);
            this.GtkAlignment2.Name = "GtkAlignment2";

            this.vbox2 = new Gtk.VBox();
            this.vbox2.Name = "vbox2";

            this.hbox6 = new Gtk.HBox();
            this.hbox6.Name = "hbox6";
            this.hbox6.Spacing = 6;
            this.hbox6.BorderWidth = 6;

            this.classLabel = new Gtk.Label();
            this.classLabel.WidthRequest = 150;
            this.classLabel.HeightRequest = 23;
            this.classLabel.Name = "classLabel";
            this.classLabel.Xalign = 0f;
            this.classLabel.LabelProp = Mono.Unix.Catalog.GetString("label1");
            this.hbox6.Add(this.classLabel);
            var classLabelChild = (Gtk.Box.BoxChild)this.hbox6[this.classLabel];
            classLabelChild.Position = 0;
            classLabelChild.Expand = false;
            classLabelChild.Fill = false;

            this.clearButton = new Gtk.Button();
            this.clearButton.CanFocus = true;
            this.clearButton.Name = "clearButton";
            this.clearButton.UseStock = true;
            this.clearButton.UseUnderline = true;
            this.clearButton.Label = "gtk-clear";
            this.hbox6.Add(this.clearButton);
            var clearButtonChild = (Gtk.Box.BoxChild)this.hbox6[this.clearButton];
            clearButtonChild.PackType = PackType.End;
            clearButtonChild.Position = 1;
            clearButtonChild.Expand = false;
            clearButtonChild.Fill = false;

            this.vbox2.Add(this.hbox6);
            var hbox6Child = (Gtk.Box.BoxChild)this.vbox2[this.hbox6];
            hbox6Child.Position = 0;
            hbox6Child.Fill = false;

            this.propertyPanel = new PropertyPanel();
            this.propertyPanel.Events = Gdk.EventMask.ButtonPressMask;
            this.propertyPanel.Name = "propertyPanel";
            this.propertyPanel.Mask = 0;
            this.vbox2.Add(this.propertyPanel);
            var propertyPanelChild = (Gtk.Box.BoxChild)this.vbox2[this.propertyPanel];
            propertyPanelChild.PackType = PackType.End;
            propertyPanelChild.Position = 1;

            this.GtkAlignment2.Add(this.vbox2);
            this.frame.Add(this.GtkAlignment2);

            this.GtkLabel2 = new Gtk.Label();
            this.GtkLabel2.Name = "GtkLabel2";
            this.GtkLabel2.UseMarkup = true;
            this.frame.LabelWidget = this.GtkLabel2;
            this.expander.Add(this.frame);

            this.propertyLabel2 = new Gtk.Label();
            this.propertyLabel2.Name = "propertyLabel2";
            this.propertyLabel2.LabelProp = Mono.Unix.Catalog.GetString("Class");
            this.propertyLabel2.UseUnderline = true;
            this.expander.LabelWidget = this.propertyLabel2;

            this.vbox1.Add(this.expander);
            ((Gtk.Box.BoxChild)this.vbox1[this.expander]).Position = 1;

            // ShowAll makes every child visible, and the setter then hides whichever of nullField
            // or expander does not apply.
            this.Add(this.vbox1);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            this.Hide();

            // The click handlers are wired only after both buttons exist.
            this.newButton.Clicked += this.OnNewClicked;
            this.clearButton.Clicked += this.OnClearClicked;
        }
    }
}
