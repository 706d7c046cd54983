using Microsoft.Win32;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Logging;
using System;
using System.Diagnostics;
using System.IO;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Integration
{
    /// <summary>
    /// Represents the base class for info on MFP Client installation on the machine.
    /// </summary>
    public class MfpClientIntegrationBase
    {
        // From these registry keys
        private static readonly string[] RegistryProbes = new string[]
        {
            "SOFTWARE\\HP\\HP Secure Print Service",
            "SOFTWARE\\Konica Minolta\\Secure Print Site Service",
            "SOFTWARE\\ElteLix\\Sentry Print Service",
        };

        // Read these values
        protected const string ApplicationDataPathKeyName = "ApplicationDataPath";
        protected const string InstallPathKeyName = "InstallPath";
        protected const string ProductVersionKeyName = "ProductVersion";
        protected const string ServiceNameKeyName = "ServiceName";

        /// <summary>
        /// True if MFP client is installed, otherwise false
        /// </summary>
        public bool IsMfpClientInstalled { get; private set; }

        /// <summary>
        /// MFP client installation folder on the machine
        /// </summary>
        public string MfpInstallPath { get; private set; }

        /// <summary>
        /// MFP client data folder on the machine
        /// </summary>
        public string MfpApplicationDataPath { get; private set; }

        /// <summary>
        /// MFP client windows service name on the machine
        /// </summary>
        public string MfpServiceName { get; private set; }

        /// <summary>
        /// MFP client version installed on the machine
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public MfpClientIntegrationBase()
        {
            // Any probe failure leaves the object in the not-installed state instead of throwing
            // from the constructor.
            try
            {
                Probe();
            }
            catch (Exception x)
            {
                Logger.Log("[MfpClientIntegrationBase.ctor] Failed probing : {0}", x.Message);
                IsMfpClientInstalled = false;
            }
        }

        private void Probe()
        {
            // Registry reads may throw, leave them to the consumer to handle

            foreach (var probe in RegistryProbes)
            {
                // Keys are tried in array order and the first existing one wins, so when several
                // products are installed the earlier entry takes precedence.
                using (var root = Registry.LocalMachine.OpenSubKey(probe))
                {
                    if (root != null)
                    {
                        RootKeyName = probe;
                        break;
                    }
                }
            }

            // No root key = no MFP client installed
            if (String.IsNullOrEmpty(RootKeyName))
            {
                Logger.Log("[MfpClientIntegration.Probe] No MFP client detected.");
                return;
            }

            // Read all the keys
            MfpInstallPath = ReadHKLM<String>(RootKeyName, InstallPathKeyName, null);
            MfpApplicationDataPath = ReadHKLM<String>(RootKeyName, ApplicationDataPathKeyName, null);
            // Double check
            IsMfpClientInstalled = !String.IsNullOrEmpty(MfpInstallPath) && !String.IsNullOrEmpty(MfpApplicationDataPath);
            // The service name falls back to a fixed default when the value is absent, independent
            // of which root key matched.
            MfpServiceName = ReadHKLM<String>(RootKeyName, ServiceNameKeyName, "HP Secure Print Service");
            Version = ReadHKLM<String>(RootKeyName, ProductVersionKeyName, null);
            if (Version == "1.0.0.0") // We stored 1.0.0.0 in the registry by mistake, so correcting it for the time being
            {
                Version = GetVersion(MfpInstallPath);
            }

            Logger.Log("[MfpClientIntegration.Probe] MfpInstallPath={0}, MfpApplicationDataPath={1}", MfpInstallPath, MfpApplicationDataPath);
        }

        /// <summary>
        /// Gets the root key name of a currently installed MFP client
        /// </summary>
        protected string RootKeyName { get; private set; }

        private static string GetVersion(string mfpInstallPath)
        {
            const String fallbackVersion = "0.0.0.0";
            String[] executables;
            try
            {
                // A null or missing install path throws here, and the version becomes null rather
                // than the fallback.
                executables = Directory.GetFiles(mfpInstallPath, "*.exe");
            }
            catch (Exception x)
            {
                Logger.LogError(x, "[MfpClientIntegration.GetVersion] Failed to get version of MfpSiteService: exception");
                return null;
            }
            try
            {
                switch (executables.Length)
                {
                    case 1:
                        Logger.Log("[MfpClientIntegration.GetVersion] Getting file version from executable '" + executables[0] + "'");
                        return FileVersionInfo.GetVersionInfo(Path.Combine(mfpInstallPath, executables[0])).FileVersion;
                    case 0:
                        Logger.LogError("[MfpClientIntegration.GetVersion] Failed to get version of MfpSiteService: no .exe files found in folder '" + mfpInstallPath + "'");
                        break;
                    default:
                        Logger.LogError("[MfpClientIntegration.GetVersion] Failed to get version of MfpSiteService: found more than one .exe file in folder '" + mfpInstallPath + "'");
                        break;
                }
            }
            catch (Exception x)
            {
                Logger.LogError(x, "[MfpClientIntegration.GetVersion] Failed to get version of MfpSiteService: exception");
            }

            return fallbackVersion;
        }

        /// <summary>
        /// Reads an HKLM registry key value
        /// </summary>
        protected T ReadHKLM<T>(String keyName, String valueName, T defaultValue)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(keyName, false))
            {
                try
                {
                    // A missing key yields null through the null-conditional, and casting null to
                    // a value type T throws, which returns the default; a value of the wrong type
                    // also falls back.
                    return (T)key?.GetValue(valueName, defaultValue);
                }
                catch
                {
                    return defaultValue;
                }
            }
        }

    }
}
