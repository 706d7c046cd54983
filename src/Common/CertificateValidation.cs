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
		/// If <c>false</c>, we set ServerCertificateValidationCallback to a function that always returns
		/// <c>true</c>, mostly used with self-signed certificates.
		/// </param>
		public static void Setup(bool enforceCertificateValidation)
		{
			if (enforceCertificateValidation)
			{
				ServicePointManager.ServerCertificateValidationCallback = null;
			}
			else
			{
				ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => true;
			}
		}
	}
}
