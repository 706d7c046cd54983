/*
 * Encrypts and decrypts the two SNMPv3 passwords of each configuration in place with an RSA key
 * taken from the agent's customer keys, and holds the process's current configuration set. The key
 * comes from PrivateKeyProvider when set, otherwise from a newly loaded AgentRegistration, and is
 * cached after the first success. Short values are RSA-encrypted directly; longer ones are
 * AES-encrypted with a random key that is itself RSA-encrypted, and a two-byte length prefix tells
 * the formats apart. Validate and IsProtocolEnabled check password lengths and protocol
 * combinations.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Security.Cryptography;
using System.Text;

using ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Logging;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common
{
	public sealed class SnmpV3ConfigurationsManager
	{
		/// <summary>
		/// One shared instance, so the cached key and Current are shared by the whole process.
		/// </summary>
		public static SnmpV3ConfigurationsManager Instance { get; } = new SnmpV3ConfigurationsManager();

		public SnmpV3Configurations Current { get; private set; }

		/// <summary>
		/// Consulted only while no key is cached; changing it later has no effect.
		/// </summary>
		internal Func<string> PrivateKeyProvider { private get; set; }

		public void RsaEncryptPasswords(SnmpV3Configurations configurations)
		{
			// A null or empty list needs no key and leaves everything unchanged.
			if (configurations?.Configurations?.Count() > 0)
			{
				if (!LoadPrivateKey())
					throw new InvalidOperationException("Cannot load CustomerKeys to encrypt SNMPv3 Configurations." + PossibleFix());
				if (!EncryptPasswords(configurations.Configurations))
					throw new InvalidOperationException("Cannot encrypt SNMPv3 Configurations.");
			}
		}

		public void RsaDecryptPasswords(SnmpV3Configurations configurations)
		{
			if (configurations?.Configurations?.Count() > 0)
			{
				if (!LoadPrivateKey())
					throw new InvalidOperationException("Cannot load CustomerKeys to decrypt SNMPv3 Configurations." + PossibleFix());
				if (!DecryptPasswords(configurations.Configurations))
					throw new InvalidOperationException("Cannot decrypt SNMPv3 Configurations.");
			}
		}

		public void SetCurrent(SnmpV3Configurations current)
		{
			Current = current;
		}

		private string privateKey;
		/// <summary>
		/// Set when the loaded registration has no customer id, which adds the reinstall hint from
		/// PossibleFix to the error.
		/// </summary>
		private bool customerIdMissing;

		/// <summary>
		/// Exceptions from loading count as no keys; a successful check also caches the key.
		/// </summary>
		public bool HasCustomerKeys
			=> ((Func<bool>)(() => {
				try { return LoadPrivateKey(); }
				catch { return false; }
			}))();


		private string PossibleFix()
			=> customerIdMissing
				? "\r\nDownload and install the latest version may fix this issue."
				: "";

		private bool LoadPrivateKey()
		{
			// Order: cached key, then the provider, then the stored registration, whose private
			// key is cached for later calls.
			if (privateKey == null)
				privateKey = PrivateKeyProvider?.Invoke();
			if (privateKey == null)
			{
				var registration = new AgentRegistration();
				if (!registration.TryLoadRegistration())
				{
					Logger.LogError("[SnmpV3ConfigurationsManager.LoadPrivateKey] Agent not registered.");
					return false;
				}
				customerIdMissing = String.IsNullOrEmpty(registration.CustomerId);
				if (String.IsNullOrEmpty(registration.CustomerKeys?.PrivateKey))
				{
					Logger.LogError("[SnmpV3ConfigurationsManager.LoadPrivateKey] CustomerKeys not found.");
					return false;
				}
				privateKey = registration.CustomerKeys.PrivateKey;
			}
			return !String.IsNullOrEmpty(privateKey);
		}

		private bool DecryptPasswords(IEnumerable<SnmpV3Configuration> snmpV3ConfigurationList)
		{
			if (String.IsNullOrEmpty(privateKey))
			{
				Logger.LogError("[SnmpV3ConfigurationsManager.DecryptPasswords] SecurePullPrint private key not found. Skip decryption.");
				return false;
			}
			try
			{
				// All entries use one RSA instance; an exception stops the loop and earlier
				// entries keep their changed values.
				using (var rsa = new RSACryptoServiceProvider())
				{
					rsa.FromXmlString(privateKey);
					foreach (var snmpV3Configuration in snmpV3ConfigurationList)
					{
						snmpV3Configuration.AuthenticationPassword = RsaDecrypt(rsa, snmpV3Configuration.AuthenticationPassword);
						snmpV3Configuration.PrivacyPassword = RsaDecrypt(rsa, snmpV3Configuration.PrivacyPassword);
					}
				}
				return true;
			}
			catch (Exception exc)
			{
				Logger.LogError("[SnmpConfigurationsManager.DecryptPasswords] Exception: {0}", exc.Message);
				return false;
			}
		}

		private bool EncryptPasswords(IEnumerable<SnmpV3Configuration> snmpV3ConfigurationList)
		{
			if (String.IsNullOrEmpty(privateKey))
			{
				Logger.LogError("[SnmpV3ConfigurationsManager.EncryptPasswords] SecurePullPrint private key not found. Skip encryption.");
				return false;
			}
			try
			{
				using (var rsa = new RSACryptoServiceProvider())
				{
					// The private key XML also holds the public part that encryption needs.
					rsa.FromXmlString(privateKey);
					foreach (var snmpV3Configuration in snmpV3ConfigurationList)
					{
						snmpV3Configuration.AuthenticationPassword = RsaEncrypt(rsa, snmpV3Configuration.AuthenticationPassword);
						snmpV3Configuration.PrivacyPassword = RsaEncrypt(rsa, snmpV3Configuration.PrivacyPassword);
					}
				}
				return true;
			}
			catch (Exception exc)
			{
				Logger.LogError("[SnmpConfigurationsManager.DecryptPasswords] Exception: {0}", exc.Message);
				return false;
			}
		}

		internal static string RsaDecrypt(RSACryptoServiceProvider rsa, string base64)
		{
			// Values shorter than 32 characters are treated as plain and returned unchanged.
			if (base64 == null || base64.Length < 32)
				// don't decrypt FactorySettings instance
				return base64;

			var encryptedParameters = Convert.FromBase64String(base64);

			// Little-endian length of the RSA-encrypted AES key, matching BitConverter in
			// RsaEncrypt; bytes 0x00 0x01 give 256.
			int length = encryptedParameters[0] + (encryptedParameters[1] * 256);
			// A zero length marks the direct format, where everything after the two prefix bytes
			// is one RSA block.
			byte[] keyPack = new byte[length > 0 ? length : encryptedParameters.Length - 2];
			Buffer.BlockCopy(encryptedParameters, 2, keyPack, 0, keyPack.Length);
			byte[] keyRaw = rsa.Decrypt(keyPack, false);

			if (length == 0)
				return Encoding.UTF8.GetString(rsa.Decrypt(keyPack, false));

			using (var provider = new AesCryptoServiceProvider())
			{
				// via http://stackoverflow.com/questions/15158643/use-aescryptoserviceprovider-to-decrypt-string-encrypted-with-cryptojs 
				byte[] IV = new byte[provider.BlockSize / 8];
				// Uses the all-zero IV that RsaEncrypt also uses, and the ciphertext starts right
				// after the prefix and the RSA block.
				using (var decryptor = provider.CreateDecryptor(keyRaw, IV))
				{
					byte[] decrypted = decryptor.TransformFinalBlock(encryptedParameters, 2 + length, encryptedParameters.Length - 2 - length);
					return Encoding.UTF8.GetString(decrypted);
				}
			}
		}

		internal static string RsaEncrypt(RSACryptoServiceProvider rsa, string password)
		{
			// A null password stays null, so unset passwords survive encryption.
			if (password == null)
				return null;

			var passwordBytes = Encoding.UTF8.GetBytes(password);
			// With a 2048-bit key the limit is 256 - 42 = 214 bytes, so shorter UTF-8 passwords
			// are RSA-encrypted directly.
			if (passwordBytes.Length < rsa.KeySize / 8 - 42)
			{
				// short message will directly be encoded
				try
				{
					var encrypted = rsa.Encrypt(passwordBytes, false);
					// A zero length prefix marks the direct format for RsaDecrypt; if RSA fails,
					// the catch falls through to the AES path.
					return Convert.ToBase64String(BitConverter.GetBytes((Int16)0).Concat(encrypted).ToArray());
				}
				catch { }
			}
			// too long message will be AES encoded with RSA encoded key
			var pack = new byte[32];
			using (var rng = RandomNumberGenerator.Create())
				rng.GetBytes(pack);
			var rsaEncodedPack = rsa.Encrypt(pack, false);

			using (var provider = new AesCryptoServiceProvider())
			{
				byte[] IV = new byte[provider.BlockSize / 8];
				using (var encryptor = provider.CreateEncryptor(pack, IV))
				{
					byte[] encrypted = encryptor.TransformFinalBlock(passwordBytes, 0, passwordBytes.Length);
					// The prefix holds the RSA block length, e.g. 256 for a 2048-bit key, so
					// RsaDecrypt can find where the AES ciphertext starts.
					return Convert.ToBase64String(
						BitConverter.GetBytes((Int16)rsaEncodedPack.Length).Concat(rsaEncodedPack).Concat(encrypted).ToArray());
				}
			}
		}

		/// <summary>
		/// A new object with the same values, so encrypting or decrypting the copy leaves the
		/// original untouched.
		/// </summary>
		public static SnmpV3Configuration Copy(SnmpV3Configuration config)
			=> new SnmpV3Configuration
			{
				ConfigurationGuid = config.ConfigurationGuid,
				ConfigurationName = config.ConfigurationName,
				Username = config.Username,
				ContextName = config.ContextName,
				AuthenticationProtocol = config.AuthenticationProtocol,
				AuthenticationPassword = config.AuthenticationPassword,
				PrivacyProtocol = config.PrivacyProtocol,
				PrivacyPassword = config.PrivacyPassword,
			};

		/// <summary>
		/// Rules are checked in order and the first failure wins; an enabled protocol needs a
		/// password of at least 8 characters.
		/// </summary>
		public static bool Validate(SnmpV3Configuration v3)
		{
			string error = null;
			if (v3 == null)
				error = "Empty SnmpV3 configuration";
			else if (IsProtocolEnabled(v3.AuthenticationProtocol) && (v3.AuthenticationPassword?.Length ?? 0) < 8)
				error = "Invalid SnmpV3 authentication password";
			else if (IsProtocolEnabled(v3.PrivacyProtocol) && (v3.PrivacyPassword?.Length ?? 0) < 8)
				error = "Invalid SnmpV3 privacyProtocol password";
			else if (IsProtocolEnabled(v3.PrivacyProtocol) && !IsProtocolEnabled(v3.AuthenticationProtocol))
				error = "Invalid SnmpV3 security : privacy is on without authentication";

			if (error == null)
				Logger.Log("[SnmpConfigurationsManager.Validate] " + v3.ConfigurationGuid + " (" + v3.ConfigurationName + ") validated.");
			else
				Logger.Log("[SnmpConfigurationsManager.Validate] " + (v3?.ConfigurationGuid) + " (" + (v3?.ConfigurationName) + ") validation error: " + error + ".");
			return error == null;
		}

		/// <summary>
		/// Null, empty or "None" in any case counts as disabled.
		/// </summary>
		public static bool IsProtocolEnabled(string protocol)
		{
			return !string.IsNullOrEmpty(protocol) &&
				!string.Equals(protocol, "None", StringComparison.OrdinalIgnoreCase);
		}
	}
}
