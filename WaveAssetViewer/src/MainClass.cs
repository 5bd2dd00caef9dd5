/*
 * Starts the viewer: after checking for a project path and an asset info path, it sets the data
 * contract serializer, applies the GTK theme from the editor's preferences, and builds the main
 * window from the arguments before running the GTK loop until it quits.
 */
using System;
using System.IO;
using Gtk;
using WaveEditor.Core;
using WaveEditor.Core.Model;
using WaveEngine.Framework;

namespace WaveAssetViewer
{
    /// <summary>
    /// The asset viewer, which the editor starts as <c>WaveAssetViewer.exe "project.weproj" "asset.winfo"</c>.
    /// </summary>
    public class MainClass
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // MainWindow reads args[0] and args[1], so fewer than two arguments end here with exit
            // code 1; extra arguments are ignored.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: WaveAssetViewer.exe <project.weproj> <asset.winfo>");
                Environment.Exit(1);
            }

            // The editor's serializer: the project and the asset's info file are data contract files.
            SerializerFactory.DefaultSerializationType = SerializationType.DATACONTRACT;

            // The theme is parsed before the window and its widgets are created.
            SetTheme();

            Application.Init();

            var window = new MainWindow(args);
            window.Show();
            Application.Run();
        }

        private static void SetTheme()
        {
            var theme = (GeneralDataModel.Themes)WaveEditorServices.ConfigurationService.GetPreferenceProperty("ColorTheme");
            // A theme other than Dark or Light parses no rc file and leaves GTK's default look;
            // both rc files are found under the executable's folder.
            switch (theme)
            {
                case GeneralDataModel.Themes.Dark:
                    Rc.Parse(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Themes/gtkrc.win32-dark"));
                    break;

                case GeneralDataModel.Themes.Light:
                    Rc.Parse(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Themes/gtkrc.win32"));
                    break;
            }
        }
    }
}
