/*
 * Lets the user edit a set of named 3D joints, with a list of names on the left and a property
 * panel for the selected joint. The constructor copies the incoming dictionary's entries into a
 * list store and counts them per type name. The plus and minus buttons add joints of types found
 * by reflection or remove rows, and renames go through the name cell. Nothing reaches Dictionary
 * until OK is clicked, when it is rebuilt from the store rows.
 */
namespace WaveEditor.GTKUtils.Dialogs {
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using Gtk;
    using WaveEditor.Core.ViewModels;
    using WaveEditor.GTKUtils.Widgets;
    using WaveEngine.Common.Helpers;
    using WaveEngine.Framework.Physics3D;
    using Window = Gtk.Window;
    public partial class Joints3DMapDialog : Gtk.Dialog {
        /// <summary>
        /// Shared by every dialog instance, filled once by GetJoint3DList and reused afterwards.
        /// </summary>
        private static System.Collections.Generic.List<TypeInfo> joints;
        /// <summary>
        /// Per type name, the highest number used so far in automatic names such as Type_3.
        /// </summary>
        System.Collections.Generic.IDictionary<string, int> indexes;
        IPropertyContainer root;
        Assembly jointAssembly;
        System.Collections.Generic.IDictionary<string, Joint3D> source;
        System.Collections.Generic.IDictionary<string, Joint3D> result;
        ListStore store;
        TreePath selectedTreePath;
        /// <summary>
        /// Empty until OK is clicked; the incoming dictionary is not written to.
        /// </summary>
        public System.Collections.Generic.IDictionary<string, Joint3D> Dictionary {
            get {
                return result;
            }
        }
        public Joints3DMapDialog(System.Collections.Generic.IDictionary<string, Joint3D> dictionary, IPropertyContainer root) {
            source = dictionary;
            result = new System.Collections.Generic.Dictionary<string, Joint3D>();
            this.root = root;
            this.SetIconFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/AppIcon.ico"));
            this.Build();
            TreeViewColumn nameColumn = new TreeViewColumn();
            nameColumn.Title = "Name";
            // Name cell renderer.
            CellRendererText nameCell = new CellRendererText();
            nameCell.Editable = true;
            nameCell.Edited += NameCell_Edited;
            nameColumn.PackStart(nameCell, true);
            nameColumn.AddAttribute(nameCell, "text", 0);
            tJointNames.AppendColumn(nameColumn);
            store = new ListStore(typeof(string), typeof(Joint3D));
            tJointNames.HeadersVisible = false;
            tJointNames.Model = store;
            tJointNames.Selection.Changed += Selection_Changed;
            this.GetJoint3DList();
            this.LoadValues();
            if (source != null && source.Count > 0) {
                // AddJoint selected each loaded row in turn; this moves the selection back to the
                // first row so its properties are shown.
                tJointNames.Selection.SelectPath(new TreePath("0"));
            }
        }

        private void LoadValues() {
            indexes = new System.Collections.Generic.Dictionary<string, int>();
            if (source != null) {
                foreach (string name in source.Keys) {
                    Joint3D instance = source[name];
                    // Counts loaded joints per type name from ReflectionHelper, the same counters
                    // OnBPlusClicked advances.
                    string type = ReflectionHelper.GetTypeName(instance);
                    this.AddJoint(name, source[name]);
                    if (indexes.ContainsKey(type)) {
                        indexes[type]++;
                    }
                    else {
                        indexes.Add(type, 1);
                    }
                }
            }
        }

        private void GetJoint3DList() {
            if (joints == null) {
                joints = new System.Collections.Generic.List<TypeInfo>();
                // The assembly is loaded by name, and only non-abstract Joint3D subclasses marked
                // with DataContract are offered.
                jointAssembly = Assembly.Load("WaveEngine.Framework");
                var gameTypes = jointAssembly.DefinedTypes;
                foreach (TypeInfo typeInfo in gameTypes) {
                    if (typeInfo.IsSubclassOf(typeof(Joint3D)) && !typeInfo.IsAbstract && typeInfo.IsDefined(typeof(DataContractAttribute))) {
                        joints.Add(typeInfo);
                    }
                }
            }
        }

