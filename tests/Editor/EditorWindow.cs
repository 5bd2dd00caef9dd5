using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gtk;
using WaveEditor;
using WaveEditor.Core;
using WaveEditor.Core.Model;
using WaveEditor.Services;
using WaveEngine.Tests.EditorCore;

namespace WaveEngine.Tests.Editor
{
    /// <summary>
    /// The editor's main window as the sign-in window opens it once access is granted (the
    /// session expiry check stays in force, so the tests begin behind it): the editor's services
    /// with the GTK thread service, the signed-in user's name as a stored session keeps it, and
    /// the web requests (engine versions, the user's picture) pointed at a closed loopback port
    /// through the proxy setting (loopback servers bypass it), so they fail as they do offline and
    /// the stored versions serve.
    /// </summary>
    public static class EditorWindow
    {
        public static void Start()
        {
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:9");
            Environment.SetEnvironmentVariable("https_proxy", "http://127.0.0.1:9");
            Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1,localhost");
            EditorEnvironment.Start();
            WaveEditorServices.UIThreadService = new GtkUIThreadService();
            WaveEditorServices.ConfigurationService.WaveVersions = new List<string> { "2.5.0.0" };
            ((SessionModel)WaveEditorServices.ConfigurationService.Preferences["Session"]).UserName = "dev@example.org";
            WaveEditorServices.AuthenticationService.RecoverSessionAsync().Wait();
        }

        /// <summary>
        /// Creates and shows the main window as LoginWindow.GrantAccess does.
        /// </summary>
        public static MainWindow Open(string initProject)
        {
            var window = new MainWindow();
            window.InitProject = initProject;
            window.Show();
            return window;
        }

        /// <summary>
        /// Runs the main loop until the condition holds.
        /// </summary>
        public static void RunUntil(Func<bool> condition, int seconds = 60)
        {
            var timeout = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > timeout)
                {
                    throw new TimeoutException();
                }

                while (Application.EventsPending() && DateTime.UtcNow <= timeout)
                {
                    Application.RunIteration();
                }

                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Activates a menu item of the window by its path of labels, as a click does.
        /// </summary>
        public static void Activate(MainWindow window, params string[] labels)
        {
            IEnumerable<Widget> items = GtkUtils.GtkUtilsEnvironment.Descendants(window).OfType<MenuBar>().Single().Children;
            MenuItem item = null;
            foreach (var label in labels)
            {
                item = items.OfType<MenuItem>().Single(i => (i.Child as Label)?.LabelProp == label);
                items = (item.Submenu as Menu)?.Children;
            }

            item.Activate();
        }

    }
}
