/*
 * Builds the modal Add Component dialog: a filter entry above the component tree, and Cancel and
 * OK buttons answering their responses. Build lays out and shows the children without calling Show
 * on the dialog, then connects the entry's change and focus handlers and the tree's button-release
 * handler.
 */
namespace WaveEditor.Dialogs
{
    using System;
    using Gtk;
    using Mono.Unix;

    public partial class AddComponentDialog
    {
        /// <summary>
        /// A filter entry over the component tree; Cancel and OK.
        /// </summary>
        protected virtual void Build()
        {
            this.Name = "WaveEditor.Dialogs.AddComponentDialog";
            this.Title = Catalog.GetString("Add Component");
            this.WindowPosition = WindowPosition.CenterOnParent;
            this.Modal = true;
            this.DefaultWidth = 450;
            this.DefaultHeight = 500;

            // vbox2 is the dialog's own content box; its 6-pixel spacing and border apply to the
            // entry and the tree.
            this.vbox2 = this.VBox;
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;
            this.vbox2.BorderWidth = 6;

            // The placeholder text equals defaultFilterText, which the focus handlers replace.
            this.filterEntry = new Entry(Catalog.GetString("Filter Components...")) { Name = "filterEntry", CanFocus = true };
            this.vbox2.PackStart(this.filterEntry, false, false, 0);

            this.scrolledwindow1 = new ScrolledWindow() { Name = "scrolledwindow1", ShadowType = ShadowType.In };
            this.treeComponents = new TreeView() { Name = "treeComponents", CanFocus = true };
            this.scrolledwindow1.Add(this.treeComponents);
            this.vbox2.PackStart(this.scrolledwindow1, true, true, 0);

            this.buttonCancel = new Button(Stock.Cancel) { Name = "buttonCancel", CanFocus = true };
            this.AddActionWidget(this.buttonCancel, ResponseType.Cancel);
            this.buttonOk = new Button(Stock.Ok) { Name = "buttonOk", CanDefault = true, CanFocus = true };
            this.AddActionWidget(this.buttonOk, ResponseType.Ok);

            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            // The entry already holds its placeholder text when this handler is attached, so that
            // initial text never triggers OnFilterEntryChanged; only later text changes do.
            this.filterEntry.Changed += new EventHandler(this.OnFilterEntryChanged);
            this.filterEntry.FocusInEvent += new FocusInEventHandler(this.OnFilterEntryFocusInEvent);
            this.filterEntry.FocusOutEvent += new FocusOutEventHandler(this.OnFilterEntryFocusOutEvent);
            // Clicks in the tree reach OnTreeComponentsButtonReleaseEvent when the mouse button is
            // let go.
            this.treeComponents.ButtonReleaseEvent += new ButtonReleaseEventHandler(this.OnTreeComponentsButtonReleaseEvent);
        }
    }
}
