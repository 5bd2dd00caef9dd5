/*
 * Shows an IList taken from a property view model as a one-column GTK list, where the user can
 * add, remove, rename and reorder items and edit the selected item in an embedded property panel.
 * The ListStore rows hold the same object references as Model. Refresh rebuilds the rows from
 * Model, add and remove update both, and OnOrderChanged moves a Model entry when a row is dragged.
 * The optional delegates are called with the affected item after an add, remove, panel edit or
 * selection change. Names come from a string member marked NameKey, and a caller-named bool member
 * decides which items may be deleted, renamed or dragged.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Gtk;

using WaveEditor.Core.ViewModels;
using WaveEditor.Core.Shared.Helpers;

using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.GTKUtils.Widgets;
using WaveEditor.GTKUtils.Dialogs;

namespace WaveEditor.GTKUtils
{
    [System.ComponentModel.ToolboxItem(true)]
    public partial class ListWidget : Gtk.Bin
    {
        /// <summary>
        /// Single-column store whose rows hold the item objects themselves, which other methods
        /// compare by reference with Model entries.
        /// </summary>
        ListStore store = null;
        /// <summary>
        /// The list being edited; it stays null when the property's value is not an IList.
        /// </summary>
        public System.Collections.IList Model { get; private set; }
        public Type ItemType { get; private set; }

        PropertyListVM property = null;
        IPropertyContainer rootContainer = null;

        public event EventHandler Changed;
        public event EventHandler<PropertyChangedHandler> PropertyChanged;

        /// <summary>
        /// Supplies the choices for the add dialog; when null, Add creates an ItemType instance
        /// directly.
        /// </summary>
        Func<IEnumerable<object>> availableItems;
        /// <summary>
        /// First public string member of ItemType that carries NameKey; null turns off name display
        /// by key and renaming.
        /// </summary>
        IValueMember nameProperty = null;
        /// <summary>
        /// Bool member whose name the caller passes as canDeleteItem; while null, every item counts
        /// as deletable.
        /// </summary>
        IValueMember canDeleteProperty = null;
        bool useNameKey = false;
        bool reorderable = false;
        CellRendererText nameCell = null;
        string selectItemTitle = string.Empty;

        /// <summary>
        /// Callbacks are run through DynamicInvoke with a single item argument, so each must accept
        /// exactly one parameter of a compatible type.
        /// </summary>
        Delegate addItemMethod = null;
        Delegate removeItemMethod = null;
        Delegate updateItemMethod = null;
        Delegate selectionChangedItemMethod = null;

        object SelectedItem { 
            // Clears the selection, then walks the rows and selects and scrolls to the first row
            // holding the same reference as value; with no match, nothing stays selected.
            set
            {
                TreePath path = null;
                int index = Model.IndexOf(value);

                TreeIter iter;
                store.GetIterFirst(out iter);

                listView.Selection.UnselectAll();

                do
                {
                    object item = store.GetValue(iter, 0);
                    if (item != null && item == value)
                    {
                        path = store.GetPath(iter);
                        listView.ScrollToCell(path, listView.Columns[0], true, 0.0f, 0.0f);
                        listView.Selection.SelectPath(path);
                        return;
                    }

                } while (store.IterNext(ref iter));
            }
            // Returns the object in the first selected row, or null; single selection mode allows
            // at most one selected row.
            get 
            {
                TreePath[] paths = listView.Selection.GetSelectedRows();
                if (paths.Length > 0)
                {
                    TreeIter treeIter;
                    store.GetIter(out treeIter, paths[0]);
                    return store.GetValue(treeIter, 0);
                }

                return null;
            }
        }

        /// <summary>
        /// Set while Refresh rebuilds the store, so OnOrderChanged ignores the RowChanged signals
        /// raised by appending rows.
        /// </summary>
        bool isRefreshing = false;
        bool itemEditable = false;

        public ListWidget(PropertyListVM property, Type itemType, bool reorderable, bool itemEditable, bool useNameKey, bool showOrder, string legend, string selectItemTitle, IPropertyContainer rootContainer, Func<IEnumerable<object>> availableItems, string canDeleteItem, Delegate addItemMethod, Delegate removeItemMethod, Delegate updateItemMethod, Delegate selectionChangedItemMethod)
        {
            this.property = property;
            this.rootContainer = rootContainer;
            this.useNameKey = useNameKey;
            this.reorderable = reorderable;
            this.selectItemTitle = selectItemTitle;
            this.itemEditable = itemEditable;

            // Build creates the child widgets used below, so it must run before legend, vbox1,
            // frame1 or listView are touched.
            this.Build();

            this.ItemType = itemType;
            // The as-cast leaves Model null when the value is not an IList; Refresh then disables
            // the remove button.
            this.Model = ((PropertyVM)this.property).Value as IList;

            this.availableItems = availableItems;

            this.addItemMethod = addItemMethod;
            this.removeItemMethod = removeItemMethod;
            this.updateItemMethod = updateItemMethod;
            this.selectionChangedItemMethod = selectionChangedItemMethod;

            this.nameCell = new CellRendererText();
            this.nameCell.Editable = this.useNameKey;
            this.nameCell.Edited += OnNameEdited;

            this.elementName.Text = itemType.Name;
            if (!string.IsNullOrEmpty(legend))
            {
                this.legend.Text = legend;
            }
            else
            {
                // Without legend text, the label is taken out of the layout rather than left
                // empty.
                this.vbox1.Remove(this.legend);
            }

            TreeViewColumn col = new TreeViewColumn();
            col.PackStart(this.nameCell, false);
            // The text attribute binds column 0, but the cell data function set next overwrites
            // the text with the item's name each time the cell is drawn.
            col.AddAttribute(this.nameCell, "text", 0);
            col.SetCellDataFunc(this.nameCell, this.GetItemName);

            // The optional order column shows each row's zero-based position through GetItemIndex.
            if (showOrder)
            {
                CellRendererText orderCell = new CellRendererText();
                orderCell.Width = 25;
                orderCell.Editable = false;

                TreeViewColumn colOrder = new TreeViewColumn();
                colOrder.PackStart(orderCell, false);
                colOrder.AddAttribute(orderCell, "text", 0);
                colOrder.SetCellDataFunc(orderCell, this.GetItemIndex);

                this.listView.AppendColumn(colOrder);
            }

            this.listView.AppendColumn(col);

            // One column typed as ItemType; the item objects are stored, not their names.
            this.store = new ListStore(this.ItemType);
            // RowChanged is how a drag inside the reorderable view is carried back to Model.
            this.store.RowChanged += OnOrderChanged;
            this.listView.Model = store;
            this.listView.Reorderable = this.reorderable;

            this.listView.HeadersVisible = false;
            this.listView.Selection.Mode = SelectionMode.Single;
            // The editing frame stays hidden until Selection_Changed shows it for a selected item.
            this.frame1.Visible = false;

            this.listView.Selection.Changed += Selection_Changed;

            // Panel edits first reach updateItemMethod with the edited instance, then go on to
            // this widget's PropertyChanged subscribers.
            this.elementPanel.PropertyChanged += (object sender, PropertyChangedHandler e) => {
                
                this.updateItemMethod?.DynamicInvoke(this.elementPanel.CurrentInstance?.Instance);
                this.PropertyChanged?.Invoke(sender, e);
            };

            if (!itemEditable)
            {
                this.vbox1.Remove(this.frame1);
            }

            var valuesMembersFields = ValueFieldFactory.GetValueMembersFromType(itemType, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, true, true, true);
            // With several matching members, only the first is used.
            this.nameProperty = valuesMembersFields.Where(p => p.GetCustomAttributes<WaveEngine.Common.Attributes.NameKey>(false).Count() > 0 && p.PropertyType == typeof(string)).FirstOrDefault();

            if (!string.IsNullOrEmpty(canDeleteItem))
            {
                this.canDeleteProperty = valuesMembersFields.Where(p => p.Name == canDeleteItem && p.PropertyType == typeof(bool)).FirstOrDefault();
            }

            // Refresh fills the store first; selecting its first row then raises
            // Selection_Changed, which loads the panel and sets the button and edit states. An
            // empty store leaves nothing selected.
            this.Refresh();

            // Select first element
            TreeIter iter;
            if(this.store.GetIterFirst(out iter))
            {
                listView.Selection.SelectIter(iter);
            }
        }

        /// <summary>
        /// Applies an in-place rename from the name cell. Protected items keep their name, and
        /// blank or unchanged text is ignored. Otherwise the text and the names of all Model items,
        /// including the edited item's current name, go to NameService.NewName, and its result is
        /// written back through nameProperty.
        /// </summary>
        void OnNameEdited(object o, EditedArgs args)
        {
            if (this.useNameKey && this.nameProperty != null)
            {
                TreeIter iter;
                store.GetIterFromString(out iter, args.Path);

                object item = store.GetValue(iter, 0);
                if (item != null)
                {
                    if (!this.CanDeleteItem(item))
                    {
                        return;
                    }

                    string name = this.nameProperty.GetValue(item) as string;
                    if (!string.IsNullOrWhiteSpace(args.NewText) && name != args.NewText)
                    {
                        var resultName = WaveEditorServices.NameService.NewName(args.NewText, this.GetNames());
                        this.nameProperty.SetValue(ref item, resultName);
                    }
                }
            }

        }

        /// <summary>
        /// Cell data function for the order column: it writes the row's first path index, so the
        /// top row shows 0.
        /// </summary>
        void GetItemIndex(TreeViewColumn tree_column, CellRenderer cell, TreeModel tree_model, TreeIter iter)
        {
            (cell as CellRendererText).Text = tree_model.GetPath(iter).Indices[0].ToString();
        }

        /// <summary>
        /// True when no can-delete member was found; otherwise the member's bool value for this
        /// item.
        /// </summary>
        bool CanDeleteItem(object item)
        {
            return (this.canDeleteProperty == null) || ((bool)this.canDeleteProperty.GetValue(item));
        }

        /// <summary>
        /// Cell data function for the name column: it shows the NameKey value when names are in use
        /// and ToString otherwise. When a can-delete member exists, deletable items are drawn at
        /// weight 400 in italic and protected ones at weight 700 upright.
        /// </summary>
        void GetItemName(TreeViewColumn tree_column, CellRenderer cell, TreeModel tree_model, TreeIter iter)
        {
            object item = store.GetValue(iter, 0);

            CellRendererText text = cell as CellRendererText;

            if (this.useNameKey && this.nameProperty != null)
            {
                text.Text = this.nameProperty.GetValue(item) as string;
            }
            else
            {
                text.Text = item.ToString();
            }

            if (this.canDeleteProperty != null)
            {
                if (this.CanDeleteItem(item))
                {
                    text.Weight = 400;
                    text.Style = Pango.Style.Italic;
                }
                else
                {
                    text.Weight = 700;
                    text.Style = Pango.Style.Normal;
                }
            }

        }

        /// <summary>
        /// With an item selected, this loads it into the panel when editing is on, and enables
        /// remove, dragging and renaming only for deletable items. It then calls
        /// selectionChangedItemMethod. When the selection becomes empty, nothing is changed and the
        /// previous button and panel state remains.
        /// </summary>
        void Selection_Changed(object sender, EventArgs e)
        {
            SimpleObjectVM simpleObject = null;

            var item = this.SelectedItem;
            if (item != null)
            {
                simpleObject = new SimpleObjectVM(item, this.rootContainer);

                if (this.itemEditable)
                {
                    this.elementName.Text = item.GetType().Name;
                    this.elementPanel.CurrentInstance = simpleObject;
                    this.frame1.Visible = item != null;
                }

                bool canDeleteItem = (item != null) && this.CanDeleteItem(item);
                this.removeButton.Sensitive = canDeleteItem;
                this.listView.Reorderable = this.reorderable && canDeleteItem;
                this.nameCell.Editable = this.useNameKey && canDeleteItem;

                this.selectionChangedItemMethod?.DynamicInvoke(item);
            }
        }

        /// <summary>
        /// Rebuilds every row from Model in list order; a null Model leaves the store empty and the
        /// remove button disabled.
        /// </summary>
        public void Refresh()
        {
            this.isRefreshing = true;
            this.store.Clear();

            if (this.Model != null)
            {
                foreach (var item in this.Model)
                {
                    this.store.AppendValues(item);
                }
            }
            else
            {
                this.removeButton.Sensitive = false;
            }

            this.isRefreshing = false;
        }

        /// <summary>
        /// Mirrors a row move into Model. The new path index counts the item still in its old
        /// place, so a downward move is reduced by one because the item is removed first. Example:
        /// in A,B,C,D, dragging B to path 3 gives newIndex 2, and Remove then Insert(2) yields
        /// A,C,B,D.
        /// </summary>
        void OnOrderChanged(object o, RowChangedArgs args)
        {
            if (!this.isRefreshing)
            {
                var item = store.GetValue(args.Iter, 0);
                var currentIndex = this.Model.IndexOf(item);
                var newIndex = args.Path.Indices[0];
                if (newIndex > currentIndex)
                {
                    newIndex--;
                }

                this.Model.Remove(item);
                this.Model.Insert(newIndex, item);
            }
        }

        /// <summary>
        /// Adds one item. With availableItems set, the user picks from a SelectorDialog, and a
        /// picked Type is instantiated; a null or empty choice list shows an info message instead.
        /// Without availableItems, a fresh ItemType is created. Cancelling leaves newElement null,
        /// so nothing is added. Any exception is reported in an error dialog.
        /// </summary>
        protected void OnAddClicked(object sender, EventArgs e)
        {
            try
            {
                object newElement = null;
                if (this.availableItems != null)
                {
                    var items = availableItems();
                    if (items != null && items.Count() > 0)
                    {
                        SelectorDialog dialog = new SelectorDialog(items.ToList<object>(), this.selectItemTitle);
                        try
                        {
                            if (dialog.Run() == (int)ResponseType.Ok)
                            {
                                newElement = dialog.SelectedItem;

                                if (newElement is Type)
                                {
                                    newElement = Activator.CreateInstance(newElement as Type);
                                }
                            }
                        }
                        finally
                        {
                            // The dialog is destroyed whether Run returns Ok, returns another
                            // response or throws.
                            dialog.Destroy();
                        }
                    }
                    else
                    {
                        WaveEditorServices.MessengerService.Send(
                            new UserPromptMessage(
                                "Cannot select new item",
                                "There is no available item to select",
                                UserPromptMessage.MessageType.Info));
                        return;
                    }
                }
                else
                {
                    // Needs a public parameterless constructor; otherwise the exception is caught
                    // below and shown as an error.
                    newElement = Activator.CreateInstance(this.ItemType);
                }

                if (newElement == null)
                {
                    return;
                }

                // A new item's name starts from its own NameKey value, or from ItemType's name
                // when that is empty, and is passed through NameService.NewName with the existing
                // names.
                if (this.useNameKey && this.nameProperty != null)
                {
                    string name = this.nameProperty.GetValue(newElement) as string;
                    if (string.IsNullOrEmpty(name))
                    {
                        name = this.ItemType.Name;
                    }

                    var resultName = WaveEditorServices.NameService.NewName(name, this.GetNames());
                    this.nameProperty.SetValue(ref newElement, resultName);
                }

                this.Model.Add(newElement);
                this.addItemMethod?.DynamicInvoke(newElement);

                // The row must exist before SelectedItem is set, because the setter searches the
                // store rows for the new reference.
                this.store.AppendValues(newElement);
                this.SelectedItem = newElement;

                if (this.Changed != null)
                {
                    this.Changed(this, null);
                }
            }
            catch (Exception)
            {
                MessageDialog dialog = new MessageDialog(this.Toplevel as Gtk.Window, DialogFlags.DestroyWithParent, MessageType.Error, ButtonsType.Close, string.Format("Error creating instance of {0}", this.ItemType.Name));
                dialog.ShowAll();
                dialog.Run();
                dialog.Destroy();

                return;
            }
        }

        /// <summary>
        /// Collects the NameKey values of every Model item that is not the same reference as
        /// exception. It needs nameProperty to be non-null, and both callers check that first.
        /// </summary>
        List<string> GetNames(object exception = null)
        {
            var list = new List<string>();
            foreach (var item in this.Model)
            {
                if (item != exception)
                {
                    list.Add(this.nameProperty.GetValue(item) as string);
                }
            }
            return list;
        }

        /// <summary>
        /// Removes the selected item only if it is deletable, in this order: Model, then
        /// removeItemMethod, then the store row found by reference, then Changed.
        /// </summary>
        protected void OnRemoveClicked(object sender, EventArgs e)
        {
            object removedObject = this.SelectedItem;
            if (removedObject != null)
            {
                if (!this.CanDeleteItem(removedObject))
                {
                    return;
                }

                this.Model.Remove(removedObject);
                this.removeItemMethod?.DynamicInvoke(removedObject);

                TreeIter iter;
                var found = false;
                this.store.GetIterFirst(out iter);
                do
                {
                    if (this.store.GetValue(iter, 0) == removedObject)
                    {
                        found = true;
                        break;
                    }
                }
                while (this.store.IterNext(ref iter));

                if (found)
                {
                    this.store.Remove(ref iter);
                }

                if (this.Changed != null)
                {
                    this.Changed(this, null);
                }
            }
        }
    }
}
