/*
 * Maps one credential entry with four required string attributes: key, username, password and
 * domain. The config section copies each of them unchanged to and from CredentialConfig.
 */
using System.Configuration;

namespace Zalmetia.Blueprint.TeamFoundation.Configuration.ConfigSection
{
    /// <summary>
    /// A named set of credentials that team projects refer to by Key.
    /// </summary>
    public class CredentialConfigElement : ConfigurationElement
    {
        [ConfigurationProperty("key", IsRequired = true)]
        public string Key
        {
            get { return (string)this["key"]; }
            set { this["key"] = value; }
        }

        [ConfigurationProperty("username", IsRequired = true)]
        public string Username
        {
            get { return (string)this["username"]; }
            set { this["username"] = value; }
        }

        /// <summary>
        /// Read and Write copy the password as plain text between the file and CredentialConfig.
        /// </summary>
        [ConfigurationProperty("password", IsRequired = true)]
        public string Password
        {
            get { return (string)this["password"]; }
            set { this["password"] = value; }
        }

        /// <summary>
        /// Required like the others, so an entry without a domain attribute makes the section fail
        /// to load.
        /// </summary>
        [ConfigurationProperty("domain", IsRequired = true)]
        public string Domain
        {
            get { return (string)this["domain"]; }
            set { this["domain"] = value; }
        }
    }
}
