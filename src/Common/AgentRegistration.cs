/*
 * Keeps the agent's registration with the server: it registers or updates over an anonymous web
 * channel, stores the returned identity and credentials in an XML key file, and reads them back
 * later. Register and LoadRegistration fill the same properties, copy the credentials into the
 * shared authInfo that InvokeServerSecured authenticates with, and end with IsRegistered set, so
 * AcquireCustomerKeysWhenMissing needs one of them to have run first. Customer keys arrive and are
 * stored encrypted with the agent password, and are held decrypted in memory. Static helpers
 * unwrap customer secret blobs and registration responses according to their headers.
 */
using System;
using System.IO;
using System.Linq;

using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text;
using System.Net;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography;

using ElteLix.AssetManagement.Library.Communications;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts;
using ElteLix.ManagedPrintServices.Client.Agent.Common.AgentConfiguration;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Utilities;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Logging;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common
{
	public class AgentRegistration
	{
		public AgentRegistration()
		{
		}

		/// <summary>
		/// Returned as is by CustomerSecretV1HeaderMagic, so every caller gets the same array
		/// instance.
		/// </summary>
		private static readonly byte[] customerSecretV1HeaderMagic = Encoding.UTF8.GetBytes("|10|");

		/// <summary>
		/// Starts with a placeholder name and empty credentials until Register or LoadRegistration
		/// fills it; InvokeServerSecured takes the username and password from here.
		/// </summary>
		private AgentAuthenticationInfo authInfo = new AgentAuthenticationInfo { CustomerName = "<Not Registered>", Credentials = new Credentials() };
		private string _registrationCode;
		public string RegistrationCode { get { return _registrationCode; } private set { _registrationCode = value; } }

		private bool _isRegistered;
		public bool IsRegistered { get { return _isRegistered; } private set { _isRegistered = value; } }

		private CustomerKeys _customerKeys;
		public CustomerKeys CustomerKeys { get { return _customerKeys; } private set { _customerKeys = value; } }

		public string CustomerId { get; private set; }

		public string CustomerName { get; private set; }
		public string AgentGuid { get; private set; }
		public string Username { get; private set; }
		public string Password { get; private set; }

		private bool _isBlueprint;
		public bool IsBlueprint { get { return _isBlueprint; } private set { _isBlueprint = value; } }

		/// <summary>
		/// Only clears the flag; the stored properties and the key file stay as they are.
		/// </summary>
		public void PrepareForRegistration()
		{
			IsRegistered = false;
		}

		/// <summary>
		/// Any failure in LoadRegistration, including a missing key file, is logged and reported as
		/// false; properties assigned before the failure keep their new values.
		/// </summary>
		public bool TryLoadRegistration()
		{
			try
			{
				LoadRegistration();
				return true;
			}
			catch (Exception exc)
			{
				Logger.LogError("[AgentRegistration] Exception: {0}", exc.Message);
				return false;
			}
		}

		/// <summary>
		/// Performs the server call first, then copies the reply into the properties, writes the
		/// key file and updates authInfo, so the stored state and later secured calls both reflect
		/// the new credentials.
		/// </summary>
		public void Register(string registrationCode, CustomerKeys customerKeys)
		{
			var registrationResponse = Register(AgentConfiguration.AgentConfiguration.Instance.Communication.ServerAgentsUrl.AsUri(), registrationCode);
			if (registrationResponse.Status == (int)RegistrationStatus.Unauthorized)
			{
				IsRegistered = false;
				throw new UnauthorizedAccessException();
			}

			var info = registrationResponse.Data;
			AgentGuid = info.Client.AgentGuid;
			CustomerName = info.Client.Customer.Name;
			CustomerId = info.Client.CustomerId;
			Username = info.Credentials.Username;
			Password = info.Credentials.Password;
			// Keeps only the five-character segments split on dashes or spaces, e.g. "ABCDE
			// FGHIJ-KLMNO" becomes "ABCDE-FGHIJ-KLMNO"; empty segments from doubled separators and
			// segments of other lengths are dropped.
			RegistrationCode = string.Join("-", registrationCode.Split('-', ' ').Where(segment => segment.Length == 5));

			IsBlueprint = info.Client.IsBlueprint;

			LogRegistration();

			// The supplied keys are decrypted with the password just received, so this must stay
			// after Password is assigned.
			if (customerKeys != null)
				CustomerKeys = DecryptCustomerKeys(customerKeys, Password);

			authInfo.Credentials.Username = Username;
			authInfo.Credentials.Password = Password;
			authInfo.CustomerName = CustomerName;

			// Writes only the key file; customer keys obtained here are not written to
			// CustomerKeys.json by this call.
			SaveRegistrationInternal();
		}

		public void SaveRegistration()
		{
			SaveRegistrationInternal();
		}

		/// <summary>
		/// The cache is static, so it is shared by all instances; false always refetches, true
		/// fetches only when no earlier result is held.
		/// </summary>
		public IList<Api> GetPublicApis(bool allowCachedValue = false)
		{
			if (!allowCachedValue)
				_apisCache = null;
			if (_apisCache == null)
				_apisCache = GetPublicApis(AgentConfiguration.AgentConfiguration.Instance.Communication.ServerAgentsUrl.AsUri());
			return _apisCache;
		}
		private static IList<Api> _apisCache;

		/// <summary>
		/// Returns false without a server call when keys are already present or no password is
		/// known; otherwise fetches, decrypts and saves the keys and returns true even when the
		/// server returned no data.
		/// </summary>
		public bool AcquireCustomerKeysWhenMissing()
		{
			if (CustomerKeys != null || Password == null)
				return false;
			if (!IsRegistered)
				throw new InvalidOperationException("Agent must be registered with site password to acquire customer keys");

			// Guid.Parse throws when CustomerId is null or not a GUID, so a registration without a
			// customer id fails here.
			var deterministicSitePassword = HashCustomerIdToPassword(Guid.Parse(this.CustomerId));

			CustomerKeys = InvokeServerSecured(AgentConfiguration.AgentConfiguration.Instance.Communication.ServerAgentsUrl.AsUri(), authInfo, (IAcquireCustomerKeys channel) => {
				var result = channel.AcquireCustomerKeys(this.AgentGuid, deterministicSitePassword);
				// A 401 becomes InvalidCredentialException; any other status than 200 becomes a
				// plain exception with the server message.
				if (result.Status == 401)
					throw new InvalidCredentialException(result.Message);
				if (result.Status != 200)
					throw new Exception(result.Message);

				return result.Data;
			});

			if (CustomerKeys != null)
			{
				CustomerKeys = DecryptCustomerKeys(CustomerKeys, Password);
				SaveCustomerKeys();
			}

			return true;
		}

		/// <summary>
		/// CustomerKeys must be set before calling; the private and strong public keys are
		/// re-encrypted with Password and the weak public key is written unchanged.
		/// </summary>
		public void SaveCustomerKeys()
		{
			var customerKeysFilename = GetCustomerKeysFilename();
			if (customerKeysFilename != null)
			{
				EnsureFolderExist(customerKeysFilename);
				// The keys are kept encrypted with the agent's password, as LoadCustomerKeys reads them.
				File.WriteAllText(customerKeysFilename, new CustomerKeys()
				{
					PrivateKey = CustomerKeys.PrivateKey?.EncryptWithPassword(Password),
					StrongPublicKey = CustomerKeys.StrongPublicKey?.EncryptWithPassword(Password),
					WeakPublicKey = CustomerKeys.WeakPublicKey
				}.StringifyAsJsonData());
			}
		}

		/// <summary>
		/// Leaves CustomerKeys untouched when no file exists; decryption uses Password, so the
		/// credentials must be loaded first.
		/// </summary>
		private void LoadCustomerKeys()
		{
			var customerKeysFilename = GetCustomerKeysFilename();
			if (File.Exists(customerKeysFilename))
			{
				CustomerKeys = CustomerKeys.DeJsonizeFromFile(customerKeysFilename);
				CustomerKeys = DecryptCustomerKeys(CustomerKeys, Password);
			}
		}

		private void SignalRegistered()
		{
			IsRegistered = true;
		}

		/// <summary>
		/// The salt is used only when one is given and the content starts with the fixed
		/// four-character prefix; otherwise password-only decryption is used. The response carries
		/// only Data, with Status left at its default.
		/// </summary>
		public static AgentRegistrationResponse DecryptAgentRegistrationResponse(string content, string password, string salt)
		{
			string decrypted;
			var magic = Encoding.Default.GetBytes("0654");
			if (salt == null || magic.Length > content.Length || new string(content.Take(magic.Length).ToArray()) != Encoding.Default.GetString(magic))
				decrypted = content.DecryptWithPassword(password); // back compatibility
			else
				decrypted = content.DecryptWithPassword(password, salt.DecodeFromBase64());

			return new AgentRegistrationResponse { Data = decrypted.DeJsonize<AgentRegistrationData>() };
		}

		/// <summary>
		/// Output is "|", the decimal length of the encrypted blob, "|", then the blob; a 48-byte
		/// blob gets the header "|48|".
		/// </summary>
		public static byte[] EncryptLegacyMPSCustomerSecret(byte[] jsonBytes, byte[] ivIn16Bytes)
		{
			var blob = AesPasswordEncryption.EncryptWithFactorySecret(jsonBytes, ivIn16Bytes);
			return Encoding.Default.GetBytes("|" + blob.Length + "|").Concat(blob).ToArray();
		}
		/// <summary>
		/// For a blob starting "|48|", start and end are both 3 (the second '|'), so decryption
		/// begins at index 4, just past the header.
		/// </summary>
		public static byte[] DecryptLegacyMPSCustomerSecret(byte[] blob)
		{
			var start = blob[0] == '|' ? blob.IndexOf<byte>(new[] { (byte)'|' }, 1) : 0;
			var end = start == -1 ? blob.IndexOf<byte>(new[] { (byte)'|' }) : start;
			var len = end == -1 ? 0 : int.Parse(Encoding.Default.GetString(blob.Skip(1).Take(end - 1).ToArray()));
			return AesPasswordEncryption.DecryptWithFactorySecret(blob.Skip(1 + end).ToArray());
		}
		/// <summary>
		/// Expects a ten-byte header with '|' at positions 0, 8 and 9 and at least one byte after
		/// it; only the bytes from offset 10 are decrypted, and a null result from decryption is
		/// turned into an exception.
		/// </summary>
		public static byte[] DecryptMPSCustomerSecretV1(string password, byte[] blob)
		{
			if (blob == null)
				throw new ArgumentException("Incorrect blob", nameof(blob));

			if (blob.Length < 1 + 10 || blob[0] != '|' || blob[8] != '|' || blob[9] != '|')
				throw new InvalidOperationException("File header incorrect");
			var jsonBytes = AesPasswordEncryption.DecryptWithPassword(password, blob.Skip(10).ToArray())
				?? throw new InvalidOperationException("Password decryption failed");
			return jsonBytes;
		}

		/// <summary>
		/// Same header checks as DecryptMPSCustomerSecretV1 plus at least 16 bytes after the
		/// header; accepted when the blob is exactly 27 bytes, when any of those 16 bytes is
		/// nonzero, or when they begin with the fixed four-character tag.
		/// </summary>
		public bool IsCustomerSecretV1Encrypted(byte[] blob)
			=> blob != null && blob.Length >= 1 + 10 + 16
				&& blob[0] == '|' && blob[8] == '|' && blob[9] == '|'
				&& (blob.Length == 1 + 10 + 16 || blob.Skip(10).Take(16).Any(b => b != 0)
					|| Encoding.Default.GetString(blob.Skip(10).Take(4).ToArray()) == "MPSC");

		public static byte[] CustomerSecretV1HeaderMagic => customerSecretV1HeaderMagic;

		/// <summary>
		/// Builds a WebHttp binding with transport security only for https URIs and keep-alive
		/// disabled. The channel factory is disposed when this returns, so the action must finish
		/// all channel work inside.
		/// </summary>
		private static TResult InvokeServerAnonymous<T, TResult>(Uri baseUri, Func<T, TResult> action)
		where T : class
		{
			var proxyUse = AgentConfiguration.AgentConfiguration.Instance.Communication.Proxy;
			bool useProxy = proxyUse.ProxyType != ProxyType.None;
			// The custom proxy is configured before the binding is built so the default web proxy
			// it uses is already in place.
			if (proxyUse.ProxyType == ProxyType.Custom)
				AgentConfiguration.AgentConfiguration.Instance.Communication.Proxy.ConfigureCustomWebProxy();

			var binding = new CustomBinding(new WebHttpBinding(string.Compare(baseUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) == 0 ? WebHttpSecurityMode.Transport : WebHttpSecurityMode.None) { UseDefaultWebProxy = useProxy });
			foreach (var element in binding.Elements.OfType<HttpTransportBindingElement>())
				element.KeepAliveEnabled = false;

			using (var channelFactory = new WebChannelFactory<T>(binding, baseUri))
			{
				// Sets the process-wide certificate callback, so it also applies to every other
				// request made by the process afterwards.
				CertificateValidation.Setup(AgentConfiguration.AgentConfiguration.Instance.Communication.EnforceCertificateValidation);
				try
				{
					var channel = channelFactory.CreateChannel();
					return action(channel);
				}
				catch (Exception ex)
				{
					HttpWebResponse response;
					// A short HTTP error body (1 to 1023 bytes) is logged, and when it is a quoted
					// string it is thrown as the exception message; everything else rethrows the
					// original exception.
					if (ex.InnerException is WebException
						&& (response = ((WebException)ex.InnerException).Response as HttpWebResponse) != null
						// something readable
						&& response.ContentLength > 0 && response.ContentLength < 1024)
					{
						using (var sr = new StreamReader(response.GetResponseStream() ?? Stream.Null))
						{
							var errorContent = sr.ReadToEnd().Trim();
							Logger.LogError("Web response on error: {0}", errorContent);
							if (errorContent.StartsWith("\"", StringComparison.Ordinal) && errorContent.EndsWith("\"", StringComparison.Ordinal))
								throw new Exception(errorContent);
						}
					}
					throw;
				}
			}
		}

		/// <summary>
		/// A null registration code sends an Update carrying the current AgentGuid instead of a new
		/// registration.
		/// </summary>
		private AgentRegistrationResponse Register(Uri baseUri, string registrationCode)
		{
			var agentRegistrationRequest = new AgentRegistrationRequest
			{
				AgentGuid = AgentGuid,
				Info = DiagnosticsHelper.CollectVitalInfo(),
				Version = AgentConfiguration.AgentConfiguration.Instance.ApplicationInfo.Version.ToString()
			};
			var response = InvokeServerAnonymous(baseUri, (IAgentRegistration channel) => {
				var result = registrationCode == null
						? channel.Update(agentRegistrationRequest)
						: channel.Register(registrationCode, agentRegistrationRequest)
					;
				if (result != null)
				{
					// Any status other than ValidClient throws "status - message", so only a valid
					// reply reaches the caller.
					if (result.Status == (int)RegistrationStatus.ValidClient)
						return result;

					throw new Exception(result.Status + " - " + result.Message);
				}
				throw new Exception("Invalid response from server");
			});
			// Reached only after a valid reply, so a failed call leaves IsRegistered unchanged.
			SignalRegistered();
			return response;
		}

		private IList<Api> GetPublicApis(Uri baseUri)
		{
			return InvokeServerAnonymous(baseUri, (IPublicApis channel) => channel.GetPublicApis());
		}

		/// <summary>
		/// The ChannelManager is built from authInfo, so Register or LoadRegistration must have
		/// filled it; error bodies here are limited to under 256 bytes and are not logged.
		/// </summary>
		private static TResult InvokeServerSecured<T, TResult>(Uri baseUri, AgentAuthenticationInfo authInfo, Func<T, TResult> action)
			where T : class
		{
			var proxyUse = AgentConfiguration.AgentConfiguration.Instance.Communication.Proxy;
			bool useProxy = proxyUse.ProxyType != ProxyType.None;
			var channelManager = new ChannelManager<T>(AgentConfiguration.AgentConfiguration.Instance.Communication.ServerAgentsUrl,
				AgentConfiguration.AgentConfiguration.Instance.Communication.EnforceCertificateValidation, authInfo.Credentials.Username,
				authInfo.Credentials.Password, useProxy);
			if (proxyUse.ProxyType == ProxyType.Custom)
				AgentConfiguration.AgentConfiguration.Instance.Communication.Proxy.ConfigureCustomWebProxy();

			try
			{
				var channel = channelManager.GetChannel();
				return action(channel);
			}
			catch (Exception exc)
			{
				HttpWebResponse response;
				if (exc.InnerException is WebException
					&& (response = ((WebException)exc.InnerException).Response as HttpWebResponse) != null
					// or something readable
					&& response.ContentLength > 0 && response.ContentLength < 256)
				{
					using (var sr = new StreamReader(response.GetResponseStream() ?? Stream.Null))
					{
						var errorContent = sr.ReadToEnd().Trim();
						if (errorContent.StartsWith("\"", StringComparison.Ordinal) && errorContent.EndsWith("\"", StringComparison.Ordinal))
							throw new Exception(errorContent);
					}
				}
				throw;
			}
		}

		/// <summary>
		/// Returns a new object; null parts stay null and the weak public key is copied without
		/// decryption.
		/// </summary>
		private static CustomerKeys DecryptCustomerKeys(CustomerKeys customerKeys, string sitePassword)
		{
			return new CustomerKeys()
			{
				PrivateKey = customerKeys.PrivateKey == null ? null : customerKeys.PrivateKey.DecryptWithPassword(sitePassword),
				StrongPublicKey = customerKeys.StrongPublicKey == null ? null : customerKeys.StrongPublicKey.DecryptWithPassword(sitePassword),
				WeakPublicKey = customerKeys.WeakPublicKey
			};
		}

		/// <summary>
		/// SHA-1 turns the GUID's 16 bytes into 20 bytes, whose Base64 form is 28 characters; 128 /
		/// 6 is 21 in integer division, so the first 21 characters are returned.
		/// </summary>
		private static string HashCustomerIdToPassword(Guid guid)
		{
			var bytes = guid.ToByteArray();
			using (var sha1 = new SHA1CryptoServiceProvider())
				bytes = sha1.ComputeHash(bytes);
			return Convert.ToBase64String(bytes).Substring(0, 128 / 6);
		}

		/// <summary>
		/// SecurityElement.Escape turns quotes, ampersands and angle brackets into entities so
		/// values cannot break the attributes; the attribute names must match those read in
		/// LoadRegistration.
		/// </summary>
		private void SaveRegistrationInternal()
		{
			var keyFileName = GetKeyFileName();
			if (!string.IsNullOrEmpty(keyFileName))
			{
				EnsureFolderExist(keyFileName);
				File.WriteAllText(keyFileName, String.Format(
						"<PSS><OPT SITE_GUID=\"{0}\" CUST_GUID=\"{1}\" CUST_NAME=\"{2}\" LOCAL_USERNAME=\"{3}\" LOCAL_PASSWORD=\"{4}\" REGISTRATION_CODE=\"{5}\"/></PSS>",
						SecurityElement.Escape(AgentGuid), SecurityElement.Escape(CustomerId), SecurityElement.Escape(CustomerName),
						SecurityElement.Escape(Username), SecurityElement.Escape(Password), SecurityElement.Escape(RegistrationCode)));
			}
		}

		/// <summary>
		/// The order matters: credentials are read before LoadCustomerKeys because keys are
		/// decrypted with Password, and IsRegistered is set only after everything loaded.
		/// </summary>
		private void LoadRegistration()
		{
			var filename = GetKeyFileName();
			if (!File.Exists(filename))
			{
				throw new Exception("No Registration config file found");
			}
			XmlConfiguration.LoadAndApplyConfigurationFile(filename);

			AgentGuid = XmlConfiguration.GetValueAsString("SITE_GUID");
			CustomerId = XmlConfiguration.GetValueAsString("CUST_GUID");
			Username = XmlConfiguration.GetValueAsString("LOCAL_USERNAME");
			Password = XmlConfiguration.GetValueAsString("LOCAL_PASSWORD");
			CustomerName = XmlConfiguration.GetValueAsString("CUST_NAME");
			RegistrationCode = XmlConfiguration.GetValueAsString("REGISTRATION_CODE");

			LoadCustomerKeys();

			authInfo.Credentials.Username = Username;
			authInfo.Credentials.Password = Password;
			authInfo.CustomerName = CustomerName;

			SignalRegistered();
		}

		private void LogRegistration()
		{
			Logger.Log(
				"[Client Agent Registration request for Agent {0} with username {1}]. Registration successful; AgentGuid={2}; CustomerId={3}; CustomerName='{4}'; RegCode='{5}'.",
				AgentGuid,
				Username,
				AgentGuid,
				CustomerId,
				CustomerName,
				RegistrationCode);
		}

		private static string GetKeyFileName()
		{
			return AgentConfiguration.AgentConfiguration.Instance.Communication.ConfigFilename;
		}

		/// <summary>
		/// Normally CustomerKeys.json sits next to the configuration file, e.g. C:\Data\config.xml
		/// gives C:\Data\CustomerKeys.json; for the one particular file name it goes under the
		/// branded product path instead.
		/// </summary>
		private static string GetCustomerKeysFilename()
		{
			var keyFileName = AgentConfiguration.AgentConfiguration.Instance.Communication.ConfigFilename;
			if (keyFileName.EndsWith("mastercert.pgz"))
				keyFileName = null;
			var filename = keyFileName == null ? PathUtility.GetBrandedProductPath() + "CustomerKeys.json" : Path.Combine(Path.GetDirectoryName(keyFileName), "CustomerKeys.json");
			return filename;
		}

		/// <summary>
		/// Directory.CreateDirectory also creates any missing parent folders.
		/// </summary>
		private static void EnsureFolderExist(string filename)
		{
			var configPath = Path.GetDirectoryName(filename);
			if (!Directory.Exists(configPath))
			{
				Directory.CreateDirectory(configPath);
			}
		}
	}
}
