/*
 * Carries SIM connection settings (APN, username, password, operator), fixed by a constructor and
 * empty by default. Username and Password pass the stored text through ProcessCredential, while
 * the Raw variants return it untouched.
 */
namespace Zaltelio.Parameters
{
    public class SimSettings
    {
        private string iApn;
        public string Apn { get { return iApn; } }

        private string iUsername;
        public string Username { get { return ProcessCredential(iUsername); } }
        public string UsernameRaw { get { return iUsername; } }

        private string iPassword;
        public string Password { get { return ProcessCredential(iPassword); } }
        public string PasswordRaw { get { return iPassword; } }

        private string iOperator;
        public string Operator { get { return iOperator; } }

        public SimSettings()
        {
            iApn = string.Empty;
            iUsername = string.Empty;
            iPassword = string.Empty;
            iOperator = string.Empty;
        }

        public SimSettings(string aApn, string aUsername, string aPassword, string aOperator)
        {
            iApn = aApn;
            iUsername = aUsername;
            iPassword = aPassword;
            iOperator = aOperator;
        }

        /// <summary>
        /// Replaces every "%MDT%" with Configuration.Current.Identity.MdtId on each read, e.g.
        /// "unit%MDT%" with id 42 gives "unit42"; text without the token comes back unchanged. The
        /// stored value must not be null, since Replace is called on it.
        /// </summary>
        private string ProcessCredential(string aRaw)
        {
            string credential = aRaw;
            credential = credential.Replace("%MDT%", Configuration.Current.Identity.MdtId.ToString());

            return credential;
        }
    }
}
