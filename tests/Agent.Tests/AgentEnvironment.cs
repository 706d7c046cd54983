using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using ElteLix.ManagedPrintServices.Client.Agent.Common.AgentConfiguration;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Logging;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace ElteLix.ManagedPrintServices.Client.Agent.Tests
{
    /// <summary>
    /// Starts the stand-in management server on a free loopback port, points the product's data
    /// path (registry) at a temporary folder, writes an agent configuration for that server there
    /// and loads it, as the agent service does at its start.
    /// </summary>
    public sealed class AgentEnvironment : IDisposable
    {
        public const string ProductKey = @"SOFTWARE\ElteLix\Managed Print Services Agent";
        public static readonly XNamespace Ns = "http://schemas.vendor.example/ManagedPrintServices/Client/Agent/Configuration";

        /// <summary>
        /// These credentials reach the server with --agent at its start, so it knows this agent
        /// without a registration. Tests use Username and Password for basic authentication against
        /// it. CustomerId must be a valid Guid because the server parses it to derive the site
        /// password.
        /// </summary>
        public const string AgentGuid = "3f2504e0-4f89-41d3-9a0c-0305e82c3301";
        public const string Username = "agent-user";
        public const string Password = "agent-password";
        public const string CustomerId = "6b29fc40-ca47-1067-b31d-00dd010662da";

        private readonly Process server;

        public AgentEnvironment()
        {
            // The server starts first so that its port is known before the configuration that
            // names it is written.
            this.server = StartServer(out int port);
            this.ServerUrl = "https://127.0.0.1:" + port;
            this.DataPath = Path.Combine(Path.GetTempPath(), "agent-tests-" + Guid.NewGuid().ToString("N"));
            // Writing under HKEY_LOCAL_MACHINE needs administrative rights on Windows, so the
            // tests must run elevated. The value is set before the configuration is loaded, so the
            // load reads the file written below in DataPath.
            using (var key = Registry.LocalMachine.CreateSubKey(ProductKey))
            {
                key.SetValue("ApplicationDataPath", this.DataPath);
            }

            // 128 is a valid log size; tests that write other values rewrite this same default
            // afterwards.
            WriteConfiguration(this.DataPath, Configuration(this.ServerUrl, "128"));
            AgentConfiguration.LoadConfiguration();
            // The asset management folder comes from the loaded configuration, so this must follow
            // LoadConfiguration. File.Copy would throw if the file already existed, which the
            // fresh Guid-named folder rules out.
            Directory.CreateDirectory(AgentConfiguration.Instance.Product.AssetManagementPath);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimulatedDevices.xml"), Path.Combine(AgentConfiguration.Instance.Product.AssetManagementPath, "SimulatedDevices.xml"));
            Logger.InitializeDefaultLoggingWithAssetManagement("AgentTests");
        }

        public string DataPath { get; }

        public string ServerUrl { get; }

        private static Process StartServer(out int port)
        {
            // Binding to port 0 lets the operating system pick a free port, and the listener is
            // stopped at once so the server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder to the folder holding Agent.slnx, the root
            // under which the server's build output lies.
            while (!File.Exists(Path.Combine(root, "Agent.slnx")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }

            // Takes the first MpsServer.dll found under any build configuration or target folder;
            // First throws if the server was not built.
            string serverDll = Directory.GetFiles(Path.Combine(root, "stubs", "MpsServer", "bin"), "MpsServer.dll", SearchOption.AllDirectories).First();
            // The --code argument makes ABCDE-12345 a registration code for customer Acme, and
            // --agent preloads this class's agent with its credentials and customer id.
            var server = Process.Start(new ProcessStartInfo("dotnet", $"\"{serverDll}\" --port {port} --code ABCDE-12345=Acme --agent {AgentGuid}:{Username}:{Password}:{CustomerId}:Acme")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Standard output is redirected and read asynchronously with an empty handler so the
            // server's per-request log lines are drained; an unread pipe could fill up and stall
            // the server.
            server.OutputDataReceived += (sender, e) => { };
            server.BeginOutputReadLine();
            // Polls every 200 ms for up to 30 seconds. A successful TCP connection means the
            // server is listening, and the probe connection is closed at once.
            for (var waited = Stopwatch.StartNew(); waited.Elapsed < TimeSpan.FromSeconds(30); Thread.Sleep(200))
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return server;
                    }
                }
                catch (SocketException)
                {
                }
            }

            throw new InvalidOperationException("The stand-in server did not start.");
        }

        /// <summary>
        /// The log size is a string so tests can write invalid values such as "-5". Certificate
        /// validation is off because the server presents a self-signed certificate, and the proxy
        /// section is left empty with type None.
        /// </summary>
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

        /// <summary>
        /// Creates the Configuration subfolder when it is missing and overwrites
        /// AgentConfiguration.xml there. It does not reload, so callers follow it with
        /// AgentConfiguration.LoadConfiguration.
        /// </summary>
        public static void WriteConfiguration(string dataPath, XElement configuration)
        {
            Directory.CreateDirectory(Path.Combine(dataPath, "Configuration"));
            configuration.Save(Path.Combine(dataPath, "Configuration", "AgentConfiguration.xml"));
        }

        public void Dispose()
        {
            // Passing false lets the deletion pass silently when the key is already gone.
            this.server.Kill();
            Registry.LocalMachine.DeleteSubKeyTree(ProductKey, false);
        }
    }

    /// <summary>
    /// xUnit creates one AgentEnvironment for all classes marked [Collection("Agent")] and passes
    /// it to their constructors. It disposes it after their last test and runs those tests one
    /// after another, which they rely on because they share static configuration and server state.
    /// </summary>
    [CollectionDefinition("Agent")]
    public sealed class AgentCollection : ICollectionFixture<AgentEnvironment>
    {
    }
}
