/*
 * Builds a modal one-line prompt: a left-aligned label over an editable entry, with Cancel and OK.
 * Build sets no title, leaves the label empty and connects no handlers, so the title and the
 * question text must be set after Build.
 */
namespace WaveEditor.Dialogs
{
    using Gtk;

    public partial class NewPrompt
    {
        /// <summary>
        /// A text over an entry; Cancel and OK.
        /// </summary>
        protected virtual void Build()
        {
            this.Name = "WaveEditor.Dialogs.NewPrompt";
            this.WindowPosition = WindowPosition.CenterOnParent;
            this.Modal = true;
            this.DefaultWidth = 350;

            this.vbox2 = this.VBox;
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;
            this.vbox2.BorderWidth = 6;

            this.label = new Label() { Name = "label", Xalign = 0F };
            this.vbox2.PackStart(this.label, false, false, 0);
            // The entry is packed without expanding, like the label, so the dialog keeps its
            // natural height at its default width of 350.
            this.entry = new Entry() { Name = "entry", CanFocus = true, IsEditable = true };
            this.vbox2.PackStart(this.entry, false, false, 0);

            this.buttonCancel = new Button(Stock.Cancel) { Name = "buttonCancel", CanFocus = true };
            this.AddActionWidget(this.buttonCancel, ResponseType.Cancel);
            this.buttonOk = new Button(Stock.Ok) { Name = "buttonOk", CanDefault = true, CanFocus = true };
            this.AddActionWidget(this.buttonOk, ResponseType.Ok);

            if (this.Child != null)
            {
                this.Child.ShowAll();
            }
        }
    }
}
