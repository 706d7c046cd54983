/*
 * Tests loading, saving and validating the agent configuration against the shared
 * AgentEnvironment. Each test that writes or moves the configuration file restores the
 * environment's default file and reloads it in a finally block. This matters because
 * AgentConfiguration.Instance is static and the other classes in the "Agent" collection read it
 * afterwards.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.Linq;
using ElteLix.ManagedPrintServices.Client.Agent.Common.AgentConfiguration;
using Xunit;

namespace ElteLix.ManagedPrintServices.Client.Agent.Tests
{
    [Collection("Agent")]
    public class ConfigurationTests
    {
        private readonly AgentEnvironment environment;

        public ConfigurationTests(AgentEnvironment environment)
        {
            this.environment = environment;
        }

        [Fact]
        public void LoadsSectionsAndSavesThemBack()
        {
            try
            {
                var configuration = AgentConfiguration.Instance;
                // Loading appends /ManagedPrintServices/MetersAndAlerts to the configured base
                // url.
                Assert.Equal(this.environment.ServerUrl + "/ManagedPrintServices/MetersAndAlerts", configuration.Communication.ServerUrl);
                Assert.False(configuration.Communication.EnforceCertificateValidation);
                Assert.Equal(TimeSpan.FromMinutes(5), configuration.AgentService.ProcessCollectedDataInterval);
                Assert.Equal(ServiceUpdateType.Download, configuration.AgentService.UpdateType);
                Assert.True(configuration.Logging.IncludeVerbose);

                // Flush writes the proxy values into the configuration object, and
                // SaveConfiguration then writes that object to disk; the reload below reads them
                // back.
                var proxy = new ProxySetting(configuration) { HasProxy = true, ProxyServer = "fe80::1", ProxyPort = 3128, HasProxyAuthentication = true, ProxyUsername = "user", ProxyPassword = "secret" };
                proxy.Flush();
                configuration.SaveConfiguration();

                var reloaded = AgentConfiguration.Instance.Communication.Proxy;
                // HasProxy with a server set is expected to come back as the Custom proxy type.
                Assert.Equal(ProxyType.Custom, reloaded.ProxyType);
                Assert.Equal(3128, reloaded.ServerPort);
                Assert.Equal("user", reloaded.Authentication.Username);
                Assert.Equal("secret", reloaded.Authentication.Password);
                // The password must come back as given, yet never appear as plain text in the
                // saved file.
                Assert.DoesNotContain("secret", File.ReadAllText(Path.Combine(this.environment.DataPath, "Configuration", "AgentConfiguration.xml")));

                reloaded.ConfigureCustomWebProxy();
                Assert.Equal(new Uri("http://[fe80::1]:3128/"), ((WebProxy)WebRequest.DefaultWebProxy).Address);
            }
            finally
            {
                AgentEnvironment.WriteConfiguration(this.environment.DataPath, AgentEnvironment.Configuration(this.environment.ServerUrl, "128"));
                AgentConfiguration.LoadConfiguration();
            }
        }

        [Fact]
        public void InvalidSectionsAreReportedTogetherAndFallBackToDefaults()
        {
            // Five faults are planted at once: a non-https url, a log size of -5, a 3-day cache
            // clean-up interval, an unknown update type, and a custom proxy with neither a server
            // address nor an authentication section.
            var root = AgentEnvironment.Configuration("http://plain.example", "-5");
            root.Element(AgentEnvironment.Ns + "AgentService").Element(AgentEnvironment.Ns + "DeviceStatusCacheCleanUpInterval").Value = "3.00:00:00";
            root.Element(AgentEnvironment.Ns + "AgentService").Element(AgentEnvironment.Ns + "UpdateType").Value = "sometimes";
            root.Element(AgentEnvironment.Ns + "Communication").Element(AgentEnvironment.Ns + "Proxy").Element(AgentEnvironment.Ns + "Type").Value = "Custom";
            root.Element(AgentEnvironment.Ns + "Communication").Element(AgentEnvironment.Ns + "Proxy").Element(AgentEnvironment.Ns + "Authentication").Remove();
            AgentEnvironment.WriteConfiguration(this.environment.DataPath, root);
            try
            {
                // All the faults are expected in one exception message, not only the first.
                var error = Assert.Throws<InvalidOperationException>(() => AgentConfiguration.LoadConfiguration());
                Assert.Contains("'UpdateType'", error.Message);
                Assert.Contains("https", error.Message);
                Assert.Contains("Proxy Server Address cannot be blank", error.Message);
                Assert.Contains("'1024MB' (-5)", error.Message);
                Assert.Contains("'Username'", error.Message);

                // Instance is expected to be set even after the load threw. It holds defaults for
                // the invalid values: an empty url, 24 hours, Auto and 128 MB.
                var configuration = AgentConfiguration.Instance;
                Assert.Equal(string.Empty, configuration.Communication.ServerUrl);
                Assert.Equal(TimeSpan.FromHours(24), configuration.AgentService.DeviceStatusCacheCleanUpInterval);
                Assert.Equal(ServiceUpdateType.Auto, configuration.AgentService.UpdateType);
                Assert.Equal(128, configuration.Logging.MaxLogFileSizeInMb);
            }
            finally
            {
                AgentEnvironment.WriteConfiguration(this.environment.DataPath, AgentEnvironment.Configuration(this.environment.ServerUrl, "128"));
                AgentConfiguration.LoadConfiguration();
            }
        }

        [Fact]
        public void MissingFileIsReported()
        {
            string file = Path.Combine(this.environment.DataPath, "Configuration", "AgentConfiguration.xml");
            // Moving the file away rather than deleting it lets the finally block put the same
            // file back.
            File.Move(file, file + ".away");
            try
            {
                var error = Assert.Throws<InvalidOperationException>(() => AgentConfiguration.LoadConfiguration());
                // The message has to name the full path so that the missing file can be found.
                Assert.Contains(file, error.Message);
            }
            finally
            {
                File.Move(file + ".away", file);
                AgentConfiguration.LoadConfiguration();
            }
        }

        [Fact]
        public void UriSafeHostBracketsAddressesWithColons()
        {
            // Surrounding spaces are trimmed and an address already in brackets is kept as it is.
            // A host without colons is unchanged, and an empty one gives null.
            Assert.Equal("[::1]", ProxyConfiguration.GetUriSafeHost(" [::1] "));
            Assert.Equal("proxy.local", ProxyConfiguration.GetUriSafeHost("proxy.local"));
            Assert.Null(ProxyConfiguration.GetUriSafeHost(""));
        }
    }
}
