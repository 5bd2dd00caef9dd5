/*
 * Settings category for the user session, holding identity and login data, update preferences and
 * an expiry date. The expiry date is not stored as a date: its setter RSA-encrypts a text form
 * into the serialized userId field, and its getter decrypts and verifies that text, giving ticks 0
 * on any failure. Clone copies the user info and sends the date through that same round trip.
 */
using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Framework.Models.Settings;

namespace WaveEditor.Core.Model
{
    [DataContract]
    public class SessionModel : ISettingCategory
    {
        /// <summary>
        /// RSA key parameters in XML form, loaded by both EncryptDate and DecryptDate.
        /// </summary>
        private const string PrivateXML = "<RSAKeyValue>RSA_PRIVATE_KEY_XML_PLACEHOLDER</RSAKeyValue>";

        /// <summary>
        /// Holds the URL-encoded encrypted expiry date written by the ExpireDate setter.
        /// </summary>
        [DataMember]
        private string userId;

        public SessionModel()
        {
            // AutomaticUpdates starts true, while RememberPassword keeps bool's default false.
            this.AutomaticUpdates = true;
        }

        [DataMember]
        [DontRenderProperty]
        public string UserName { get; set; }

        [DataMember]
        [DontRenderProperty]
        public string AccessToken { get; set; }

        [DataMember]
        [DontRenderProperty]
        public UserModel UserInfo { get; set; }

        [DontRenderProperty]
        public DateTime ExpireDate
        {
            get
            {
                // Decrypts on every read, creating a new RSA provider each time.
                return this.DecryptDate(this.userId);
            }

            set
            {
                this.userId = this.EncryptDate(value);
            }
        }

        private string EncryptDate(DateTime value)
        {
            System.Security.Cryptography.RSACryptoServiceProvider RSA = new System.Security.Cryptography.RSACryptoServiceProvider();
            RSA.FromXmlString(PrivateXML);

            // Ticks are stored inverted as long.MaxValue minus the ticks, so 0 ticks becomes
            // long.MaxValue.
            var month = value.Ticks;
            month = long.MaxValue - month;

            // The plain text is the inverted ticks, a '#', then the date's culture-dependent
            // ToString, which DecryptDate later compares.
            string datetime = $"{month.ToString()}#{value.ToString()}";
            // Passing false selects PKCS#1 v1.5 padding rather than OAEP.
            var data = RSA.Encrypt(System.Text.Encoding.Default.GetBytes(datetime), false);

            // The ciphertext bytes become a string through Encoding.Default and are then
            // URL-encoded; DecryptDate undoes these two steps in reverse order.
            return System.Web.HttpUtility.UrlEncode(System.Text.Encoding.Default.GetString(data));
        }

        private DateTime DecryptDate(string userId)
        {
            // Stays at ticks 0 for any exception or mismatch below.
            DateTime expireDate = new DateTime(0);

            try
            {
                System.Security.Cryptography.RSACryptoServiceProvider RSA = new System.Security.Cryptography.RSACryptoServiceProvider();
                RSA.FromXmlString(PrivateXML);
                var enc = System.Text.Encoding.Default.GetBytes(System.Web.HttpUtility.UrlDecode(userId));
                var data = RSA.Decrypt(enc, false);

                string[] dates = System.Text.Encoding.Default.GetString(data).Split('#');

                // Requires exactly two parts; any other count leaves ticks 0.
                if (dates.Length == 2)
                {
                    var month = long.Parse(dates[0]);
                    // Undoes the inversion: long.MaxValue minus the stored value restores the
                    // original ticks.
                    month = long.MaxValue - month;
                    DateTime dtExpireDate = new DateTime(month);

                    // The date is accepted only when formatting it again reproduces the stored
                    // text exactly under the current culture.
                    if (dtExpireDate.ToString().Equals(dates[1]))
                    {
                        expireDate = dtExpireDate;
                    }
                }
            }
            catch (Exception)
            {
            }

            return expireDate;
        }

        [DataMember]
        public bool AutomaticUpdates { get; set; }

        [DataMember]
        public bool RememberPassword { get; set; }

        public object Clone()
        {
            // ExpireDate goes through the getter and setter, so the clone decrypts and then
            // re-encrypts it; UserInfo is copied through UserModel.Clone, and null stays null.
            return new SessionModel
            {
                AutomaticUpdates = this.AutomaticUpdates,
                RememberPassword = this.RememberPassword,
                UserName = this.UserName,
                ExpireDate = this.ExpireDate,
                AccessToken = this.AccessToken,
                UserInfo = this.UserInfo != null ? this.UserInfo.Clone() as UserModel : null
            };
        }

        public bool CheckConsistency()
        {
            return false;
        }
    }
}
