/*
 * Runs the authentication service against a local sign-in server that knows one user and password,
 * with the AuthenticationUrl preference pointed at it. The test checks the session recovery result
 * when nothing is stored, a wrong password, and a correct one. After the server is disposed, it
 * checks the error for an unreachable address. The preference is cleared in finally so other tests
 * do not use this URL.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using WaveEditor.Core;
using WaveEditor.Core.Model;
using Xunit;
using static WaveEditor.Core.Services.AuthenticationService;

namespace WaveEngine.Tests.EditorCore
{
    /// <summary>
    /// The login window's sign-in against the loopback stand-in of the sign-in server, which the
    /// AuthenticationUrl setting points at. A good answer ends at the session's expiry check.
    /// </summary>
    public class SignInTests
    {
        [Fact]
        public async Task SignInIsRefusedForAWrongPasswordStopsAtTheExpiryCheckAndFailsWithoutAServer()
        {
            EditorEnvironment.Start();
            var general = (GeneralDataModel)WaveEditorServices.ConfigurationService.Preferences["General"];
            var authentication = WaveEditorServices.AuthenticationService;

            // Binding to port 0 lets the operating system pick a free port, which is read back and
            // then released for the server.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            try
            {
                using (var server = new SignInServer.SignInServer(port, "ann", "secret"))
                {
                    server.Start();
                    general.AuthenticationUrl = server.Url;

                    // Nothing is stored yet, so recovering a session fails on the stored user or
                    // password.
                    Assert.Equal(AuthenticationResult.UserOrPasswordStoredError, await authentication.RecoverSessionAsync());
                    Assert.Equal(AuthenticationResult.AuthenticationError, await authentication.Authenticate("ann", "wrong", false));
                    // The correct password gets past authentication and ends at the expiry check,
                    // which reports a deserializer error with this server.
                    Assert.Equal(AuthenticationResult.DeserializerError, await authentication.Authenticate("ann", "secret", true));
                }

                // The using block has disposed the server, so nothing answers on the port and the
                // result is a connection error.
                Assert.Equal(AuthenticationResult.InternetConnectionError, await authentication.Authenticate("ann", "secret", false));
            }
            finally
            {
                general.AuthenticationUrl = null;
            }
        }
    }
}
