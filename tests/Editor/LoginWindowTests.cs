/*
 * Signs in through a real LoginWindow against a SignInServer listening on a free loopback port,
 * typing into the window's entries, clicking Login and reading the answer from its error label. A
 * wrong password gets the refusal text, the right one ends with the deserializer error, and no new
 * main window opens either way. AuthenticationUrl points at the server only during the test and is
 * reset to null afterwards, along with destroying the window.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Gtk;
using WaveEditor;
using WaveEditor.Core;
using WaveEditor.Core.Model;
using Xunit;
using static WaveEngine.Tests.Editor.EditorWindow;
using static WaveEngine.Tests.GtkUtils.GtkUtilsEnvironment;

namespace WaveEngine.Tests.Editor
{
    /// <summary>
    /// The sign-in window against the loopback stand-in of the sign-in server: the user types and
    /// presses Login.
    /// </summary>
    [Collection("EditorWindow")]
    public class LoginWindowTests
    {
        [Fact]
        public void AWrongPasswordIsRefusedAndARightOneEndsAtTheSessionExpiryCheck()
        {
            var general = (GeneralDataModel)WaveEditorServices.ConfigurationService.Preferences["General"];
            // Port 0 lets the system choose a free port; the listener is stopped so that the
            // sign-in server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Main windows are counted beforehand so that a successful sign-in opening another one
            // would show up.
            int mainWindows = Window.ListToplevels().OfType<MainWindow>().Count();
            var window = new LoginWindow();
            try
            {
                using (var server = new SignInServer.SignInServer(port, "ann@example.org", "secret"))
                {
                    server.Start();
                    general.AuthenticationUrl = server.Url;

                    Assert.Equal("User or Password incorrect", SignIn(window, "wrong"));
                    Assert.Equal("Deserializer message error", SignIn(window, "secret"));
                    Assert.Equal(mainWindows, Window.ListToplevels().OfType<MainWindow>().Count());
                }
            }
            finally
            {
                general.AuthenticationUrl = null;
                window.Destroy();
            }
        }

        /// <summary>
        /// Fills both entries, clicks Login and waits for an answer, so each call returns the label
        /// text for that one attempt.
        /// </summary>
        private static string SignIn(LoginWindow window, string password)
        {
            var entries = Descendants(window).OfType<Entry>().ToList();
            entries.Single(e => e.Name == "userEntry").Text = "ann@example.org";
            entries.Single(e => e.Name == "passwordEntry").Text = password;
            var error = Descendants(window).OfType<Label>().Single(l => l.Name == "errorLabel");
            // The label is cleared first so that a previous answer is not mistaken for this one.
            error.Text = string.Empty;

            Descendants(window).OfType<Button>().Single(b => b.Name == "login").Click();
            // "Loading..." is shown while the request runs, so only a different non-empty text
            // counts as the answer.
            RunUntil(() => error.Text.Length > 0 && error.Text != "Loading...");
            return error.Text;
        }
    }
}
