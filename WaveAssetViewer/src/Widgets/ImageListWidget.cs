/*
 * Shows a list of images as rows, each pairing a preview pixbuf with an editable name, in a tree
 * view whose rows can be reordered. The constructor wires the drop, edit, row-change, selection
 * and button-release events to handlers and binds a three-column store as the model.
 */
using System;
using System.Collections.Generic;

namespace WaveAssetViewer.Widgets
{
    public class ImageListWidget : Gtk.TreeView
    {
        private Gtk.TreeStore store;

        public ImageListWidget()
        {
            DragDataReceived += OnDragDataReceived;
            Reorderable = true;

            Gtk.CellRendererText cellText = new Gtk.CellRendererText();
            // Editable lets the user rename a row in place, and the new text is reported through
            // Edited.
            cellText.Editable = true;
            cellText.Edited += OnNameEditer;

            // Layout préview & text
            Gtk.CellRendererPixbuf pixCell = new Gtk.CellRendererPixbuf();
            Gtk.TreeViewColumn colText = new Gtk.TreeViewColumn();
            colText.Title = "ImageText";
            colText.PackStart(pixCell, false);
            // Attribute indices match the store below: 0 is the preview pixbuf and 1 is the shown
            // name, while column 2 has no renderer, so it stays hidden.
            colText.AddAttribute(pixCell, "pixbuf", 0);
            colText.PackStart(cellText, false);
            colText.AddAttribute(cellText, "text", 1);
            AppendColumn(colText);

            // Model = Preview, assetname, filename (hidden)
            store = new Gtk.TreeStore(typeof(Gdk.Pixbuf), typeof(string), typeof(string));
            store.RowChanged += OnImageOrderChanged;

            Model = store;
            ExpandAll();

            Selection.Changed += OnSelectChanged;
            ButtonReleaseEvent += OnImageRelease;
        }

        private void OnImageRelease(object o, Gtk.ButtonReleaseEventArgs args)
        {
        }

        private void OnSelectChanged(object sender, EventArgs e)
        {
        }

        private void OnImageOrderChanged(object o, Gtk.RowChangedArgs args)
        {
        }

        private void OnNameEditer(object o, Gtk.EditedArgs args)
        {
        }

        private void OnDragDataReceived(object o, Gtk.DragDataReceivedArgs args)
        {
        }


        public void Refresh(List<string> images)
        {
        }

    }
}
