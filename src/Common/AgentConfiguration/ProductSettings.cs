/*
 * Works out where the product lives on this machine. The constructor reads the data path, install
 * path and version, each first from a local-machine registry value and then, unless told to read
 * only the registry, from fallbacks. The data path is the root for all the derived folders, such
 * as configuration, diagnostics and updates. Changing it, as ChooseWriteableDiagnosticsPath can,
 * therefore moves every one of them. SetVersion writes the registry value that ReadVersion reads
 * on a later construction.
 */
namespace ElteLix.ManagedPrintServices.Client.Agent.Common.AgentConfiguration
{
    using System;
    using System.Configuration;
    using System.Deployment.Application;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using Utilities;

    public sealed class ProductSettings
    {
        /// <summary>
        /// When true, any value missing from the registry is left null. The exception is the data
        /// path of a network-deployed app, which never touches the registry.
        /// </summary>
        private readonly bool readRegistryOnly;

        private const string ApplicationDataPathKeyName = "ApplicationDataPath";
        private const string InstallPathKeyName = "InstallPath";
        private const string ProductVersionKeyName = "ProductVersion";

        public ProductSettings()
            : this(false)
        {
        }

        public ProductSettings(bool readRegistryOnly)
        {
            this.readRegistryOnly = readRegistryOnly;
            this.ReadApplicationDataPath();
            this.ReadInstallPath();
            this.ReadVersion();
        }

        public string ApplicationDataPath { get; private set; }

        public string InstallPath { get; private set; }

        /// <summary>
        /// Evaluated on every read; the result is not cached.
        /// </summary>
        public bool IsAgentServiceInstalled => ServiceOperations.IsServiceInstalled(BrandingHelper.AgentServiceName);

        public bool IsNetworkDeployed => ApplicationDeployment.IsNetworkDeployed;

        public Version Version { get; private set; }

        /// <summary>
        /// Determines whether the application data path is able to be written.
        /// </summary>
        private bool CheckDiagnosticsPathWriteable()
        {
            // Creates the diagnostics folder and writes a sentinel file. Any exception yields
            // false, and the sentinel is deleted in the finally whether or not the write worked.
            bool success = false;
            string sentinelFileName = Path.Combine(this.DiagnosticsPath, "Sentinel.txt");
            try
            {
                Directory.CreateDirectory(this.DiagnosticsPath);
                File.WriteAllText(sentinelFileName, "WriteTest");
                success = true;
            }
            catch (Exception)
            {
                // Ignore exceptions.
            }
            finally
            {
                Utility.TryDeleteFile(sentinelFileName);
            }

            return success;
        }

        /// <summary>
        /// Determines whether the current diagnostics path is writable and changes it if not.
        /// It tries 3 options:
        ///          1: the current location (which startup determined)
        ///          2: the well-known location under the current user
        ///          3: in the temp folder
        /// </summary>
        public void ChooseWriteableDiagnosticsPath()
        {
            // Each fallback reassigns ApplicationDataPath, which moves the diagnostics folder with
            // it. The third option, the temp folder, is assigned without being checked.
            if (CheckDiagnosticsPathWriteable())
            {
                return;
            }

            this.ApplicationDataPath =
                FormApplicationDataPath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            if (CheckDiagnosticsPathWriteable())
            {
                return;
            }

            this.ApplicationDataPath = FormApplicationDataPath(Path.GetTempPath());
        }

        /// <summary>
        /// For example, a root of the roaming application data folder becomes root\company
        /// folder\product folder, taking both names from BrandingHelper.
        /// </summary>
        private static string FormApplicationDataPath(string rootPath)
        {
            return Path.Combine(
                rootPath,
                Path.Combine(
                    BrandingHelper.CompanyFolderName,
                    BrandingHelper.ProductFolderName));
        }

        private void ReadApplicationDataPath()
        {
            // ClickOnce deployments use the deployment's data directory and skip the registry and
            // every fallback, even when readRegistryOnly is false.
            if (this.IsNetworkDeployed)
            {
                // When installed using ClickOnce, locate the data directory.
                this.ApplicationDataPath = ApplicationDeployment.CurrentDeployment.DataDirectory;
                return;
            }

            this.ApplicationDataPath = AgentRegistry.ReadLocalMachineValue<string>(ApplicationDataPathKeyName);
            if (this.readRegistryOnly)
            {
                return;
            }

            // Fallback to the app settings value, with environment variables expanded. A relative
            // result is placed under the common application data folder, and a rooted one is used
            // as it stands.
            if (string.IsNullOrEmpty(this.ApplicationDataPath))
            {
                this.ApplicationDataPath = ConfigurationManager.AppSettings[ApplicationDataPathKeyName];
                if (!string.IsNullOrEmpty(this.ApplicationDataPath))
                {
                    this.ApplicationDataPath = Environment.ExpandEnvironmentVariables(this.ApplicationDataPath);
                    if (!Path.IsPathRooted(this.ApplicationDataPath))
                    {
                        // When rooted, ValidateConfiguration() expects the base data folder,
                        //   else it expects the fully qualified product data folder.
                        this.ApplicationDataPath = Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                            this.ApplicationDataPath);
                    }
                }
            }

            // Reached when both the registry and app settings give nothing, or when the registry
            // value is empty and readRegistryOnly is false.
            if (string.IsNullOrEmpty(this.ApplicationDataPath))
            {
                // No instructions in the configuration file, so use the default.
                this.ApplicationDataPath =
                    FormApplicationDataPath(
                        Environment.GetFolderPath(
                            Environment.SpecialFolder.CommonApplicationData));
            }
        }

        private void ReadInstallPath()
        {
            this.InstallPath = AgentRegistry.ReadLocalMachineValue<string>(InstallPathKeyName);
            if (this.readRegistryOnly)
            {
                return;
            }

            // The fallback is the folder of the assembly running this code.
            if (string.IsNullOrEmpty(this.InstallPath))
            {
                // When not found in the registry, figure out where it's executing from.
                this.InstallPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        private void ReadVersion()
        {
            // Version(string) throws on a malformed registry value, so a bad value fails the whole
            // constructor.
            string ReadVersion = AgentRegistry.ReadLocalMachineValue<string>(ProductVersionKeyName);
            if (!string.IsNullOrEmpty(ReadVersion))
            {
                this.Version = new Version(ReadVersion);
            }

            if (this.readRegistryOnly)
            {
                return;
            }

            if (this.Version == null)
            {
                this.Version = new Version(
                    FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion);
            }
        }

        /// <summary>
        /// Writes version.ToString(), the same format that ReadVersion parses back.
        /// </summary>
        public static void SetVersion(Version version)
        {
            AgentRegistry.WriteLocalMachineValue(ProductVersionKeyName, version.ToString());
        }

        public string AssetManagementPath => Path.Combine(this.ApplicationDataPath, "AssetManagement");

        public string ConfigurationPath => Path.Combine(this.ApplicationDataPath, "Configuration");

        public string DiagnosticsPath => Path.Combine(this.ApplicationDataPath, "Diagnostics");

        public string RegistrationPath => Path.Combine(this.ApplicationDataPath, "Registration");

        public string OfflineDataPath => Path.Combine(this.ApplicationDataPath, "OfflineData");

        public string UpdatesPath => Path.Combine(this.ApplicationDataPath, "Updates");

        /// <summary>
        /// Nested under the updates folder, so it moves whenever the data path changes.
        /// </summary>
        public string UpdatesWorkingPath => Path.Combine(this.UpdatesPath, "Temp");
    }
}
