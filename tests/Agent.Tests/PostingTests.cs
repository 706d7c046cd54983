using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElteLix.AssetManagement.Library.Communications;
using ElteLix.ManagedPrintServices.Client.Agent.Common.AgentConfiguration;
using ElteLix.ManagedPrintServices.Client.Agent.Common.DeviceProcessing;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Instrumentation;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Integration;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.DeviceInformation;
using Microsoft.Win32;
using Xunit;

namespace ElteLix.ManagedPrintServices.Client.Agent.Tests
{
    [Collection("Agent")]
    public class PostingTests
    {
        private readonly AgentEnvironment environment;

        public PostingTests(AgentEnvironment environment)
        {
            this.environment = environment;
        }

        /// <summary>
        /// Uses the credentials the environment preloaded into the server, which checks them as
        /// basic authentication on the device endpoints.
        /// </summary>
        private static ChannelManager<IMetersAndAlertsService> Channel(string agentsUrl) =>
            new ChannelManager<IMetersAndAlertsService>(agentsUrl, false, AgentEnvironment.Username, AgentEnvironment.Password, false);

        private static List<Device> Devices(int count, int firstOctet) =>
            Enumerable.Range(0, count).Select(i => new Device { ReadTime = DateTime.Now, IPAddress = $"127.{firstOctet}.{i / 250}.{i % 250 + 1}", MacAddress = "00:00:00:00:00:" + i, Make = "Acme" }).ToList();

        [Fact]
        public void DevicesPostInBatches()
        {
            var channel = Channel(AgentConfiguration.Instance.Communication.ServerAgentsUrl);
            int before = channel.GetChannel().GetDevices(AgentEnvironment.AgentGuid).Length;
            // A batch size of 100 splits the 250 devices into batches of 100, 100 and 50.
            var poster = new DeviceBatchPoster("Tests", 100, AgentEnvironment.AgentGuid, channel);

            // An empty result means no device is left over for a later retry.
            Assert.Empty(poster.PostDevices(Devices(250, 2)));

            var kept = channel.GetChannel().GetDevices(AgentEnvironment.AgentGuid);
            Assert.Equal(before + 250, kept.Length);
            Assert.Contains(kept, device => device.IPAddress == "127.2.0.250");
            // The counter is expected to hold 50, the size of the last batch.
            Assert.Equal(50, DeviceReportingPerformanceCounter.Instance.GetCounterValue(DeviceReportingPerformanceCounter.DevicesSent));
        }

        [Fact]
        public void RejectedBatchIsDumpedAndUnreachableServerRequeues()
        {
            var devices = Devices(3, 3);
            // The server rejects a whole batch when any device lacks MacAddress. With batches of
            // two, the first batch of devices 0 and 1 is refused with status 400 and device 2 goes
            // through.
            devices[1].MacAddress = null;
            var poster = new DeviceBatchPoster("Rejected", 2, AgentEnvironment.AgentGuid, Channel(AgentConfiguration.Instance.Communication.ServerAgentsUrl)) { DumpRejectedData = true };

            // Rejected devices are not handed back for requeueing, so the result is empty while
            // errors holds the single 400 failure.
            Assert.Empty(poster.PostDevices(devices, out List<string> errors));
            Assert.Contains("400", Assert.Single(errors));
            string dump = Directory.GetFiles(AgentConfiguration.Instance.Product.DiagnosticsPath, "PostingDevicesRejected_Rejected_*.txt").Single();
            // With DumpRejectedData set, the two devices of the rejected batch are written to a
            // dump file in the diagnostics folder.
            Assert.Equal(2, ElteLix.ManagedPrintServices.Client.Agent.Common.Utility.GetDevicesFromFile(dump).Count);

            // Nothing listens on port 1, so posting fails and all three devices come back for a
            // later attempt.
            var unreachable = new DeviceBatchPoster("Unreachable", AgentEnvironment.AgentGuid, Channel("https://127.0.0.1:1/ManagedPrintServices/MetersAndAlerts/Agents"));
            Assert.Equal(3, unreachable.PostDevices(Devices(3, 4)).Count);
        }

        [Fact]
        public void MfpClientGetsRegistrationAndConfigurationOnce()
        {
            const string probe = @"SOFTWARE\ElteLix\Sentry Print Service";
            string mfpData = Path.Combine(this.environment.DataPath, "Mfp");
            // These registry values make MfpClientIntegration see an installed MFP client, with
            // its install path, data path and version.
            using (var key = Registry.LocalMachine.CreateSubKey(probe))
            {
                key.SetValue("InstallPath", Path.Combine(this.environment.DataPath, "MfpInstall"));
                key.SetValue("ApplicationDataPath", mfpData);
                key.SetValue("ProductVersion", "2.1.0.0");
            }

            try
            {
                var registration = RegistrationTests.LoadRegistration();
                registration.AcquireCustomerKeysWhenMissing();
                var mfp = new MfpClientIntegration();
                Assert.True(mfp.IsMfpClientInstalled);
                Assert.Equal("2.1.0.0", mfp.Version);

                mfp.PushToMfpServiceIfInstalled(registration, AgentConfiguration.Instance.Communication, out bool changed);
                // The first push writes the settings, including the customer key, and reports a
                // change; the second push of unchanged data reports none.
                Assert.True(changed);
                Assert.True(mfp.MfpClientGotCustomerKey);
                string communication = File.ReadAllText(Path.Combine(mfpData, "Configuration", "Communication.json"));
                Assert.Contains("\"Agents\"", communication);
                Assert.Contains("\"Enabled\":false", communication);

                mfp.PushToMfpServiceIfInstalled(registration, AgentConfiguration.Instance.Communication, out changed);
                Assert.False(changed);
            }
            finally
            {
                // Removing the key keeps other tests from seeing an MFP client.
                Registry.LocalMachine.DeleteSubKeyTree(probe, false);
            }
        }
    }
}