        private void AddJoint(string name, Joint3D joint) {
            // Rows with a null or empty name are skipped. Selecting the new row fires
            // Selection_Changed, which shows the joint in the property panel.
            if (!string.IsNullOrEmpty(name)) {
                TreeIter iterator = store.AppendValues(name, joint);
                tJointNames.Selection.SelectIter(iterator);
            }
        }

        private void Selection_Changed(object sender, EventArgs e) {
            var paths = tJointNames.Selection.GetSelectedRows();
            if (paths.Length > 0) {
                // Only the first selected row is used; its path is kept for OnBMinusClicked.
                selectedTreePath = paths[0];
                TreeIter iterator;
                tJointNames.Model.GetIter(out iterator, selectedTreePath);
                Joint3D joint3D = tJointNames.Model.GetValue(iterator, 1) as Joint3D;

                // The panel edits the joint through a view model tied to root.
                this.propertyPanel.CurrentInstance = new SimpleObjectVM(joint3D, this.root);
            }
        }

        protected void OnBPlusClicked(object sender, EventArgs e) {
            var dialog = new SelectorDialog(joints);
            var result = (ResponseType)dialog.Run();
            if (result == ResponseType.Ok) {
                TypeInfo selectedType = (TypeInfo)dialog.SelectedItem;
                string typeName = selectedType.Name;
                // Activator needs a public parameterless constructor on the chosen type.
                Joint3D joint3D = Activator.CreateInstance(selectedType) as Joint3D;
                int index = 1;
                if (indexes.ContainsKey(typeName)) {
                    // The counter advances before use: with Type at 2 the first candidate is
                    // Type_3, and if a renamed row already holds Type_3 the loop below moves on to
                    // Type_4.
                    index = ++indexes[typeName];
                }
                else {
                    indexes.Add(typeName, 1);
                }

                var name = string.Format("{0}_{1}", typeName, index);
                // A name already used by a row is passed over, as a rename to it is not applied.
                while (store.Cast<object[]>().Any(row => (string)row[0] == name)) {
                    name = string.Format("{0}_{1}", typeName, ++indexes[typeName]);
                }
                AddJoint(name, joint3D);
            }
            // The selector is destroyed whatever the response.
            dialog.Destroy();
        }

        protected void OnBMinusClicked(object sender, EventArgs e) {
            // Nothing happens until a row has been selected, or when the kept path no longer
            // points at a row.
            if (this.selectedTreePath == null) {
                return;
            }

            TreeIter iterator;
            if (!this.tJointNames.Model.GetIter(out iterator, this.selectedTreePath)) {
                return;
            }
            string item = this.tJointNames.Model.GetValue(iterator, 0) as string;
            store.Remove(ref iterator);
            this.propertyPanel.ClearPanel();
            // Selects the row before the removed one; at the first row Prev fails, the path stays
            // at 0 and the new first row is selected.
            this.selectedTreePath.Prev();
            this.tJointNames.Selection.SelectPath(this.selectedTreePath);
        }

        private void NameCell_Edited(object o, EditedArgs args) {
            store.GetIter(out TreeIter iter, new TreePath(args.Path));
            // Only the shown text changes. A name already used by a row is not applied.
            if (store.GetIterFirst(out TreeIter other)) {
                do {
                    if (string.Equals(store.GetValue(other, 0) as string, args.NewText)) {
                        return;
                    }
                }
                while (store.IterNext(ref other));
            }
            store.SetValue(iter, 0, args.NewText);
        }

        protected void OnButtonOkClicked(object sender, EventArgs e) {
            // Rebuilt from scratch on each OK; an empty store leaves it empty.
            result.Clear();
            if (!store.GetIterFirst(out TreeIter iter)) {
                return;
            }
            do {
                string name = store.GetValue(iter, 0) as string;
                Joint3D joint = store.GetValue(iter, 1) as Joint3D;
                // Add meets no repeated key, because loaded names come from dictionary keys and
                // both adding and renaming skip names already in the store.
                if (!string.IsNullOrEmpty(name) && joint != null) {
                    result.Add(name, joint);
                }
            }
            while (store.IterNext(ref iter));
        }
    }
}
