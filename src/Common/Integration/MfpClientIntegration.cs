/*
 * Writes the agent's communication and registration settings into files under the MFP client's
 * application-data folder. PushToMfpServiceIfInstalled is the entry point: it checks the install
 * and registration state, then calls PushRegistration to write the protected Key.dat and
 * PushConfiguration to write Communication.json. Each push compares the new content with what is
 * on disk, writes only when they differ, and reports this through changesDetected. The nested
 * data-contract classes give the JSON its shape, and stored secrets are passed through
 * Utility.LocalProtect first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Logging;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Integration
{
    public class MfpClientIntegration : MfpClientIntegrationBase
    {
        /// <summary>
        /// Returns "true" if the MFP client registration key file exists.
        /// </summary>
        public bool MfpClientGotCustomerKey
        {
            get
            {
                // Only the file's existence is checked, not whether it can be read. It is the same
                // Key.dat that PushRegistration writes.
                return File.Exists(Path.Combine(MfpApplicationDataPath, "Registration\\Key.dat"));
            }
        }

        /// <summary>
        /// Pushes communication configuration to MFP service
        /// </summary>
        /// <param name="config">Communication configuration</param>
        /// <param name="publicApis">External public webservice APIs</param>
        /// <param name="changesDetected">True if changes in config is detected</param>
        public void PushConfiguration
            (AgentConfiguration.CommunicationConfiguration config, IEnumerable<Api> publicApis, out bool changesDetected)
        {
            AgentConfiguration.ProxyConfiguration proxy = config.Proxy;
            // The system default is used when there is no proxy or its type is not Custom.
            bool useSystemDefault = proxy == null || proxy.ProxyType != AgentConfiguration.ProxyType.Custom;
            string proxyUrl = String.Format(
                "http://{0}:{1}", config.Proxy?.ServerAddress, config.Proxy?.ServerPort);
            string proxyUsername = config.Proxy?.Authentication?.Username;
            string proxyPassword = config.Proxy?.Authentication?.Password;
            if (String.IsNullOrEmpty(config.Proxy?.ServerAddress))
            {
                proxyUrl = null;
            }

            // Proxy configuration
            ProxyConfiguration proxyConfig = new ProxyConfiguration(!useSystemDefault, proxyUrl, proxyUsername, proxyPassword);

            // Communication configuration
            CommunicationConfiguration communicationConfig = new CommunicationConfiguration(publicApis, proxyConfig);

            // Target file path
            string targetPath = Path.Combine(MfpApplicationDataPath, @"Configuration\Communication.json");
            // The folder must exist before the write below. Creating it first also makes the
            // existence check meaningful on a first run.
            Utility.EnsureFolderCreated(Path.GetDirectoryName(targetPath));

            // Detect changes in the file
            string currentFileContents = null;
            if (File.Exists(targetPath))
            {
                // If the read fails, currentFileContents stays null. The comparison below then
                // never matches, so the file is rewritten instead of being left in an unreadable
                // state.
                try
                {
                    currentFileContents = File.ReadAllText(targetPath, Encoding.UTF8);
                }
                catch
                {
                    // Ignore
                }
            }
            // The comparison is on the exact serialized text. Any difference in the output of
            // ToJsonString, including the protected password, counts as a change.
            string newFileContents = communicationConfig.ToJsonString();
            // CompareOrdinal treats null as unequal to any non-null string. A missing or
            // unreadable file therefore always leads to a write.
            if (String.CompareOrdinal(currentFileContents, newFileContents) == 0)
            {
                changesDetected = false;
                Logger.Log("[MfpClientIntegration.PushConfiguration] No changes detected, skip pushing.");
                return;
            }
            changesDetected = true;

            File.WriteAllText(targetPath, newFileContents, Encoding.UTF8);
            Logger.Log("[MfpClientIntegration.PushConfiguration] Successfully wrote to {0}", targetPath);
        }

        /// <summary>
        /// Pushes registration configuration to MFP service
        /// </summary>
        /// <param name="customerId">CustomerId</param>
        /// <param name="agentGuid">Client Id</param>
        /// <param name="customerKeys">Customer keys</param>
        /// <param name="changesDetected">True if changes in config is detected</param>
        public void PushRegistration(string customerId, string agentGuid, CustomerKeys customerKeys, out bool changesDetected)
        {
            changesDetected = false;

            // customerKeys must not be null here. PushToMfpServiceIfInstalled checks it before
            // calling.
            Registration registration = new Registration
            {
                CustomerId = customerId,
                ClientId = agentGuid,
                SiteKey = customerKeys.SiteKey,
                PrivateRsaKey = customerKeys.PrivateKey
            };

            // Check if target file exists
            string targetPath = Path.Combine(MfpApplicationDataPath, "Registration", "Key.dat");
            if (File.Exists(targetPath))
            {
                // TryLoad returns null when the file cannot be read, decrypted or parsed.
                // Equals(null) is false, so a damaged Key.dat is replaced.
                Registration existingRegistration = Registration.TryLoad(targetPath);
                changesDetected = !registration.Equals(existingRegistration);
            }
            else
            {
                changesDetected = true;
            }

            if (!changesDetected)
            {
                Logger.Log("[MfpClientIntegration.PushRegistration] Target file already exists and no changes are detected, skip pushing.");
                return;
            }

            // Write new registration to disk
            Utility.EnsureFolderCreated(Path.GetDirectoryName(targetPath));
            // The whole JSON document is protected, not single fields. TryLoad reverses this by
            // unprotecting the file text before parsing it.
            File.WriteAllText(targetPath, Utility.LocalProtect(Utility.ToJson(registration)));
            Logger.Log("[MfpClientIntegration.PushRegistration] Successfully wrote to {0}", targetPath);
        }

        /// <summary>
        /// Push to MFP service, if installed.
        /// </summary>
        /// <param name="registration">Agent registration</param>
        /// <param name="config">Communication configuration</param>
        /// <param name="changesDetected">True if changes in config is detected</param>
        public void PushToMfpServiceIfInstalled(AgentRegistration registration, AgentConfiguration.CommunicationConfiguration config, out bool changesDetected)
        {
            changesDetected = false;

            // First check if MFP is installed, before pushing
            if (!IsMfpClientInstalled)
            {
                Logger.Log("[PushToMfpServiceIfInstalled] No MFP service detected.");
                return;
            }

            // The blueprint check comes before the IsRegistered check, so a blueprint install
            // returns quietly and never throws.
            if (registration != null && registration.IsBlueprint)
            {
                Logger.Log("[PushToMfpServiceIfInstalled] Skipping, Is Blueprint install.");
                return;
            }

            // With a null registration nothing is pushed at all, because the configuration push
            // further down also requires a registration.
            if (registration != null)
            {
                if (!registration.IsRegistered)
                {
                    // An unregistered agent is treated as a caller error, not as a skip. The
                    // exception reaches the caller, and changesDetected stays false.
                    throw new InvalidOperationException("Cannot push configuration to MFP service unless agent is registered");
                }

                // This returns from the whole method, so a missing private key also skips the
                // communication configuration push.
                if (registration.CustomerKeys == null || String.IsNullOrEmpty(registration.CustomerKeys.PrivateKey))
                {
                    Logger.Log("[PushToMfpServiceIfInstalled] No site key found in current installation. Skip.");
                    return;
                }
                Logger.Log("[PushToMfpServiceIfInstalled] Pushing customer keys");
                PushRegistration(registration.CustomerId, registration.AgentGuid, registration.CustomerKeys, out bool sub1);
                Logger.Log("[PushToMfpServiceIfInstalled] Done pushing customer keys");
                // The flags are ORed so that a change in either file reports true.
                changesDetected = changesDetected || sub1;
            }

            if (config != null && registration != null)
            {
                Logger.Log("[PushToMfpServiceIfInstalled] MFP service detected; getting public APIs");
                IList<Api> publicApis = registration.GetPublicApis(true);
                Logger.Log("[PushToMfpServiceIfInstalled] Got public APIs");
                // Runs after the registration push. If that push throws, the configuration is not
                // written.
                PushConfiguration(config, publicApis, out bool sub2);
                changesDetected = changesDetected || sub2;
            }
        }

        /// <summary>
        /// A JSON snapshot of the public API endpoints and the proxy settings, built once in the
        /// constructor and not changed afterwards.
        /// </summary>
        [DataContract]
        internal class CommunicationConfiguration
        {
            public CommunicationConfiguration(IEnumerable<Api> publicApis, ProxyConfiguration proxy)
            {
                if (publicApis == null)
                {
                    throw new ArgumentNullException("publicApis");
                }
                if (proxy == null)
                {
                    throw new ArgumentNullException("proxy");
                }
                // Keyed by API name. ToDictionary throws on duplicate names or a null name, so
                // each API must have a distinct, non-null name.
                this.Services = publicApis.ToDictionary(service => service.Name, service => new Service { Endpoint = service.Endpoint });
                this.Proxy = proxy;
            }

            [DataMember]
            public IDictionary<string, Service> Services { get; private set; }

            [DataMember]
            public ProxyConfiguration Proxy { get; private set; }

            /// <summary>
            /// Services is written by hand as a JSON object keyed by name, with each key and value
            /// serialized separately through Utility.ToJson. A null Services gives "{}". The
            /// property order is fixed as Services then Proxy, so identical input gives identical
            /// text for the comparison in PushConfiguration.
            /// </summary>
            public string ToJsonString()
            {
                string dictionaryString = "{" +
                    String.Join(",",
                        Services?
                        .Select(x => Utility.ToJson(x.Key) + ":" + Utility.ToJson(x.Value))
                        ?? Array.Empty<string>()) +
                    "}";
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("{");
                stringBuilder.Append(Utility.ToJson("Services") + ":" + dictionaryString);
                stringBuilder.Append(",");
                stringBuilder.Append(Utility.ToJson("Proxy") + ":" + Utility.ToJson(Proxy));
                stringBuilder.Append("}");
                return stringBuilder.ToString();
            }

            /// <summary>
            /// Writes without an explicit encoding, unlike PushConfiguration, which writes UTF-8
            /// directly.
            /// </summary>
            public void Save(string filename)
            {
                File.WriteAllText(filename, ToJsonString());
            }

            [DataContract]
            public class Service
            {
                [DataMember]
                public string Endpoint;
            }
        }

        [DataContract]
        internal class ProxyConfiguration
        {
            public ProxyConfiguration(bool enabled, string url, string username, string password)
            {
                this.Enabled = enabled;
                this.Url = url;
                this.Username = username;
                this.Password = password;

                // An empty or null password is stored as given. Any other password is held only in
                // protected form, so Password is protected text from construction on until
                // TryDecryptPassword runs.
                if (!string.IsNullOrEmpty(password))
                {
                    this.Password = Utility.LocalProtect(password);
                }
            }

            [DataMember]
            public bool Enabled { get; private set; }

            [DataMember]
            public string Url { get; private set; }

            [DataMember]
            public string Username { get; private set; }

            [DataMember]
            public string Password { get; private set; }

            /// <summary>
            /// Replaces Password in place with its unprotected value. On failure Password keeps its
            /// earlier value and false is returned. After a successful call the property holds
            /// plain text.
            /// </summary>
            public bool TryDecryptPassword()
            {
                try
                {
                    this.Password = Utility.LocalUnprotect(this.Password);
                    return true;
                }
                catch
                {
                }
                return false;
            }
        }

        [DataContract]
        internal class Registration
        {
            public Registration()
            {
            }

            [DataMember]
            public string CustomerId { get; set; }

            [DataMember]
            public string ClientId { get; set; }

            [DataMember]
            public string SiteKey { get; set; }

            [DataMember]
            public string PrivateRsaKey { get; set; }

            /// <summary>
            /// Any failure, such as a missing file, failed unprotection or bad JSON, gives null
            /// rather than an exception.
            /// </summary>
            public static Registration TryLoad(string registrationFile)
            {
                try
                {
                    return Utility.FromJson<Registration>(
                        Utility.LocalUnprotect(File.ReadAllText(registrationFile)));
                }
                catch
                {
                }
                return null;
            }

            /// <summary>
            /// An overload rather than an override of object.Equals. It compares all four fields
            /// with ordinal string equality, and two null fields count as equal.
            /// </summary>
            public bool Equals(Registration obj)
            {
                return obj != null && CustomerId == obj.CustomerId && ClientId == obj.ClientId && SiteKey == obj.SiteKey && PrivateRsaKey == obj.PrivateRsaKey;
            }
        }
    }
}
