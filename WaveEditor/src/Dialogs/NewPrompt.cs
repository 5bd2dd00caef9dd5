using System;
using System.IO;
using Gdk;
using Gtk;

namespace WaveEditor.Dialogs
{
	/// <summary>
	/// New resource dialog
	/// </summary>
	public partial class NewPrompt : Dialog
    {
        VBox vbox2;
        Label label;
        Entry entry;
        Button buttonCancel;
        Button buttonOk;

		/// <summary>
		/// Gets the input text.
		/// </summary>
		/// <value>The input text.</value>
		public string InputText
		{
			get { return this.entry.Text; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WaveEditor.Dialogs.NewPrompt"/> class.
		/// </summary>
		/// <param name="title">Title.</param>
		/// <param name="text">Text.</param>
		/// <param name="defaultName">Default name.</param>
		public NewPrompt(string title, string text, string defaultName)
		{
            this.SetIconFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/AppIcon.ico"));
            this.Build();
			this.Title = title;
			this.label.Text = text;
			this.entry.Text = defaultName;
			// Focus starts in the entry so the user can type the name right away.
			this.entry.GrabFocus();
		}

		/// <summary>
		/// On the key release event.
		/// </summary>
		/// <returns>The key release event.</returns>
		/// <param name="evnt">Evnt.</param>
		protected override bool OnKeyReleaseEvent(EventKey evnt)
		{
			// Enter acts as the OK button. This uses key release, so the Enter press that opened
			// the dialog does not confirm it at once.
			if (evnt.Key == Gdk.Key.Return)
			{
				this.Respond(ResponseType.Ok);
			}

			// The base handler still runs after Respond, so normal key processing is kept.
			return base.OnKeyReleaseEvent(evnt);
		}
	}
}
