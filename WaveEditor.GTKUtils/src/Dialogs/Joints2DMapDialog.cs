/*
 * Shows a dialog for editing a map of named 2D physics joints. The constructor lays out the
 * widgets, fills a two-column list store (name, joint) from the given dictionary and selects the
 * first row. Selecting a row shows that joint in the property panel. The plus and minus buttons
 * add and remove rows, and names are edited in place. The store is the working copy while the
 * dialog is open; only the OK button copies it into the dictionary exposed by the Dictionary
 * property, so a cancelled dialog leaves that dictionary empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using WaveEditor.Core.ViewModels;
using WaveEditor.GTKUtils.Widgets;
using WaveEngine.Common.Helpers;
using WaveEngine.Framework.Physics2D;

namespace WaveEditor.GTKUtils.Dialogs
{
    public class Joints2DMapDialog : Gtk.Dialog
    {
        /// <summary>
        /// Concrete joint types offered by the add button. The list is static, so it is filled on
        /// the first dialog built and reused by every later one.
        /// </summary>
        private static List<TypeInfo> joints;
        /// <summary>
        /// Per-type counters for the numeric suffix of generated names. After loading two joints of
        /// type X, the entry for X is 2, so the next added X is named X_3.
        /// </summary>
        private IDictionary<string, int> indexes;
        private Assembly jointAssembly;
        /// <summary>
        /// The dictionary passed to the constructor. It is only read here, to fill the store.
        /// </summary>
        private IDictionary<string, Joint2D> source;
        private IDictionary<string, Joint2D> result;
        private Gtk.ListStore store;
        /// <summary>
        /// Path of the row last reported by the selection. The minus button removes this row.
        /// </summary>
        private Gtk.TreePath selectedTreePath;
        private Gtk.HPaned hpaned1;
        private Gtk.VBox vbox2;
        private Gtk.ScrolledWindow scrolledwindow1;
        private Gtk.TreeView tJointNames;
        private Gtk.HBox hbox1;
        private Gtk.Button bMinus;
        private Gtk.Button bPlus;
        private Gtk.ScrolledWindow scrolledwindow2;
        private PropertyPanel propertyPanel;
        private Gtk.Button buttonCancel;
        private Gtk.Button buttonOk;

        public Joints2DMapDialog(IDictionary<string, Joint2D> dictionary)
        {
            // The source may be null, which gives an empty list.
            this.source = dictionary;
            this.result = new Dictionary<string, Joint2D>();

            // Set Window Icon
            this.SetIconFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/AppIcon.ico"));

            this.Build();

            Gtk.TreeViewColumn namesColumn = new Gtk.TreeViewColumn();
            namesColumn.Title = "Name";
            Gtk.CellRendererText nameCell = new Gtk.CellRendererText();
            nameCell.Editable = true;
            nameCell.Edited += this.NameCell_Edited;
            namesColumn.PackStart(nameCell, true);
            namesColumn.AddAttribute(nameCell, "text", 0);
            this.tJointNames.AppendColumn(namesColumn);

            this.store = new Gtk.ListStore(typeof(string), typeof(Joint2D));
            this.tJointNames.HeadersVisible = false;
            this.tJointNames.Model = this.store;
            // This handler is hooked before the rows are loaded, so each row that AddJoint selects
            // during loading updates the property panel as it is added.
            this.tJointNames.Selection.Changed += this.Selection_Changed;

            this.GetJoint2DList();
            this.LoadValues();

            // AddJoint leaves the last loaded row selected, so the first row is selected here to
            // start the list at the top.
            if (this.source != null && this.source.Count > 0)
            {
                this.tJointNames.Selection.SelectPath(new Gtk.TreePath("0"));
            }
        }

        public IDictionary<string, Joint2D> Dictionary
        {
            get
            {
                // Empty until OK is clicked. It is then rebuilt from the store on each OK.
                return this.result;
            }
        }

        /// <summary>
        /// Appends every source entry to the store and counts the entries of each joint type. These
        /// counts seed the name suffixes used by the plus button.
        /// </summary>
        private void LoadValues()
        {
            this.indexes = new Dictionary<string, int>();

            if (this.source != null)
            {
                foreach (var name in this.source.Keys)
                {
                    var joint = this.source[name];
                    var type = ReflectionHelper.GetTypeName(joint);
                    this.AddJoint(name, this.source[name]);
                    if (this.indexes.ContainsKey(type))
                    {
                        this.indexes[type]++;
                    }
                    else
                    {
                        this.indexes.Add(type, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Scans the WaveEngine.Framework assembly once. It keeps types that derive from Joint2D,
        /// are not abstract and carry DataContractAttribute. Later calls return at once, and
        /// jointAssembly stays unset on those dialogs.
        /// </summary>
        private void GetJoint2DList()
        {
            if (joints == null)
            {
                joints = new List<TypeInfo>();

                this.jointAssembly = Assembly.Load("WaveEngine.Framework");

                var types = this.jointAssembly.DefinedTypes;
                foreach (var type in types)
                {
                    if (type.IsSubclassOf(typeof(Joint2D)) && !type.IsAbstract && type.IsDefined(typeof(DataContractAttribute)))
                    {
                        joints.Add(type);
                    }
                }
            }
        }

        /// <summary>
        /// A null or empty name is skipped without adding a row. Each added row is also selected,
        /// which raises Selection_Changed and shows the new joint.
        /// </summary>
        private void AddJoint(string name, Joint2D joint)
        {
            if (!string.IsNullOrEmpty(name))
            {
                var iter = this.store.AppendValues(name, joint);
                this.tJointNames.Selection.SelectIter(iter);
            }
        }

        /// <summary>
        /// Uses only the first selected row. It reads the joint from column 1 and wraps it in a
        /// SimpleObjectVM for the property panel. When nothing is selected, the panel is left as it
        /// was.
        /// </summary>
        private void Selection_Changed(object sender, EventArgs e)
        {
            Gtk.TreeIter iter;
            var rows = this.tJointNames.Selection.GetSelectedRows();
            if (rows.Length > 0)
            {
                this.selectedTreePath = rows[0];
                this.tJointNames.Model.GetIter(out iter, this.selectedTreePath);
                var joint = this.tJointNames.Model.GetValue(iter, 1) as Joint2D;

                this.propertyPanel.CurrentInstance = new SimpleObjectVM(joint);
            }
        }

        /// <summary>
        /// Asks the user for a joint type in a selector dialog. It then creates an instance through
        /// its parameterless constructor and names it type name, underscore, counter.
        /// </summary>
        protected void OnBPlusClicked(object sender, EventArgs e)
        {
            SelectorDialog jointsSelector = new SelectorDialog(joints);

            var result = (Gtk.ResponseType)jointsSelector.Run();
            if (result == Gtk.ResponseType.Ok)
            {
                var type = jointsSelector.SelectedType;
                var typeName = type.Name;
                var joint = Activator.CreateInstance(type) as Joint2D;

                int index = 1;
                if (this.indexes.ContainsKey(typeName))
                {
                    // The counter is raised and stored before use, so a removed row never gives
                    // its number back to a later add.
                    index = ++this.indexes[typeName];
                }
                else
                {
                    this.indexes.Add(typeName, 1);
                }

                string jointName = string.Format("{0}_{1}", typeName, index);
                // A name already used by a row is passed over, as a rename to it is not applied.
                while (this.store.Cast<object[]>().Any(row => (string)row[0] == jointName))
                {
                    jointName = string.Format("{0}_{1}", typeName, ++this.indexes[typeName]);
                }

                this.AddJoint(jointName, joint);
            }

            // The selector is destroyed whatever the response, including on cancel.
            jointsSelector.Destroy();
        }

        /// <summary>
        /// Does nothing when no row has been selected or the stored path no longer points at a row.
        /// </summary>
        protected void OnBMinusClicked(object sender, EventArgs e)
        {
            if (this.selectedTreePath == null)
            {
                return;
            }

            Gtk.TreeIter iter;
            if (!this.tJointNames.Model.GetIter(out iter, this.selectedTreePath))
            {
                return;
            }

            string jointName = this.tJointNames.Model.GetValue(iter, 0) as string;

            this.store.Remove(ref iter);

            this.propertyPanel.ClearPanel();
            // Moves the path to the previous row so that row gets the selection. At the first row
            // the path stays at 0, which then points at the row that moved up, if there is one.
            this.selectedTreePath.Prev();
            this.tJointNames.Selection.SelectPath(this.selectedTreePath);
        }

        /// <summary>
        /// The edit is rejected when any row, the edited row included, already holds the new text.
        /// Re-entering the same name therefore changes nothing. An empty name is accepted here, but
        /// OK will then leave that row out of the result.
        /// </summary>
        private void NameCell_Edited(object o, Gtk.EditedArgs args)
        {
            Gtk.TreeIter iter;

            this.store.GetIter(out iter, new Gtk.TreePath(args.Path));

            // A name already used by a row is not applied.
            Gtk.TreeIter other;
            if (this.store.GetIterFirst(out other))
            {
                do
                {
                    if (string.Equals(this.store.GetValue(other, 0) as string, args.NewText))
                    {
                        return;
                    }
                }
                while (this.store.IterNext(ref other));
            }

            this.store.SetValue(iter, 0, args.NewText);
        }

        /// <summary>
        /// Rebuilds the result in store order. Rows with an empty name or no joint are skipped.
        /// Edits and generated names keep names unique among rows, so the Add calls do not meet a
        /// duplicate key.
        /// </summary>
        protected void OnButtonOkClicked(object sender, EventArgs e)
        {
            this.result.Clear();
            Gtk.TreeIter iter;

            if (this.store.GetIterFirst(out iter))
            {
                do
                {
                    var name = (this.store.GetValue(iter, 0) as string);
                    var joint = (this.store.GetValue(iter, 1) as Joint2D);
                    if (!string.IsNullOrEmpty(name) && joint != null)
                    {
                        this.result.Add(name, joint);
                    }
                }
                while (this.store.IterNext(ref iter));
            }
        }

        /// <summary>
        /// Lays out a horizontal pane with the name list and its plus/minus buttons on the left and
        /// the property panel on the right, then the Cancel and OK buttons. The click handlers are
        /// connected last, after the widgets exist. The constructor must call this before it
        /// touches tJointNames or propertyPanel.
        /// </summary>
        protected virtual void Build()
        {
            Stetic.Gui.Initialize(this);
            this.Name = "WaveEditor.GTKUtils.Dialogs.Joints2DMapDialog";
            this.Title = Mono.Unix.Catalog.GetString("Joints 2D Map");
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;

            Gtk.VBox dialogBox = this.VBox;
            dialogBox.Name = "dialog1_VBox";
            dialogBox.BorderWidth = 2;

            this.hpaned1 = new Gtk.HPaned();
            this.hpaned1.CanFocus = true;
            this.hpaned1.Name = "hpaned1";
            // Starting divider position in pixels. With Resize set false on the left child, extra
            // width on resize goes to the property panel.
            this.hpaned1.Position = 274;
            this.hpaned1.BorderWidth = 8;

            this.vbox2 = new Gtk.VBox();
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;

            this.scrolledwindow1 = new Gtk.ScrolledWindow();
            this.scrolledwindow1.CanFocus = true;
            this.scrolledwindow1.Name = "scrolledwindow1";
            this.scrolledwindow1.ShadowType = Gtk.ShadowType.In;

            this.tJointNames = new Gtk.TreeView();
            this.tJointNames.CanFocus = true;
            this.tJointNames.Name = "tJointNames";
            this.scrolledwindow1.Add(this.tJointNames);
            this.vbox2.Add(this.scrolledwindow1);
            Gtk.Box.BoxChild scrolledChild = (Gtk.Box.BoxChild)this.vbox2[this.scrolledwindow1];
            scrolledChild.Position = 0;

            this.hbox1 = new Gtk.HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;

            this.bMinus = new Gtk.Button();
            this.bMinus.TooltipMarkup = "Remove Joint";
            this.bMinus.CanFocus = true;
            this.bMinus.Name = "bMinus";
            this.bMinus.UseUnderline = true;
            Gtk.Image minusImage = new Gtk.Image();
            minusImage.Pixbuf = new Gdk.Pixbuf(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/Icons/minus.png"));
            this.bMinus.Image = minusImage;
            this.hbox1.Add(this.bMinus);
            Gtk.Box.BoxChild minusChild = (Gtk.Box.BoxChild)this.hbox1[this.bMinus];
            // Both buttons pack from the end, so the positions set here order them along the right
            // edge of the row rather than at the left.
            minusChild.PackType = Gtk.PackType.End;
            minusChild.Position = 1;
            minusChild.Expand = false;
            minusChild.Fill = false;

            this.bPlus = new Gtk.Button();
            this.bPlus.TooltipMarkup = "Add Joint";
            this.bPlus.CanFocus = true;
            this.bPlus.Name = "bPlus";
            this.bPlus.UseUnderline = true;
            Gtk.Image plusImage = new Gtk.Image();
            plusImage.Pixbuf = new Gdk.Pixbuf(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/Icons/plus.png"));
            this.bPlus.Image = plusImage;
            this.hbox1.Add(this.bPlus);
            Gtk.Box.BoxChild plusChild = (Gtk.Box.BoxChild)this.hbox1[this.bPlus];
            plusChild.PackType = Gtk.PackType.End;
            plusChild.Position = 2;
            plusChild.Expand = false;
            plusChild.Fill = false;

            this.vbox2.Add(this.hbox1);
            Gtk.Box.BoxChild buttonsChild = (Gtk.Box.BoxChild)this.vbox2[this.hbox1];
            buttonsChild.PackType = Gtk.PackType.End;
            buttonsChild.Position = 1;
            buttonsChild.Expand = false;
            buttonsChild.Fill = false;

            this.hpaned1.Add(this.vbox2);
            Gtk.Paned.PanedChild listChild = (Gtk.Paned.PanedChild)this.hpaned1[this.vbox2];
            listChild.Resize = false;

            this.scrolledwindow2 = new Gtk.ScrolledWindow();
            this.scrolledwindow2.CanFocus = true;
            this.scrolledwindow2.Name = "scrolledwindow2";
            this.scrolledwindow2.ShadowType = Gtk.ShadowType.In;

            Gtk.Viewport viewport = new Gtk.Viewport();
            viewport.ShadowType = Gtk.ShadowType.None;

            this.propertyPanel = new PropertyPanel();
            this.propertyPanel.Events = Gdk.EventMask.ButtonPressMask;
            this.propertyPanel.Name = "propertyPanel";
            this.propertyPanel.Mask = 0;
            viewport.Add(this.propertyPanel);
            this.scrolledwindow2.Add(viewport);
            this.hpaned1.Add(this.scrolledwindow2);

            dialogBox.Add(this.hpaned1);
            Gtk.Box.BoxChild panedChild = (Gtk.Box.BoxChild)dialogBox[this.hpaned1];
            panedChild.Position = 0;

            Gtk.HButtonBox actionArea = this.ActionArea;
            actionArea.Name = "dialog1_ActionArea";
            actionArea.Spacing = 10;
            actionArea.BorderWidth = 5;
            actionArea.LayoutStyle = Gtk.ButtonBoxStyle.End;

            this.buttonCancel = new Gtk.Button();
            this.buttonCancel.CanDefault = true;
            this.buttonCancel.CanFocus = true;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseStock = true;
            this.buttonCancel.UseUnderline = true;
            this.buttonCancel.Label = "gtk-cancel";
            // Registering the buttons as action widgets makes Run return the matching response
            // type when one is clicked.
            this.AddActionWidget(this.buttonCancel, Gtk.ResponseType.Cancel);
            Gtk.ButtonBox.ButtonBoxChild cancelChild = (Gtk.ButtonBox.ButtonBoxChild)actionArea[this.buttonCancel];
            cancelChild.Expand = false;
            cancelChild.Fill = false;

            this.buttonOk = new Gtk.Button();
            this.buttonOk.CanDefault = true;
            this.buttonOk.CanFocus = true;
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.UseStock = true;
            this.buttonOk.UseUnderline = true;
            this.buttonOk.Label = "gtk-ok";
            this.AddActionWidget(this.buttonOk, Gtk.ResponseType.Ok);
            Gtk.ButtonBox.ButtonBoxChild okChild = (Gtk.ButtonBox.ButtonBoxChild)actionArea[this.buttonOk];
            okChild.Position = 1;
            okChild.Expand = false;
            okChild.Fill = false;

            // ShowAll is applied to the content, and Show then maps the dialog itself. This
            // happens inside the constructor, before the rows are loaded.
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            this.DefaultWidth = 748;
            this.DefaultHeight = 482;
            this.Show();

            // OK also has its own handler, which copies the store into the result. Cancel has
            // none, so it leaves the result as it was.
            this.bPlus.Clicked += this.OnBPlusClicked;
            this.bMinus.Clicked += this.OnBMinusClicked;
            this.buttonOk.Clicked += this.OnButtonOkClicked;
        }
    }
}
