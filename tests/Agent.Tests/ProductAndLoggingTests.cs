/*
 * Checks how product settings find their paths and version in the local-machine registry, falling
 * back to the shared or per-user application-data folders, and how the static logger writes,
 * refuses a second initialization and rotates its files. Tests that edit registry values restore
 * the data path in finally blocks, so the other tests in the "Agent" collection keep seeing the
 * environment's folder. Logging can be initialized only once per application domain. Tests that
 * need a different logging setup therefore run in a throwaway domain and receive their arguments
 * through domain data.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ElteLix.ManagedPrintServices.Client.Agent.Common;
using ElteLix.ManagedPrintServices.Client.Agent.Common.AgentConfiguration;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Logging;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Utilities;
using Microsoft.Win32;
using Xunit;

namespace ElteLix.ManagedPrintServices.Client.Agent.Tests
{
    [Collection("Agent")]
    public class ProductAndLoggingTests
    {
        private readonly AgentEnvironment environment;

        public ProductAndLoggingTests(AgentEnvironment environment)
        {
            this.environment = environment;
        }

        [Fact]
        public void ProductPathsComeFromTheRegistryThenTheDefault()
        {
            var product = new ProductSettings();
            // With the environment's registry values in place, the application data path is the
            // environment's folder and diagnostics sit in a "Diagnostics" subfolder of it.
            Assert.Equal(this.environment.DataPath, product.ApplicationDataPath);
            Assert.Equal(Path.Combine(this.environment.DataPath, "Diagnostics"), product.DiagnosticsPath);
            Assert.Equal(new Version(1, 0, 0, 0), product.Version);
            Assert.Equal("MPS Agent Service", BrandingHelper.GetBrandedName("Service"));

            // SetVersion changes what every later ProductSettings reports, so the fresh instance
            // on the next line sees 2.3.4.5.
            ProductSettings.SetVersion(new Version(2, 3, 4, 5));
            Assert.Equal(new Version(2, 3, 4, 5), new ProductSettings().Version);

            using (var key = Registry.LocalMachine.OpenSubKey(AgentEnvironment.ProductKey, true))
            {
                // Removing both values forces the fallbacks checked below; the key is opened
                // writable because DeleteValue needs write access.
                key.DeleteValue("ProductVersion");
                key.DeleteValue("ApplicationDataPath");
            }

            try
            {
                // Constructed with true, the settings report no path when the registry value is
                // missing, while the parameterless constructor falls back to the shared
                // application-data folder.
                Assert.Null(new ProductSettings(true).ApplicationDataPath);
                string expected = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ElteLix", "Managed Print Services Agent");
                Assert.Equal(expected, new ProductSettings().ApplicationDataPath);
            }
            finally
            {
                // Only the data path is written back, so the tests that follow find their folder
                // again.
                AgentRegistry.WriteLocalMachineValue("ApplicationDataPath", this.environment.DataPath);
            }
        }

        [Fact]
        public void UnwritableDiagnosticsPathMovesToTheUserFolder()
        {
            string blocked = Path.Combine(this.environment.DataPath, "blocked");
            Directory.CreateDirectory(blocked);
            // A plain file named Diagnostics stands where the diagnostics folder belongs, so that
            // folder cannot be created under this path.
            File.WriteAllText(Path.Combine(blocked, "Diagnostics"), "a file where the folder should be");
            AgentRegistry.WriteLocalMachineValue("ApplicationDataPath", blocked);
            try
            {
                var product = new ProductSettings();
                // When the settings find the diagnostics folder unusable, they switch the
                // application data path to the per-user roaming application-data folder.
                product.ChooseWriteableDiagnosticsPath();
                Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ElteLix", "Managed Print Services Agent"), product.ApplicationDataPath);
            }
            finally
            {
                AgentRegistry.WriteLocalMachineValue("ApplicationDataPath", this.environment.DataPath);
            }
        }

        [Fact]
        public void DefaultLoggingWritesTheDiagnosticsLogAndCannotBeReinitialized()
        {
            Logger.Log("marker {0}", 42);
            // Default logging in this domain has already set up exactly one file logger; Single
            // fails if there are none or several.
            var fileLogger = Logger.GetLoggers().OfType<FileLogger>().Single();
            Assert.Equal(Path.Combine(this.environment.DataPath, "Diagnostics", "AgentTests.log"), fileLogger.LogFilename);
            // 128 × 1024 × 1024 is 134,217,728 bytes.
            Assert.Equal(128L * 1024 * 1024, fileLogger.MaxLogSizeInBytes);
            // The file is read through ReadShared because the logger still holds it open.
            Assert.Contains("marker 42", ReadShared(fileLogger.LogFilename));
            // Logging is already initialized in this domain, so a second initialization is
            // refused.
            Assert.Throws<InvalidOperationException>(() => Logger.InitializeUpdaterLogging("Updater", Path.Combine(this.environment.DataPath, "Updates")));
        }

        [Fact]
        public void UpdaterLoggingWritesToItsOwnFolder()
        {
            string folder = Path.Combine(this.environment.DataPath, "Updates");
            // A fresh domain is needed because here the updater setup would hit the same refusal
            // as above.
            InItsOwnDomain(LogAsTheUpdater, folder);
            Assert.Contains("updating", ReadShared(Path.Combine(folder, "Updater.log")));
        }

        [Fact]
        public void DefaultLoggingWithoutTheConfigurationFallsBackToTrace()
        {
            InItsOwnDomain(LogWithoutTheConfiguration);
        }

        /// <summary>
        /// Runs the callback in a new application domain, where logging is not yet initialized.
        /// </summary>
        private static void InItsOwnDomain(CrossAppDomainDelegate callback, string folder = null)
        {
            // Copying the current setup information lets the new domain load the same assemblies
            // and configuration as the test domain.
            var domain = AppDomain.CreateDomain("Logging", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // DoCallBack takes a parameterless delegate, so the folder travels as domain data
                // and the callback reads it back with GetData.
                domain.SetData("folder", folder);
                domain.DoCallBack(callback);
            }
            finally
            {
                // Unloading in finally discards the domain's logging state even when an assertion
                // inside the callback fails, and that failure still reaches the test.
                AppDomain.Unload(domain);
            }
        }

        private static void LogWithoutTheConfiguration()
        {
            Logger.InitializeDefaultLogging("Unconfigured");
            // Default initialization in a domain of its own ends with a single logger, and that
            // logger is a TraceLogger.
            Assert.IsType<TraceLogger>(Assert.Single(Logger.GetLoggers()));
        }

        private static void LogAsTheUpdater()
        {
            // The log file takes its name from the first argument, so it is written as Updater.log
            // in the folder passed in.
            Logger.InitializeUpdaterLogging("Updater", (string)AppDomain.CurrentDomain.GetData("folder"));
            Logger.Log("updating");
        }

        private static string ReadShared(string path)
        {
            // FileShare.ReadWrite lets the file be opened while a logger still has it open for
            // writing.
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void FileLogPastItsSizeRotatesIntoZipArchives()
        {
            string folder = Path.Combine(this.environment.DataPath, "rotation");
            // Forty lines of about forty-five characters each come to well over 512 bytes, so this
            // log grows past its size.
            using (var logger = new FileLogger("Rotating", folder, false, true, 512))
            {
                Assert.Empty(logger.GetArchivedFiles());
                for (int i = 0; i < 40; i++)
                {
                    logger.Log("line {0} of a log that grows past its size", i);
                }

                // Rotation is forced here, so at least one archive exists before the assertions.
                logger.RotateNow();
                var archives = logger.GetArchivedFiles(100).ToList();
                Assert.NotEmpty(archives);
                Assert.All(archives, archive => Assert.EndsWith(".zip", archive));
                using (var zip = Ionic.Zip.ZipFile.Read(archives.First()))
                {
                    // Each archive holds exactly one entry.
                    Assert.Single(zip.Entries);
                }
            }

            // A log that cannot be moved into its archive folder is kept, not truncated.
            File.WriteAllText(Path.Combine(folder, "BlockedLogArchive"), "a file where the archive folder should be");
            // This logger grows the same way, but a file takes the place of its archive folder, so
            // the log cannot be moved away.
            using (var logger = new FileLogger("Blocked", folder, false, true, 512))
            {
                for (int i = 0; i < 40; i++)
                {
                    logger.Log("line {0} of a log that grows past its size", i);
                }
            }

            // The first line is still there, so the oversized log was kept rather than emptied.
            Assert.Contains("line 0 of", File.ReadAllText(Path.Combine(folder, "Blocked.log")));
        }
    }
}
