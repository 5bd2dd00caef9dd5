/*
 * Declares a dialog with a label, a list view, a progress bar and cancel and convert buttons; the
 * constructor loads the window icon from the application folder, then calls Build.
 */
namespace WaveEditor.Dialogs
{
    using System;
    using System.IO;
    using Gtk;

    public partial class ConverterDialog : Dialog
    {
        VBox vbox2;
        Label label1;
        ScrolledWindow scrolledwindow2;
        TreeView platformList;
        ProgressBar progressBar;
        Button cancelButton;
        Button convertButton;

        public ConverterDialog()
        {
            this.SetIconFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/AppIcon.ico"));
            this.Build();
        }
    }
}
