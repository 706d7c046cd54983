/*
 * Holds the proxy settings read from the Proxy section inside the Communication section, checks
 * that a custom proxy has an address and port, can install them as the process-wide default web
 * proxy, and writes them back as XML. ProxySetting is a flat, editable copy. Its constructor reads
 * the values from the agent configuration's proxy, the caller changes its public fields, and Flush
 * pushes them back through UpdateSetting.
 */
using ElteLix.ManagedPrintServices.Client.Agent.Common.Logging;
using System;
using System.Xml.Linq;
using System.Net;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.AgentConfiguration
{
    public class ProxySetting
    {
        private readonly IAgentConfiguration agentConfig;

        public bool HasProxy;
        public string ProxyServer;
        public int? ProxyPort;
        public bool HasProxyAuthentication;
        public string ProxyUsername;
        public string ProxyPassword;

        public ProxySetting() { }
        /// <summary>
        /// A null configuration, or one without communication or proxy sections, leaves every field
        /// at its default and makes Flush do nothing.
        /// </summary>
        public ProxySetting(IAgentConfiguration agentConfig)
        {
            this.agentConfig = agentConfig;

            if (agentConfig?.Communication?.Proxy != null)
            {
                var proxyConfig = agentConfig.Communication.Proxy;
                // Replacing a null Authentication here changes the shared proxy configuration
                // itself, not just this copy.
                proxyConfig.Authentication = proxyConfig.Authentication ?? new AuthenticationConfiguration();
                // Any type other than None counts as a proxy, and UpdateSetting writes it back as
                // Custom.
                this.HasProxy = proxyConfig.ProxyType != ProxyType.None;
                this.ProxyServer = proxyConfig.ServerAddress;
                // An unset port reads as 8080, so flushing an untouched copy stores 8080 where no
                // port was configured.
                this.ProxyPort = proxyConfig.ServerPort.GetValueOrDefault(8080);
                // Authentication counts as present only when the user name has non-whitespace
                // text.
                this.HasProxyAuthentication = !string.IsNullOrWhiteSpace(proxyConfig.Authentication.Username);
                this.ProxyUsername = proxyConfig.Authentication.Username;
                this.ProxyPassword = proxyConfig.Authentication.Password;
            }
        }

        public void Flush()
        {
            if (agentConfig != null && agentConfig.Communication != null && agentConfig.Communication.Proxy != null)
            {
                agentConfig.Communication.Proxy.UpdateSetting(this);
            }
        }
    }

    /// <summary>
    /// The proxy configuration.
    /// </summary>
    public sealed class ProxyConfiguration : ConfigurationBase
    {
        #region Constants

        private const string TypeElementName = "Type";
        private const string ServerAddressElementName = "ServerAddress";
        private const string ServerPortElementName = "ServerPort";

        #endregion Constants

        public ProxyConfiguration()
        {
            // Initialize all of the private members to their correct default values.
            this.ProxyType = defaultProxyType;
            this.Authentication = new AuthenticationConfiguration();
        }

        #region Fields

        private readonly ProxyType defaultProxyType = ProxyType.None;

        #endregion Fields

        #region Properties

        public AuthenticationConfiguration Authentication { get; internal set; }
        public int? ServerPort { get; internal set; }
        public string ServerAddress { get; internal set; }
        public ProxyType ProxyType { get; internal set; }

        #endregion Properties

        #region Methods

        public override void LogConfiguration()
        {
            Logger.Log(
                    $"    [ProxyConfiguration] ProxyType = '{this.ProxyType}', ServerAddress = '{this.ServerAddress}', ServerPort = {this.ServerPort}.");

            this.Authentication.LogConfiguration();
        }

        protected internal override void ValidateConfiguration()
        {
            // Only the Custom type requires an address and a port.
            if (this.ProxyType == ProxyType.Custom && (string.IsNullOrEmpty(this.ServerAddress) || !this.ServerPort.HasValue))
            {
                this.AddValidationError(Resources.Strings.ErrorCustomProxyInvalidBlank);
            }
        }

        public void ConfigureCustomWebProxy()
        {
            // An empty address leaves the process default proxy unchanged.
            var uriSafeHost = GetUriSafeHost(this.ServerAddress);
            if (string.IsNullOrEmpty(uriSafeHost))
            {
                return;
            }

            var proxy = new WebProxy(uriSafeHost, this.ServerPort.GetValueOrDefault(8080))
            {
                Credentials = new NetworkCredential(this.Authentication.Username, this.Authentication.Password)
            };

            // WebRequest.DefaultWebProxy applies to the whole process, so later requests that use
            // the default proxy go through this one.
            WebRequest.DefaultWebProxy = proxy;
        }

        public static string GetUriSafeHost(string serverAddress)
        {
            if (string.IsNullOrEmpty(serverAddress))
            {
                return null;
            }

            // Brackets and spaces are trimmed from both ends, and then any address containing a
            // colon is wrapped in brackets. For example, ' [a:b] ' becomes '[a:b]' and 'host'
            // stays 'host'.
            string uriSafeHost = serverAddress.Trim(@"[ ]".ToCharArray());

            if (uriSafeHost.Contains(@":"))
            {
                uriSafeHost = $"[{uriSafeHost}]";
            }

            return uriSafeHost;
        }

        protected override void ParseConfiguration()
        {
            var typeName = this.ParseElementAsString(TypeElementName, ProxyType.None.ToString());
            // The type name is matched without regard to case. A missing Type element falls back
            // to None after recording a parse error.
            this.ProxyType = (ProxyType)Enum.Parse(typeof(ProxyType), typeName, true);

            this.ServerAddress = this.ParseElementAsString(ServerAddressElementName, string.Empty);
            // A missing or empty port element gives null without an error; only non-numeric text
            // is reported.
            this.ServerPort = this.ParseElementAsOptionalInt(ServerPortElementName, default(int?));
            try
            {
                // Authentication errors become one validation error of this section, which is in
                // turn folded into the Communication section's error.
                this.Authentication.ParseConfiguration(this.Config);
            }
            catch (InvalidOperationException ioe)
            {
                this.AddValidationError(Resources.Strings.ErrorProxyAuthenticationConfigurationInvalid, ioe.Message);
            }
        }

        public void UpdateSetting(ProxySetting setting)
        {
            this.ProxyType = setting.HasProxy ? ProxyType.Custom : ProxyType.None;
            this.ServerAddress = setting.ProxyServer;
            this.ServerPort = setting.ProxyPort;
            if (setting.HasProxyAuthentication)
            {
                this.Authentication.UpdateSettings(setting.ProxyUsername, setting.ProxyPassword);
            }
            else
            {
                // Without authentication, the stored credentials are cleared rather than left as
                // they were.
                this.Authentication.UpdateSettings(string.Empty, string.Empty);
            }
        }

        #endregion Methods

        #region Properties

        protected override string Name
        {
            get { return "Proxy"; }
        }

        /// <summary>Gets Xml documentation for the ProxyConfiguration element.</summary>
        public override XElement XmlDocumentation
        {
            get
            {
                // An unset port is written as 8080, so reading this XML back gives a set port.
                return new XElement(this.NS + this.Name,
                                    new XElement(this.NS + TypeElementName, this.ProxyType.ToString()),
                                    new XElement(this.NS + ServerAddressElementName, string.IsNullOrEmpty(this.ServerAddress) ? string.Empty : this.ServerAddress),
                                    new XElement(this.NS + ServerPortElementName, this.ServerPort.GetValueOrDefault(8080).ToString()),
                                    this.Authentication.XmlDocumentation); // Add ProxyAuthentication XmlDocumentation
            }
        }

        #endregion Properties
    }
}
