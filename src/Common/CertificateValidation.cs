/*
 * Switches the process-wide server certificate check between the default validation and a relaxed
 * one that accepts any certificate only from the configured server.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common
{
	public static class CertificateValidation
	{
		/// <summary>
		/// Setup the ServicePointManager ServerCertificateValidationCallback based on the EnforceCertificateValidation value.
		/// </summary>
		/// <param name="enforceCertificateValidation">
		/// If <c>true</c>, we set ServerCertificateValidationCallback to <c>null</c> so that it uses
		/// the default validation.
		/// If <c>false</c>, we set ServerCertificateValidationCallback to a function that accepts any
		/// certificate of the configured server (host and port), mostly used with self-signed
		/// certificates; connections to other hosts keep the default validation.
		/// </param>
		public static void Setup(bool enforceCertificateValidation)
		{
			if (enforceCertificateValidation)
			{
				ServicePointManager.ServerCertificateValidationCallback = null;
			}
			else
			{
				// A ServerUrl that is not an absolute URI leaves server null, and then only
				// certificates without policy errors pass.
				Uri.TryCreate(AgentConfiguration.AgentConfiguration.Instance.Communication.ServerUrl, UriKind.Absolute, out Uri server);
				// The server is captured now, so a later change of ServerUrl needs another Setup
				// call; a request to host:8443 matches a server of host:8443 but not host:443.
				ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
					sslPolicyErrors == SslPolicyErrors.None || (server != null && sender is HttpWebRequest request
						&& Uri.Compare(request.RequestUri, server, UriComponents.HostAndPort, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0);
			}
		}
	}
}
