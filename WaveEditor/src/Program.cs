/*
 * Starts the editor. It sets the default serializer, applies the saved color theme, installs a TLS
 * certificate check and a GLib unhandled-exception handler, and then initializes GTK. Any
 * command-line arguments are split so the first becomes the project path in loadProject and the
 * rest go to the CommandLine parser into options. It then sets the UI thread service, shows the
 * login window and enters the GTK main loop, which returns only when the loop quits.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using CommandLine;
using Gtk;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Model;
using WaveEditor.GTK.Controls;
using WaveEditor.Services;
using WaveEngine.Framework;

namespace WaveEditor
{
    public class Options
    {
        [Option('a', "afterload", Required = false, HelpText = "Action after load project")]
        public AfterLoadMode AfterLoad { get; set; }
    }

    public class MainClass
    {
        /// <summary>
        /// Stays null when the program is started with no arguments, because it is only created
        /// inside the argument branch of Main.
        /// </summary>
        public static Options options;
        public static string loadProject;

        public static void Main(string[] args)
        {
            SerializerFactory.DefaultSerializationType = WaveEngine.Framework.SerializationType.DATACONTRACT;

            SetTheme();

            // A server certificate is accepted only when the SSL policy check reports no errors at
            // all.
            ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
            // Removing before adding keeps exactly one subscription even if this code runs again.
            GLib.ExceptionManager.UnhandledException -= ExceptionManager_UnhandledException;
            GLib.ExceptionManager.UnhandledException += ExceptionManager_UnhandledException;

            Application.Init();

            if (args.Length > 0)
            {
                var modifiedArgs = ParseArguments(args);
                options = new Options();
                Parser.Default.ParseArguments(modifiedArgs, options);
            }

            // Set before the login window is created, so anything that window does through the UI
            // thread service finds it in place.
            WaveEditorServices.UIThreadService = new GtkUIThreadService();

            var window = new LoginWindow();
            window.Show();
            Application.Run();
        }

        private static void SetTheme()
        {
            // Only Dark and Light change anything; any other stored value leaves Colors.BasicColor
            // and the GTK style untouched.
            var theme = (WaveEditor.Core.Model.GeneralDataModel.Themes)WaveEditorServices.ConfigurationService.GetPreferenceProperty("ColorTheme");

            switch (theme)
            {
                case WaveEditor.Core.Model.GeneralDataModel.Themes.Dark:
                    Colors.BasicColor = Colors.White;
                    Rc.Parse(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Themes/gtkrc.win32-dark"));
                    break;
                case WaveEditor.Core.Model.GeneralDataModel.Themes.Light:
                    Colors.BasicColor = Colors.Black;
                    Rc.Parse(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Themes/gtkrc.win32"));
                    break;
            }
        }

        /// <summary>
        /// Traced: ["game.wproj"] sets loadProject and returns an empty array; ["game.wproj", "-a",
        /// "X"] returns ["-a", "X"]; ["game.wproj", "-a"] has only two entries, so it also returns
        /// an empty array and the option is not parsed.
        /// </summary>
        private static string[] ParseArguments(string[] args)
        {
            if (args.Length > 0)
            {
                loadProject = args[0];
            }

            if (args.Length > 2)
            {
                var modifiedArgs = new string[args.Length - 1];
                for (var i = 1; i < args.Length; i++)
                {
                    modifiedArgs[i - 1] = args[i];
                }

                return modifiedArgs;
            }

            return new string[0];
        }

        private static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        private static void ExceptionManager_UnhandledException(GLib.UnhandledExceptionArgs args)
        {
            WaveEditorServices.LogService.TraceError("UnhandledException", args.ExceptionObject.ToString());
            WaveEditorServices.MessengerService.Send(new UserPromptMessage("UnhandledException", args.ExceptionObject.ToString(), UserPromptMessage.MessageType.Error));
            // After the error is logged and shown to the user, GLib is told to end the application
            // rather than continue.
            args.ExitApplication = true;
        }
    }
}
