/*
 * Reads the server address and the certificate-validation flag from the Communication section. It
 * normalises the address to the expected service path over HTTPS and parses the nested proxy
 * section in the same pass. The agent and registration endpoint URLs are built from the stored
 * address, and XmlDocumentation writes the section back out, proxy XML included, in the shape that
 * parsing reads.
 */
using System;
using System.Xml.Linq;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Logging;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.AgentConfiguration
{
	/// <summary>
	/// The server configuration.
	/// </summary>
	public sealed class CommunicationConfiguration : ConfigurationBase
	{
		#region Constants

		private const bool DefaultEnforceCertificateValidation = true;
		private const string DefaultServerUrl = "https://localhost";
		private const string DefaultServerUrlPath = "/ManagedPrintServices/MetersAndAlerts";
		private const string ServerUrlElementName = "ServerUrl";
		private const string EnforceCertificateValidationElementName = "EnforceCertificateValidation";

		#endregion Constants

		#region Properties

		public bool EnforceCertificateValidation { get; set; } = DefaultEnforceCertificateValidation;
		/// <summary>
		/// If the address failed the HTTPS check it was emptied, so these URLs become bare relative
		/// paths.
		/// </summary>
		public string ServerAgentsUrl { get { return this.ServerUrl + "/Agents"; } }
		public string ServerRegistrationUrl { get { return this.ServerUrl + "/AgentRegistration"; } }
		public string ServerUrl { get; set; } = DefaultServerUrl;
		public string ConfigFilename { get { return System.IO.Path.Combine(AgentConfiguration.Instance.Product.RegistrationPath, "mastercert.pgz"); } }
		public ProxyConfiguration Proxy { get; } = new ProxyConfiguration();

		protected override string Name { get { return "Communication"; } }

		/// <summary>
		/// Gets Xml documentation for the ServerConfiguration element.
		/// </summary>
		public override XElement XmlDocumentation
		{
			get
			{
				return new XElement(this.NS + this.Name,
					new XElement(this.NS + ServerUrlElementName, string.IsNullOrEmpty(this.ServerUrl) ? string.Empty : this.ServerUrl),
					new XElement(this.NS + EnforceCertificateValidationElementName, this.EnforceCertificateValidation),
					Proxy.XmlDocumentation // Add ProxyConfiguration XmlDocumentation
					);
			}
		}
		#endregion Properties

		#region Methods

		/// <summary>
		/// Logs the current configuration.
		/// </summary>
		public override void LogConfiguration()
		{
			Logger.Log(@"[ServerConfiguration] ServerUrl = '{0}', EnforceCertificateValidation = '{1}'.",
				this.ServerUrl, this.EnforceCertificateValidation);

			this.Proxy.LogConfiguration();
		}

		/// <summary>
		/// Parses the serviceConfiguration returning invalid configurations.
		/// </summary>
		protected override void ParseConfiguration()
		{
			this.ServerUrl = this.ParseElementAsString(ServerUrlElementName, DefaultServerUrl);
			// Contains matches the path anywhere in the address, so only an address that lacks it
			// gets it appended.
			if (!this.ServerUrl.Contains(DefaultServerUrlPath))
			{
				this.ServerUrl += DefaultServerUrlPath;
			}

			// The check runs after the path is appended. A plain http address or relative text is
			// rejected, and the address is cleared rather than kept.
			if (!Uri.TryCreate(this.ServerUrl, UriKind.Absolute, out var uri) || uri.Scheme != Uri.UriSchemeHttps)
			{
				this.AddValidationError(Resources.Strings.ErrorServerUrlMustBeHttps, this.ServerUrl);
				this.ServerUrl = string.Empty;
			}

			// The default passed in is non-null, so GetValueOrDefault here yields true whenever
			// the element is missing or unreadable.
			this.EnforceCertificateValidation = this.ParseElementAsOptionalBoolean(EnforceCertificateValidationElementName, DefaultEnforceCertificateValidation).GetValueOrDefault();
			try
			{
				// The proxy looks for its own section inside this one. Its exception is turned
				// into a validation error, so its messages appear inside this section's single
				// error.
				this.Proxy.ParseConfiguration(this.Config);
			}
			catch (InvalidOperationException ioe)
			{
				this.AddValidationError(Resources.Strings.ErrorProxyConfigurationInvalid, ioe.Message);
			}
		}
		#endregion Methods
	}
}
