// Stand-in for the sign-in server that the editor's AuthenticationService posts its token request
// to. It listens on loopback only and answers the OAuth2-style form POST (grant_type, client_id,
// username and password, or code) with the JSON that the editor's AuthModel reads: an error for a
// wrong user or password or an unknown code, a new access token otherwise. The one user and
// password it accepts are given when it starts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace SignInServer
{
    /// <summary>
    /// A loopback token server for one user.
    /// </summary>
    public class SignInServer : IDisposable
    {
        private readonly string user;

        private readonly string password;

        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// The tokens given out; each is accepted once more as a code to get a new one.
        /// </summary>
        private readonly HashSet<string> tokens = new HashSet<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SignInServer"/> class.
        /// </summary>
        /// <param name="port">The loopback port.</param>
        /// <param name="user">The user name it accepts.</param>
        /// <param name="password">The password it accepts.</param>
        public SignInServer(int port, string user, string password)
        {
            this.user = user;
            this.password = password;
            this.Url = $"http://127.0.0.1:{port}/OAuth2/AccessToken";
            this.listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        /// <summary>
        /// Gets the address of the token request.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// Starts answering requests on a background thread.
        /// </summary>
        public void Start()
        {
            this.listener.Start();
            new Thread(this.Listen) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Dispose()
        {
            this.listener.Close();
        }

        /// <summary>
        /// Starts the server: SignInServer PORT USER PASSWORD; it runs until Enter is pressed.
        /// </summary>
        /// <param name="args">The port, the user and the password.</param>
        /// <returns>The exit code.</returns>
        public static int Main(string[] args)
        {
            if (args.Length != 3 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: SignInServer PORT USER PASSWORD");
                return 2;
            }

            using (var server = new SignInServer(port, args[1], args[2]))
            {
                server.Start();
                Console.WriteLine(server.Url);
                Console.ReadLine();
            }

            return 0;
        }

        private void Listen()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    // Closed while waiting.
                    return;
                }

                using (var response = context.Response)
                {
                    if (context.Request.HttpMethod != "POST")
                    {
                        response.StatusCode = 405;
                        continue;
                    }

                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }

                    byte[] answer = Encoding.UTF8.GetBytes(this.Answer(ParseForm(body)));
                    response.ContentType = "application/json";
                    response.ContentLength64 = answer.Length;
                    response.OutputStream.Write(answer, 0, answer.Length);
                }
            }
        }

        private string Answer(Dictionary<string, string> form)
        {
            string grantType;
            form.TryGetValue("grant_type", out grantType);

            bool granted;
            lock (this.tokens)
            {
                if (grantType == "password")
                {
                    granted = Field(form, "username") == this.user && Field(form, "password") == this.password;
                }
                else if (grantType == "authorization_code")
                {
                    granted = this.tokens.Remove(Field(form, "code"));
                }
                else
                {
                    return "{\"error\":\"unsupported_grant_type\"}";
                }

                if (!granted)
                {
                    return "{\"error\":\"invalid_grant\"}";
                }

                string token = Guid.NewGuid().ToString("N");
                this.tokens.Add(token);
                return "{\"access_token\":\"" + token + "\",\"expires_in\":3600,\"agree_protection_policy\":true}";
            }
        }

        private static string Field(Dictionary<string, string> form, string name)
        {
            string value;
            return form.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// Reads an application/x-www-form-urlencoded body.
        /// </summary>
        private static Dictionary<string, string> ParseForm(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in body.Split('&'))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0)
                {
                    form[Decode(pair.Substring(0, equals))] = Decode(pair.Substring(equals + 1));
                }
            }

            return form;
        }

        private static string Decode(string value)
        {
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }
    }
}
