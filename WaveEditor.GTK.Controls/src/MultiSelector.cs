/*
 * Lets the user pick one or several items from a list through a GTK combo box, and shows the
 * chosen items as sorted, joined text in a label. The label sits in the same table cell as the
 * combo. Items are copied into a ListStore whose columns are a checked flag, the display text and
 * a tag. The tag marks the optional All, None and separator rows, and GetShowNoneOrAllOffset maps
 * store rows to ItemsSource indices. Setting ItemsSource or ShowSelectNoneOrAll rebuilds the
 * store. Setting SelectedItems, or picking a row, goes through UpdateSelectedItems or
 * UpdateItemSelection, which keep the check column, the selectedItems list and the label in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Gtk;

namespace WaveEditor.GTK.Controls
{
    [System.ComponentModel.ToolboxItem(true)]
    public partial class MultiSelector : Bin
    {
        private const string DefaultDisplaySeparator = ", ";

        /// <summary>
        /// Values stored in the third store column to mark the extra All, None and separator rows;
        /// real item rows store null there, and RowSeparatorFunc and UpdateItemSelection read this
        /// column.
        /// </summary>
        private const string SelectAllTag = "SelectAll";
        private const string SelectNoneTag = "SelectNone";
        private const string SeparatorTag = "Separator";

        private CellRendererToggle toggleRenderer;
        private CellRendererText textRenderer;
        private ListStore liststore;
        private Label label;
        private ComboBox combo;

        /// <summary>
        /// Held as given; store row i plus GetShowNoneOrAllOffset corresponds to itemsSource[i].
        /// </summary>
        private IList itemsSource;
        /// <summary>
        /// The live selection list returned by SelectedItems; membership is tested with Contains,
        /// so items match by Equals.
        /// </summary>
        private IList selectedItems;

        private bool showSelectNoneOrAll;

        /// <summary>
        /// Defaults to Multiple mode.
        /// </summary>
        public MultiSelector() : this(SelectionMode.Multiple)
        {
        }

        /// <summary>
        /// Mode is set before Init because Init adds the check-box renderer only in Multiple mode,
        /// and it cannot change afterwards.
        /// </summary>
        public MultiSelector(SelectionMode mode)
        {
            this.Mode = mode;

            this.selectedItems = new ArrayList();
            this.showSelectNoneOrAll = false;
            this.DisplaySeparator = DefaultDisplaySeparator;

            this.Init();
        }

        public IList ItemsSource
        {
            get
            {
                return this.itemsSource;
            }

            set
            {
                // Only a different list instance triggers a rebuild, so changes made in place to
                // the current list are not picked up here.
                if (this.itemsSource != value)
                {
                    this.itemsSource = value;
                    this.PopulateItems();
                }
            }
        }

        public IList SelectedItems
        {
            get
            {
                return this.selectedItems;
            }

            set
            {
                // A null value becomes an empty list, and assigning the instance already held does
                // nothing.
                if (this.selectedItems != value)
                {
                    this.UpdateSelectedItems(value ?? new ArrayList());
                }
            }
        }

        public string DisplaySeparator { get; set; }
        
        public SelectionMode Mode { get; private set; }

        public bool ShowSelectNoneOrAll
        {
            get
            {
                return this.showSelectNoneOrAll;
            }

            set
            {
                if (this.showSelectNoneOrAll != value)
                {
                    this.showSelectNoneOrAll = value;
                    this.PopulateItems();
                }
            }
        }

        /// <summary>
        /// Detaches the Changed handler added in Init.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (this.combo != null)
            {
                this.combo.Changed -= this.OnComboBoxChanged;
            }
        }

        private void Init()
        {
            // Build must run first, as it creates the container table used below.
            this.Build();

            this.combo = new ComboBox();
            this.combo.Changed += this.OnComboBoxChanged;
  
            HBox hBox = new HBox(false, 0);

            this.label = new Label();
            this.label.SetAlignment(0.0f, 0.5f);

            hBox.PackStart(this.label, false, true, 1);

            // A spacer at the right end of the label box reserves width for the arrow; it is sized
            // to the combo's arrow-size style property, or 20 when that is not an int.
            int? arrowSize = this.combo.StyleGetProperty("arrow-size") as int?;
            hBox.PackEnd(new HBox { WidthRequest = arrowSize ?? 20 }, false, false, 0);

            // The label box and the combo are attached to the same single table cell, so they
            // occupy the same area.
            container.Attach(hBox, 0, 1, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 0);
            container.Attach(combo, 0, 1, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 0);

            if (this.Mode == SelectionMode.Multiple)
            {
                this.toggleRenderer = new CellRendererToggle();
                this.toggleRenderer.Mode = CellRendererMode.Activatable;
                this.combo.PackStart(this.toggleRenderer, false);
                // Column 0 (checked flag) drives the toggle and column 1 (display text) drives the
                // text renderer; column 2 holds the row tag.
                this.combo.AddAttribute(this.toggleRenderer, "active", 0);
            }

            this.textRenderer = new CellRendererText();
            this.combo.PackStart(this.textRenderer, true);
            this.combo.AddAttribute(this.textRenderer, "text", 1);

            this.combo.RowSeparatorFunc = new TreeViewRowSeparatorFunc(this.RowSeparatorFunc);
            this.container.ShowAll();
        }

        private void PopulateItems()
        {
            if (this.liststore == null)
            {
                // Created once and reused; its columns are checked flag, display text and row tag.
                this.liststore = new ListStore(typeof(bool), typeof(string), typeof(string)); 
            }

            this.liststore.Clear();

            if (this.itemsSource == null)
            {
                return;
            }            

            // The three extra rows occupy rows 0 to 2, matching the offset of 3 from
            // GetShowNoneOrAllOffset.
            if (this.showSelectNoneOrAll && this.Mode == SelectionMode.Multiple)
            {
                this.liststore.InsertWithValues(0, false, "All", SelectAllTag);
                this.liststore.InsertWithValues(1, false, "None", SelectNoneTag);
                this.liststore.InsertWithValues(2, false, string.Empty, SeparatorTag);
            }

            int showSelectNoneOrAllOffset = this.GetShowNoneOrAllOffset();

            for (int i = 0; i < this.itemsSource.Count; i++)
            {
                object item = this.itemsSource[i];
                bool selected = this.selectedItems.Contains(item);
                this.liststore.InsertWithValues(i + showSelectNoneOrAllOffset, selected, item.ToString(), null);
            }

            // Rows are checked from the current selection, then the All and None rows are set
            // before the store is attached to the combo.
            this.UpdateSelectNoneOrAllRowStatus();
            this.combo.Model = this.liststore;
        }

        /// <summary>
        /// Replaces the selection with those source items found in candidates, so candidates not in
        /// ItemsSource are dropped and source order is kept; with no ItemsSource, candidates are kept as given.
        /// </summary>
        private void UpdateSelectedItems(IList candidates)
        {
            // Without a source there are no rows to update, so the candidates are copied into a
            // new list and only the label is refreshed.
            if (this.itemsSource == null)
            {
                this.selectedItems = new ArrayList(candidates);
                this.UpdateDisplayText();
                return;
            }

            int offset = this.GetShowNoneOrAllOffset();

            // The selection list is cleared in place; when a caller passes this same list as
            // candidates, as OnComboBoxChanged does, the result is an empty selection with every
            // row unchecked.
            this.selectedItems.Clear();

            for (int i = 0; i < this.itemsSource.Count; i++)
            {
                TreeIter iter;
                if (this.liststore.GetIter(out iter, new TreePath(new[] { i + offset })))
                {
                    object item = this.itemsSource[i];
                    bool isSelected = candidates.Contains(item);
                    if (isSelected)
                    {
                        this.selectedItems.Add(item);
                    }

                    this.liststore.SetValue(iter, 0, isSelected);
                }
            }

            this.UpdateSelectNoneOrAllRowStatus();
            this.UpdateDisplayText();
        }

        private void UpdateSelectNoneOrAllRowStatus()
        {
            if (this.showSelectNoneOrAll && this.Mode == SelectionMode.Multiple)
            {
                // Example: with four source items, four selected checks All and unchecks None,
                // none selected checks None, and two selected unchecks both. All compares counts
                // only.
                bool none = this.selectedItems.Count == 0;
                bool all = !none && (this.selectedItems.Count == this.itemsSource.Count);

                this.MarkRowAsSelected(0, all);
                this.MarkRowAsSelected(1, none);
            }
        }

        /// <summary>
        /// Sets the checked flag of the store row at the given index, doing nothing if that row
        /// does not exist.
        /// </summary>
        private void MarkRowAsSelected(int row, bool selected)
        {
            TreeIter iter;
            if (this.liststore.GetIter(out iter, new TreePath(new[] { row })))
            {
                this.liststore.SetValue(iter, 0, selected);
            }
        }

        private void UpdateDisplayText()
        {
            List<string> selectedStrings = new List<string>();

            foreach (object o in this.selectedItems)
            {
                selectedStrings.Add(o?.ToString());
            }

            // DefaultIfEmpty keeps Aggregate from throwing on an empty selection, giving an empty
            // label. Strings are sorted before joining, so selected "b" and "a" with ", " show as
            // "a, b".
            label.Text = selectedStrings.DefaultIfEmpty(string.Empty).OrderBy(s => s).Aggregate((a, b) => a + this.DisplaySeparator + b);
            this.combo.TooltipText = this.label.Text;
        }

        private void OnComboBoxChanged(object sender, EventArgs args)
        {
            // Returns when no row is active, which also covers the Changed event raised when
            // ClearComboBoxDisplayText resets Active to -1.
            if (this.combo.Active == -1)
            {
                return;
            }

            if (this.Mode == SelectionMode.Single)
            {
                // In Single mode the offset is always 0, so the active row index is the source
                // index.
                int offset = this.GetShowNoneOrAllOffset();
                var selectedItem = this.itemsSource[this.combo.Active - offset];
                if (selectedItem == null)
                {
                    this.selectedItems.Clear();
                    this.UpdateSelectedItems(this.selectedItems);
                }
                else
                {
                    this.UpdateSelectedItems(new[] { selectedItem });
                }
            }
            else
            {   
                // In Multiple mode the picked row's checked flag is flipped in the store, then the
                // new state is applied to the selection.
                TreeIter iter;
                if (this.liststore.GetIter(out iter, new TreePath(new[] { this.combo.Active })))
                {
                    bool selected = (bool)this.liststore.GetValue(iter, 0);
                    this.liststore.SetValue(iter, 0, !selected);
                    this.UpdateItemSelection(iter, this.combo.Active.ToString(), !selected);
                }
            }

            // Resetting the active row clears the combo's own display of the pick and lets the
            // same row raise Changed again the next time it is picked.
            this.ClearComboBoxDisplayText();
        }

        /// <summary>
        /// Receives the store row index as text and parses it back; the row's tag decides whether
        /// this is the All row, the None row, the separator or a real item.
        /// </summary>
        private void UpdateItemSelection(TreeIter iter, string indexPath, bool selected)
        {            
            int activeIndex = -1;
            if (int.TryParse(indexPath, out activeIndex))
            {
                GLib.Value value = default(GLib.Value);
                this.liststore.GetValue(iter, 2, ref value);

                string valueTag = value.Val as string;

                // select/clear all items
                if (valueTag == SelectAllTag)
                {
                    // All and None rewrite every row's flag through UpdateSelectedItems, which
                    // also replaces the flag just flipped on the All or None row itself.
                    this.UpdateSelectedItems(this.itemsSource);
                    return;
                }

                if (valueTag == SelectNoneTag)
                {
                    this.UpdateSelectedItems(new object[0].ToList());
                    return;
                }

                if (valueTag != SeparatorTag)
                {
                    // Maps store row to source index; for example, with the three extra rows
                    // shown, row 5 is itemsSource[2].
                    int offset = this.GetShowNoneOrAllOffset();
                    object item = this.itemsSource[activeIndex - offset];
                    if (selected)
                    {
                        this.selectedItems.Add(item);
                    }
                    else
                    {
                        this.selectedItems.Remove(item);
                    }

                    this.UpdateSelectNoneOrAllRowStatus();
                    this.UpdateDisplayText();
                }
            }
        }

        private void ClearComboBoxDisplayText()
        {
            if (this.combo.Active >= 0)
            {
                this.combo.Active = -1; // remove the display text show in the entry.
            }
        }

        /// <summary>
        /// Number of store rows before the first source item: 3 when the extra rows are shown in
        /// Multiple mode, otherwise 0.
        /// </summary>
        private int GetShowNoneOrAllOffset()
        {
            if (this.showSelectNoneOrAll == false || this.Mode != SelectionMode.Multiple)
            {
                return 0;
            }

            // None, All and separator
            return 3;
        }

        /// <summary>
        /// Tells the combo to draw a row as a separator line when its tag column holds
        /// SeparatorTag.
        /// </summary>
        private bool RowSeparatorFunc(TreeModel model, TreeIter iter)
        {
            GLib.Value value = default(GLib.Value);
            this.liststore.GetValue(iter, 2, ref value);

            return (value.Val as string) == SeparatorTag;
        }
    }
}
