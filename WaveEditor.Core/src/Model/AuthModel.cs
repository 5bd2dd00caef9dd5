using System.Runtime.Serialization;

namespace WaveEditor.Core.Model
{
    /// <summary>
    /// The JSON answer of the sign-in token request: an error, or an access token with its lifetime
    /// and whether the user has agreed to the data protection policy.
    /// </summary>
    [DataContract]
    public class AuthModel
    {
        /// <summary>
        /// The error code; null when the request succeeded.
        /// </summary>
        [DataMember(Name = "error")]
        public string Error { get; set; }

        /// <summary>
        /// The access token.
        /// </summary>
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// The lifetime of the token, in seconds.
        /// </summary>
        [DataMember(Name = "expires_in")]
        public int ExpiresIn { get; set; }

        /// <summary>
        /// Whether the user has agreed to the data protection policy; false when the answer omits
        /// it.
        /// </summary>
        [DataMember(Name = "agree_protection_policy")]
        public bool AgreeProtectionPolicy { get; set; }
    }
}
