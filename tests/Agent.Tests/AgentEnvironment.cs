using System;
using System.IO;
using System.Xml.Linq;
using ElteLix.ManagedPrintServices.Client.Agent.Common.AgentConfiguration;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Logging;
using Microsoft.Win32;
using Xunit;

namespace ElteLix.ManagedPrintServices.Client.Agent.Tests
{
    /// <summary>
    /// Points the product's data path (registry) at a temporary folder, writes an agent
    /// configuration there and loads it, as the agent service does at its start.
    /// </summary>
    public sealed class AgentEnvironment : IDisposable
    {
        public const string ProductKey = @"SOFTWARE\ElteLix\Managed Print Services Agent";
        public static readonly XNamespace Ns = "http://schemas.vendor.example/ManagedPrintServices/Client/Agent/Configuration";

        public AgentEnvironment()
        {
            this.DataPath = Path.Combine(Path.GetTempPath(), "agent-tests-" + Guid.NewGuid().ToString("N"));
            using (var key = Registry.LocalMachine.CreateSubKey(ProductKey))
            {
                key.SetValue("ApplicationDataPath", this.DataPath);
            }

            WriteConfiguration(this.DataPath, Configuration("https://127.0.0.1:1", "128"));
            AgentConfiguration.LoadConfiguration();
            Directory.CreateDirectory(AgentConfiguration.Instance.Product.AssetManagementPath);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimulatedDevices.xml"), Path.Combine(AgentConfiguration.Instance.Product.AssetManagementPath, "SimulatedDevices.xml"));
            Logger.InitializeDefaultLoggingWithAssetManagement("AgentTests");
        }

        public string DataPath { get; }

        public static XElement Configuration(string serverUrl, string maxLogFileSizeInMb) =>
            new XElement(Ns + "AgentConfiguration",
                new XElement(Ns + "Communication",
                    new XElement(Ns + "ServerUrl", serverUrl),
                    new XElement(Ns + "EnforceCertificateValidation", "false"),
                    new XElement(Ns + "Proxy",
                        new XElement(Ns + "Type", "None"),
                        new XElement(Ns + "ServerAddress", ""),
                        new XElement(Ns + "ServerPort", ""),
                        new XElement(Ns + "Authentication", new XElement(Ns + "Username", ""), new XElement(Ns + "Password", "")))),
                new XElement(Ns + "AgentService",
                    new XElement(Ns + "DumpCollectedData", "true"),
                    new XElement(Ns + "ProcessCollectedDataInterval", "00:05:00"),
                    new XElement(Ns + "DeviceStatusCacheExpireInterval", "1.00:00:00"),
                    new XElement(Ns + "DeviceStatusCacheCleanUpInterval", "1.00:00:00"),
                    new XElement(Ns + "UpdateType", "Download")),
                new XElement(Ns + "Logging",
                    new XElement(Ns + "UseTraceLog", "false"),
                    new XElement(Ns + "UseFileLog", "true"),
                    new XElement(Ns + "IncludeVerbose", "true"),
                    new XElement(Ns + "MaxLogFileSizeInMb", maxLogFileSizeInMb)));

        public static void WriteConfiguration(string dataPath, XElement configuration)
        {
            Directory.CreateDirectory(Path.Combine(dataPath, "Configuration"));
            configuration.Save(Path.Combine(dataPath, "Configuration", "AgentConfiguration.xml"));
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(ProductKey, false);
        }
    }

    [CollectionDefinition("Agent")]
    public sealed class AgentCollection : ICollectionFixture<AgentEnvironment>
    {
    }
}
