/*
 * Signs the user in against an OAuth2 token endpoint and keeps the resulting session in the
 * editor's preferences. Authenticate posts a password grant built from the user name and password,
 * while RecoverSessionAsync reuses a remembered access token through Refresh, which posts it as an
 * authorization code. Both end in LoginRequest, which posts form data, deserializes the JSON reply
 * and, on success, stores the token, its expiry and the remember flag in the session model. Every
 * change to the session model is persisted through UpdateSession.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.Model;
using WaveEngine.Framework;

namespace WaveEditor.Core.Services
{
    public class AuthenticationService
    {
        /// <summary>
        /// Outcome of a login attempt; LoginOk is also returned offline while a stored token has
        /// not expired.
        /// </summary>
        public enum AuthenticationResult
        {
            InternetConnectionError,
            AuthenticationError,
            DeserializerError,
            UserOrPasswordStoredError,
            LoginOk,
            AgreeProtectionPolicy
        }

        /// <summary>
        /// "Session" key
        /// </summary>
        private const string SessionKey = "Session";

        /// <summary>
        /// The URL to POST the authenticate request
        /// </summary>        
        private const string AuthRequest = "https://www.login-portal.example/OAuth2/AccessToken";

        /// <summary>
        /// The url path of the console updater
        /// </summary>
        public const string UpdaterPath = "";

        /// <summary>
        /// Authentication params
        /// </summary>
        private const string AuthParams = "grant_type={2}&client_id={3}&username={0}&password={1}";

        /// <summary>
        /// Refresh token params
        /// </summary>
        private const string RefreshParams = "grant_type={2}&client_id={3}&redirect_uri={0}&code={1}";

        /// <summary>
        /// Password grant
        /// </summary>
        private const string GrantType = "password";

        /// <summary>
        /// Authorization_code grant
        /// </summary>
        private const string RefreshGrantType = "authorization_code";

        /// <summary>
        /// Editor client id
        /// </summary>
        private const string ClientId = "YOUR_CLIENT_ID";

        /// <summary>
        /// The user info
        /// </summary>
        private SessionModel sessionInfo;

        /// <summary>
        /// Stored in the session model; every assignment writes the preferences file at once.
        /// </summary>
        public bool AutomaticUpdates
        {
            get
            {
                return this.sessionInfo.AutomaticUpdates;
            }

            set
            {
                this.sessionInfo.AutomaticUpdates = value;
                this.UpdateSession();
            }
        }

        /// <summary>
        /// Gets the URL to POST the authenticate request to: the AuthenticationUrl preference when
        /// set, otherwise <see cref="AuthRequest"/>.
        /// </summary>
        private string AuthenticationUrl
        {
            get
            {
                var url = WaveEditorServices.ConfigurationService.GetPreferenceProperty("AuthenticationUrl") as string;
                return string.IsNullOrEmpty(url) ? AuthRequest : url;
            }
        }

        /// <summary>
        /// Null until a session model has been loaded or created.
        /// </summary>
        public string UserName
        {
            get
            {
                return this.sessionInfo != null ? this.sessionInfo.UserName : null;
            }
        }

        /// <summary>
        /// Makes sure a session entry exists in the preferences, creating and saving an empty one
        /// when it is missing, then loads it. A silent login is tried only when the user chose to
        /// remember the password and a token is stored; otherwise UserOrPasswordStoredError tells
        /// the caller to ask for credentials.
        /// </summary>
        public async Task<AuthenticationResult> RecoverSessionAsync()
        {
            if (WaveEditorServices.ConfigurationService == null 
                || WaveEditorServices.ConfigurationService.Preferences == null
                    || !WaveEditorServices.ConfigurationService.Preferences.ContainsKey(SessionKey))
            {
                this.sessionInfo = new SessionModel();
                this.UpdateSession();
            }

            this.sessionInfo = WaveEditorServices.ConfigurationService.Preferences[SessionKey] as SessionModel;
            if (this.sessionInfo.RememberPassword && this.sessionInfo.AccessToken != null)
            {
                return await this.Refresh(sessionInfo.AccessToken);
            }

            return AuthenticationResult.UserOrPasswordStoredError;
        }

        /// <summary>
        /// Puts the current session model into the preferences dictionary, assigns the dictionary
        /// back through the Preferences setter and then writes the user data file, so the session
        /// survives restarts.
        /// </summary>
        private void UpdateSession()
        {
            var preferences = WaveEditorServices.ConfigurationService.Preferences;
            preferences[SessionKey] = this.sessionInfo;
            WaveEditorServices.ConfigurationService.Preferences = preferences;
            WaveEditorServices.ConfigurationService.WriteUserDataFile();
        }

        /// <summary>
        /// Only the encoded values go into the form body; the raw user name is passed on so it is
        /// stored on success.
        /// </summary>
        public async Task<AuthenticationResult> Authenticate(string user, string password, bool rememberPassword)
        {
            string safeUser = this.URLSafetyEncode(user);
            string safePassword = this.URLSafetyEncode(password);
            string postData = string.Format(
                    AuthParams,
                    safeUser,
                    safePassword,
                    GrantType,
                    ClientId);

            return await this.LoginRequest(
                    postData,
                    rememberPassword,
                    user);
        }

        /// <summary>
        /// Sends the stored token as the code of an authorization_code grant with an empty
        /// redirect_uri. The remember flag stays on, and no user name is passed, so the stored name
        /// is kept.
        /// </summary>
        public async Task<AuthenticationResult> Refresh(string token)
        {
            string postData = string.Format(
                                RefreshParams,
                                string.Empty,
                                Uri.EscapeDataString(token),
                                RefreshGrantType,
                                ClientId);

            return await this.LoginRequest(
                postData,
                true);
        }

        /// <summary>
        /// The body is written synchronously and only the response is awaited. A reply with no
        /// error but without protection policy agreement returns AgreeProtectionPolicy and stores
        /// nothing. On success the expiry is now plus ExpiresIn seconds, so 3600 means one hour
        /// from now.
        /// </summary>
        private async Task<AuthenticationResult> LoginRequest(string postData, bool rememberPassword, string user = null)
        {
            WebRequest request = WebRequest.Create(new Uri(this.AuthenticationUrl));
            request.Method = "POST";
            byte[] dataStream = Encoding.UTF8.GetBytes(postData);
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = dataStream.Length;

            try
            {
                string data;

                using (Stream postStream = request.GetRequestStream())
                {
                    postStream.Write(dataStream, 0, dataStream.Length);
                }

                WebResponse webResponse = await request.GetResponseAsync();

                data = string.Empty;
                using (Stream stream = webResponse.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    data = reader.ReadToEnd();
                }

                using (Stream stream = FileUtils.GenerateStreamFromString(data))
                {
                    AuthModel model = WaveEditorServices.SerializationService.Deserialize<AuthModel>(stream, SerializationType.JSON);

                    if (model.Error == null)
                    {
                        if (!model.AgreeProtectionPolicy)
                        {
                            return AuthenticationResult.AgreeProtectionPolicy;
                        }

                        this.sessionInfo.AccessToken = model.AccessToken;
                        this.sessionInfo.ExpireDate = DateTime.Now.Add(new TimeSpan(0, 0, model.ExpiresIn));
                        this.sessionInfo.RememberPassword = rememberPassword;
                        if (!string.IsNullOrEmpty(user))
                        {
                            this.sessionInfo.UserName = user;
                        }

                        this.UpdateSession();
                        return AuthenticationResult.LoginOk;
                    }

                    return AuthenticationResult.AuthenticationError;
                }
            }
            catch (WebException)
            {
                // WebRequest also raises WebException for HTTP error statuses, so both a lost
                // connection and a rejected request land here. The result is LoginOk while the
                // stored expiry is still in the future, and InternetConnectionError otherwise.
                WaveEditorServices.LogService.TraceError(this.GetType().Name, "Internet connection off");
                return DateTime.Now < this.sessionInfo.ExpireDate ? AuthenticationResult.LoginOk : AuthenticationResult.InternetConnectionError;
            }
            catch (Exception ex)
            {
                WaveEditorServices.LogService.TraceError(this.GetType().Name, ex.StackTrace);
                return AuthenticationResult.DeserializerError;
            }
        }

        /// <summary>
        /// Clears the token, user name and user info and moves the expiry to DateTime(0), so the
        /// offline fallback in LoginRequest no longer reports LoginOk. RememberPassword and
        /// AutomaticUpdates are kept, and the cleared state is saved at once.
        /// </summary>
        public void Reset()
        {
            this.sessionInfo.ExpireDate = new DateTime(0);
            this.sessionInfo.AccessToken = null;
            this.sessionInfo.UserName = null;
            this.sessionInfo.UserInfo = null;
            this.UpdateSession();
        }

        /// <summary>
        /// HttpUtility.UrlEncode leaves ! as it is and turns spaces into +, so with the extra
        /// replacement "a b!" becomes "a+b%21".
        /// </summary>
        private string URLSafetyEncode(string parameter)
        {
            return HttpUtility.UrlEncode(parameter).Replace("!", "%21");
        }
    }
}
