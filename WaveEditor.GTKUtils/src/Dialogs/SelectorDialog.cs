/*
 * A dialog that lists the items of a given list by their ToString text and lets the user pick one.
 * Each row keeps its display text in column 0 and the item itself in column 1. Every selection
 * change copies the column-1 object into SelectedItem. The first row is preselected, and OK is
 * enabled only when the list has items. Pressing Return, or releasing the mouse twice within 500
 * ms, responds with Ok.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GLib;
using Gtk;

namespace WaveEditor.GTKUtils.Dialogs
{
    public partial class SelectorDialog : Gtk.Dialog
    {
        /// <summary>
        /// May be null, in which case the store stays empty and OK is disabled.
        /// </summary>
        private System.Collections.IList options;
        private ListStore store;
        private object selectedItem;
        private TreePath selectedTreePath;
        /// <summary>
        /// True during the 500 ms after a mouse release; a second release in that time counts as a
        /// double click.
        /// </summary>
        private bool firstClick = false;
        private object firstClickType;
        private Gtk.ScrolledWindow scrolledwindow1;
        private Gtk.TreeView treeView;
        private Gtk.Button buttonCancel;
        private Gtk.Button buttonOk;

        public object SelectedItem
        {
            get { return selectedItem; }
        }

        /// <summary>
        /// newItemLegend replaces the title only when it is not null or empty.
        /// </summary>
        public SelectorDialog(System.Collections.IList options, string newItemLegend = null) : base()
        {
            this.options = options;
            this.SetIconFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/AppIcon.ico"));
            this.Build();
            if (!string.IsNullOrEmpty(newItemLegend))
            {
                this.Title = newItemLegend;
            }

            var columnName = new TreeViewColumn();
            columnName.Title = "Name";
            var rendererName = new CellRendererText();
            columnName.PackStart(rendererName, true);
            columnName.AddAttribute(rendererName, "text", 0);
            this.treeView.AppendColumn(columnName);

            this.store = new Gtk.ListStore(typeof(string), typeof(object));
            this.treeView.HeadersVisible = false;
            this.treeView.Model = store;
            this.treeView.Selection.Changed += Selection_Changed;
            this.treeView.ButtonReleaseEvent += TreeView_ButtonReleaseEvent;

            this.LoadValues();
            if (this.options != null && this.options.Count > 0)
            {
                // Selecting row "0" fires Selection_Changed, so SelectedItem is set before the
                // user does anything.
                treeView.Selection.SelectPath(new TreePath("0"));
            }

            this.buttonOk.Sensitive = this.options != null && this.options.Count > 0;
        }

        private void LoadValues()
        {
            if (this.options != null)
            {
                foreach (var item in this.options)
                {
                    store.AppendValues(item.ToString(), item);
                }
            }
        }

        private void Selection_Changed(object sender, EventArgs e)
        {
            TreeIter iter;

            // Only the first selected row is read; an empty selection leaves SelectedItem as it
            // was.
            TreePath[] tpath = this.treeView.Selection.GetSelectedRows();

            if (tpath.Length > 0)
            {
                this.selectedTreePath = tpath[0];
                this.treeView.Model.GetIter(out iter, this.selectedTreePath);
                var outSelectedItem = this.treeView.Model.GetValue(iter, 1);
                this.selectedItem = outSelectedItem;
            }
        }

        protected override bool OnKeyReleaseEvent(Gdk.EventKey evnt)
        {
            if (evnt.Key == Gdk.Key.Return)
            {
                this.Respond(ResponseType.Ok);
            }

            return base.OnKeyReleaseEvent(evnt);
        }

        /// <summary>
        /// Any two releases within 500 ms confirm, even on different rows; Ok is then given with
        /// whatever row is selected.
        /// </summary>
        private void TreeView_ButtonReleaseEvent (object o, ButtonReleaseEventArgs args)
        {
            if (!this.firstClick)
            {
                this.firstClick = true;
                this.firstClickType = this.SelectedItem;
                GLib.Timeout.Add(500, new GLib.TimeoutHandler(DoubleClickTimer));
            }
            else
            {
                this.Respond(ResponseType.Ok);
            }
        }

        private bool DoubleClickTimer()
        {
            this.firstClick = false;
            // Returning false makes the timeout fire only once.
            return false;
        }
    }
}
