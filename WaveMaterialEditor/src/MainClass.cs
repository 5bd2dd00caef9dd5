using System;
using System.IO;
using Gtk;
using WaveEditor.Core;
using WaveEditor.Core.Model;
using WaveEngine.Framework;

namespace WaveMaterialEditor
{
    class MainClass
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // Must be set before any service serializes, so that the project and the .wmat files are
            // read and written as the editor and the game read and write them (data contract).
            SerializerFactory.DefaultSerializationType = SerializationType.DATACONTRACT;

            // GTK resource files must be parsed before Application.Init for the theme to apply to
            // new widgets.
            SetTheme();

            Application.Init();

            var app = new MainWindow(args);
            app.Show();
            Application.Run();
        }

        private static void SetTheme()
        {
            // Any other value keeps the default GTK theme.
            var theme = (GeneralDataModel.Themes)WaveEditorServices.ConfigurationService.GetPreferenceProperty("ColorTheme");
            switch (theme)
            {
                case GeneralDataModel.Themes.Dark:
                    Rc.Parse(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Themes/gtkrc.win32-dark"));
                    break;

                case GeneralDataModel.Themes.Light:
                    Rc.Parse(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Themes/gtkrc.win32"));
                    break;

                default:
                    break;
            }
        }
    }
}
