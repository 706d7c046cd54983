/*
 * Holds a user name and password read from an Authentication section inside whatever element is
 * passed to ParseConfiguration; ProxyConfiguration passes its own section. In the XML the password
 * is kept in protected form. Parsing passes it through SecurityUtil.LocalUnprotect and
 * XmlDocumentation passes it back through LocalProtect, so the Password property holds the
 * unprotected text.
 */
using ElteLix.ManagedPrintServices.Client.Agent.Common.Logging;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Security;
using System.Xml.Linq;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.AgentConfiguration
{
    /// <summary>
    /// The ProxyAuthentication configuration.
    /// </summary>
    public sealed class AuthenticationConfiguration : ConfigurationBase
    {
        #region Constants
        private const string UsernameElementName = "Username";
        private const string PasswordElementName = "Password";
        #endregion Constants

        public AuthenticationConfiguration() { }

        #region Properties
        public string Username { get; private set; }
        public string Password { get; private set; }
        #endregion Properties

        #region Methods

        public override void LogConfiguration()
        {
            // The password is left out of this log line.
            Logger.Log($"    [AuthenticationConfiguration] Username = '{this.Username}'.");
        }

        protected override void ParseConfiguration()
        {
            this.Username = this.ParseElementAsString(UsernameElementName, string.Empty);
            string encryptedPassword = this.ParseElementAsString(PasswordElementName, string.Empty);
            // An empty or missing Password element skips unprotection and yields an empty
            // password. A missing element has already recorded a parse error, so the section still
            // fails.
            this.Password = string.IsNullOrEmpty(encryptedPassword)
                ? ""
                : SecurityUtil.LocalUnprotect(encryptedPassword, true);
        }

        #endregion Methods

        #region Properties

        protected override string Name => "Authentication";

        /// <summary>Gets Xml documentation for the ProxyAuthenticationConfiguration element.</summary>
        public override XElement XmlDocumentation
        {
            get
            {
                return new XElement(NS + Name,
                                    new XElement(NS + UsernameElementName, string.IsNullOrEmpty(Username) ? string.Empty : Username),
                                    new XElement(NS + PasswordElementName, string.IsNullOrEmpty(Password) ? string.Empty : Security.SecurityUtil.LocalProtect(Password)));
            }
        }
        #endregion Properties

        /// <summary>
        /// Replaces both values directly, with no protection or checks.
        /// ProxyConfiguration.UpdateSetting passes empty strings here to clear the credentials.
        /// </summary>
        public void UpdateSettings(string username, string password)
        {
            this.Username = username;
            this.Password = password;
        }
    }
}
