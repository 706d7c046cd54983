/*
 * Exercises agent registration against the server at the environment's URL: it loads the key file
 * an installer writes, fetches public APIs and customer keys, and checks that those keys stay
 * encrypted on disk. It also checks that SNMPv3 passwords are RSA-encrypted with the customer keys
 * and found again by configuration guid. The registration and customer-secret helpers must
 * round-trip and must refuse tampered or wrongly keyed input. LoadRegistration is the shared
 * setup: it rewrites the key file and removes any cached customer keys, so each caller starts
 * registered but without keys.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using ElteLix.ManagedPrintServices.Client.Agent.Common;
using ElteLix.ManagedPrintServices.Client.Agent.Common.AgentConfiguration;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Extensions;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Utilities;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration;
using Xunit;

namespace ElteLix.ManagedPrintServices.Client.Agent.Tests
{
    [Collection("Agent")]
    public class RegistrationTests
    {
        private readonly AgentEnvironment environment;

        public RegistrationTests(AgentEnvironment environment)
        {
            this.environment = environment;
        }

        /// <summary>
        /// Writes the registration key file of the agent the server knows, as an installer does,
        /// and loads it.
        /// </summary>
        internal static AgentRegistration LoadRegistration(string customerId = AgentEnvironment.CustomerId)
        {
            // The key file path comes from the communication settings, and its folder may not
            // exist yet, hence CreateDirectory.
            string keyFile = AgentConfiguration.Instance.Communication.ConfigFilename;
            Directory.CreateDirectory(Path.GetDirectoryName(keyFile));
            // The customer name is written with an XML-escaped ampersand, and loading must turn it
            // back into a single & for the name assertion below.
            File.WriteAllText(keyFile, $"<PSS><OPT SITE_GUID=\"{AgentEnvironment.AgentGuid}\" CUST_GUID=\"{customerId}\" CUST_NAME=\"Acme &amp; Co\" LOCAL_USERNAME=\"{AgentEnvironment.Username}\" LOCAL_PASSWORD=\"{AgentEnvironment.Password}\" REGISTRATION_CODE=\"ABCDE-12345\"/></PSS>");
            // Deleting the cached customer keys makes every load start without them, so each test
            // that wants keys must acquire them afresh.
            File.Delete(PathUtility.GetBrandedProductPath() + "CustomerKeys.json");
            var registration = new AgentRegistration();
            Assert.True(registration.TryLoadRegistration());
            return registration;
        }

        [Fact]
        public void KeyFileLoadsAndPublicApisAndCustomerKeysComeFromTheServer()
        {
            var registration = LoadRegistration();
            Assert.True(registration.IsRegistered);
            Assert.Equal(AgentEnvironment.AgentGuid, registration.AgentGuid);
            Assert.Equal("Acme & Co", registration.CustomerName);
            // The key file carries no keys, so they stay null until acquired from the server.
            Assert.Null(registration.CustomerKeys);

            Assert.Contains(registration.GetPublicApis(), api => api.Name == "Agents" && api.Endpoint.StartsWith(this.environment.ServerUrl));
            // Certificate validation is off for the configured server alone, not for another host.
            var otherHost = WebRequest.Create(this.environment.ServerUrl.Replace("127.0.0.1", "localhost") + "/ManagedPrintServices/MetersAndAlerts/Agents/PublicApis");
            Assert.Equal(WebExceptionStatus.TrustFailure, Assert.Throws<WebException>(() => otherHost.GetResponse().Dispose()).Status);

            // The first call fetches keys and returns true; the second finds them present and
            // returns false.
            Assert.True(registration.AcquireCustomerKeysWhenMissing());
            Assert.StartsWith("<RSAKeyValue>", registration.CustomerKeys.PrivateKey);
            Assert.False(registration.AcquireCustomerKeysWhenMissing());
            // The cached keys file must not hold the private key in readable form.
            Assert.DoesNotContain(registration.CustomerKeys.PrivateKey, File.ReadAllText(PathUtility.GetBrandedProductPath() + "CustomerKeys.json"));

            // A fresh registration reads the keys back from the cached file and must get the same
            // private and public keys.
            var reloaded = new AgentRegistration();
            Assert.True(reloaded.TryLoadRegistration());
            Assert.Equal(registration.CustomerKeys.PrivateKey, reloaded.CustomerKeys.PrivateKey);
            Assert.Equal(registration.CustomerKeys.StrongPublicKey, reloaded.CustomerKeys.StrongPublicKey);

            // Once keys exist, the agent's default information lists a Keys component.
            Assert.Contains(Utility.GetAgentDefaultInformation().Components, component => component.Name == "Keys");
        }

        [Fact]
        public void WrongSitePasswordIsRefused()
        {
            // A random customer id does not match what the server knows for this agent, so
            // acquiring keys fails with InvalidCredentialException.
            var registration = LoadRegistration(Guid.NewGuid().ToString());
            Assert.Throws<InvalidCredentialException>(() => registration.AcquireCustomerKeysWhenMissing());
        }

        [Fact]
        public void SnmpV3PasswordsAreEncryptedWithTheCustomerKeys()
        {
            LoadRegistration().AcquireCustomerKeysWhenMissing();
            // A 300-character privacy password checks that long values survive RSA encryption and
            // decryption intact.
            var v3 = new SnmpV3Configuration { ConfigurationGuid = Guid.NewGuid().ToString(), Username = "snmp", AuthenticationProtocol = "SHA", AuthenticationPassword = "authentication", PrivacyProtocol = "AES", PrivacyPassword = new string('p', 300) };
            Assert.True(SnmpV3ConfigurationsManager.Validate(v3));
            // The manager works on a copy, so v3 keeps its clear passwords for comparison.
            var configurations = new SnmpV3Configurations { Configurations = new[] { v3.Copy() } };

            SnmpV3ConfigurationsManager.Instance.RsaEncryptPasswords(configurations);
            Assert.NotEqual("authentication", configurations.Configurations[0].AuthenticationPassword);
            SnmpV3ConfigurationsManager.Instance.RsaDecryptPasswords(configurations);
            Assert.Equal("authentication", configurations.Configurations[0].AuthenticationPassword);
            // A Copy of the decrypted configuration still carries the full 300-character privacy
            // password.
            Assert.Equal(v3.PrivacyPassword, SnmpV3ConfigurationsManager.Copy(configurations.Configurations[0]).PrivacyPassword);

            // A password kept in the clear cannot be decrypted.
            var undecryptable = new SnmpV3Configurations { Configurations = new[] { new SnmpV3Configuration { AuthenticationPassword = "a-clear-text-password-that-is-long-enough!" } } };
            // The clear-text value is not valid ciphertext, so decryption throws
            // InvalidOperationException rather than passing it through.
            Assert.Throws<InvalidOperationException>(() => SnmpV3ConfigurationsManager.Instance.RsaDecryptPasswords(undecryptable));

            // A privacy protocol without any authentication protocol is refused.
            Assert.False(SnmpV3ConfigurationsManager.Validate(new SnmpV3Configuration { PrivacyProtocol = "AES", PrivacyPassword = "longenough" }));
            // A five-character authentication password is refused.
            Assert.False(SnmpV3ConfigurationsManager.Validate(new SnmpV3Configuration { AuthenticationProtocol = "MD5", AuthenticationPassword = "short" }));

            // SetCurrent makes these configurations visible to SnmpSettings, which finds a version
            // 3 setup by its configuration guid; finally clears it again, so other tests see none.
            SnmpV3ConfigurationsManager.Instance.SetCurrent(configurations);
            try
            {
                // An empty SnmpSettings element in the contract namespace is enough, because the
                // lookup below is answered from the manager's current configurations.
                var settings = ElteLix.AssetManagement.Library.Communications.BaseContract.FromXml<SnmpSettings>(
                    "<SnmpSettings xmlns=\"http://schemas.evritro.com/ManagedPrintServices/Client/Agent/Contracts/TaskActionConfiguration\"/>");
                Assert.Equal("snmp", settings.GetSnmpProtocolConfigurationByName(v3.ConfigurationGuid).V3Configuration.Username);
            }
            finally
            {
                SnmpV3ConfigurationsManager.Instance.SetCurrent(null);
            }
        }

        [Fact]
        public void RegistrationCryptoHelpersRoundTrip()
        {
            const string json = "{\"Client\":{\"AgentGuid\":\"a1\",\"CustomerId\":\"c1\",\"Customer\":{\"Name\":\"Acme\"}},\"Credentials\":{\"Username\":\"u\",\"Password\":\"p\"}}";
            string content = Convert.ToBase64String(AesPasswordEncryption.EncryptWithPassword("pw", Encoding.UTF8.GetBytes(json)));
            // With no salt, the content is read as base64 of what EncryptWithPassword produced.
            var response = AgentRegistration.DecryptAgentRegistrationResponse(content, "pw", null);
            Assert.Equal("a1", response.Data.Client.AgentGuid);
            Assert.Equal("Acme", response.Data.Client.Customer.Name);

            byte[] salt = Encoding.UTF8.GetBytes("0123456789abcdef");
            // With a base64 salt, the content must be in the salted form that EncryptSalted
            // builds.
            var salted = AgentRegistration.DecryptAgentRegistrationResponse(EncryptSalted(json, "pw", salt), "pw", Convert.ToBase64String(salt));
            Assert.Equal("u", salted.Data.Credentials.Username);

            byte[] secret = Encoding.UTF8.GetBytes("{\"key\":1}");
            byte[] legacy = AgentRegistration.EncryptLegacyMPSCustomerSecret(secret, new byte[16]);
            // The legacy secret encryption round-trips to the original bytes.
            Assert.Equal(secret, AgentRegistration.DecryptLegacyMPSCustomerSecret(legacy));

            // The version 1 form is a fixed text marker followed by the password-encrypted bytes.
            byte[] v1 = Encoding.UTF8.GetBytes("|10|MPSC||").Concat(AesPasswordEncryption.EncryptWithPassword("pw", secret)).ToArray();
            Assert.True(new AgentRegistration().IsCustomerSecretV1Encrypted(v1));
            Assert.Equal(secret, AgentRegistration.DecryptMPSCustomerSecretV1("pw", v1));
            // A wrong password is refused with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => AgentRegistration.DecryptMPSCustomerSecretV1("wrong", v1));
            // Index 8 lies inside the ten-byte marker, so after this overwrite the data is no
            // longer recognized as version 1 and cannot be decrypted.
            v1[8] = (byte)'#';
            Assert.False(new AgentRegistration().IsCustomerSecretV1Encrypted(v1));
            Assert.Throws<InvalidOperationException>(() => AgentRegistration.DecryptMPSCustomerSecretV1("pw", v1));

            var crypter = new CustomerKeysCrypter("site password");
            string sealedText = crypter.Encrypt("private key");
            // The sealed text starts with a "1|" version prefix.
            Assert.StartsWith("1|", sealedText);
            Assert.Equal("private key", crypter.Decrypt(sealedText));
            // Changing that prefix to 2 makes Decrypt refuse the text with ArgumentException.
            Assert.Throws<ArgumentException>(() => crypter.Decrypt("2" + sealedText.Substring(1)));
        }

        /// <summary>
        /// Builds salted registration content: PBKDF2 with 1000 iterations derives a 32-byte AES
        /// key from the password and salt. The cipher's random IV is put in front of the
        /// ciphertext, and the base64 of both follows a fixed four-character prefix.
        /// </summary>
        private static string EncryptSalted(string text, string password, byte[] salt)
        {
            using (var aes = Aes.Create())
            using (var key = new Rfc2898DeriveBytes(password, salt, 1000))
            using (var encryptor = aes.CreateEncryptor(key.GetBytes(32), aes.IV))
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return "0654" + Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray());
            }
        }
    }
}
