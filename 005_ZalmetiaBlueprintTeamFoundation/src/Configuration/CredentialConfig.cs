/*
 * Holds one named set of login details for connecting to Team Foundation Server.
 */
namespace Zalmetia.Blueprint.TeamFoundation.Configuration
{
    public class CredentialConfig
    {
        #region Private Fields

        /// <summary>
        /// TeamFoundationConfig.GetCredentialSet matches this against
        /// TeamProjectConfig.CredentialSet using case-sensitive string equality.
        /// </summary>
        private string _key;
        private string _username;
        private string _password;
        private string _domain;

        #endregion

        #region Public Properties

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        /// <summary>
        /// The event processors pass Username, Password and Domain straight into a
        /// NetworkCredential.
        /// </summary>
        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public string Domain
        {
            get { return _domain; }
            set { _domain = value; }
        }

        #endregion
    }
}
