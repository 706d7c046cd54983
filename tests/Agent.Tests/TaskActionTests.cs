/*
 * Runs the discovery and collection task actions against devices on loopback addresses and checks
 * the events they publish: start, progress, collected asset data, completion, cancellation and
 * errors. Run subscribes to the action's events before executing it, so every event is captured in
 * order. Configurations go in either as DataContract XML from ToXml or as the configuration object
 * itself. The last test checks that the reporting counter keeps only the last value reported,
 * while the WCF counter sums values for each instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using ElteLix.AssetManagement.Eventing;
using ElteLix.AssetManagement.Library.Eventing;
using ElteLix.AssetManagement.Library.TaskFramework;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Instrumentation;
using ElteLix.ManagedPrintServices.Client.Agent.Common.TaskActions;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.DeviceInformation;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration;
using Xunit;
using ConfiguredDevice = ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration.Device;
using PrinterStatus = ElteLix.AssetManagement.Collectors.AssetDataEnums.PrinterStatus;

namespace ElteLix.ManagedPrintServices.Client.Agent.Tests
{
    [Collection("Agent")]
    public class TaskActionTests
    {
        /// <summary>
        /// The tests read the list as soon as Execute returns; with no source passed in, a fresh,
        /// uncancelled one is used.
        /// </summary>
        private static List<PublishEventArgs> Run(IPublishEvent action, object configuration, CancellationTokenSource cancellation = null)
        {
            var events = new List<PublishEventArgs>();
            action.PublishEvent += (sender, e) => events.Add(e);
            ((ITaskActionExecutionHandler)action).Execute(configuration, cancellation ?? new CancellationTokenSource());
            return events;
        }

        private static string ToXml<T>(T configuration)
        {
            using (var writer = new StringWriter())
            using (var xml = System.Xml.XmlWriter.Create(writer))
            {
                // Flush pushes the buffered XML into the StringWriter before it is read.
                new DataContractSerializer(typeof(T)).WriteObject(xml, configuration);
                xml.Flush();
                return writer.ToString();
            }
        }

        [Fact]
        public void DiscoveryPublishesTheDevicesThatAnswerAndCollectsThem()
        {
            // The range covers four addresses, .9 to .12, of which only .10 and .11 answer.
            var configuration = new DiscoveryConfiguration { ScanRanges = new[] { "127.0.1.9-127.0.1.12" } };
            // Both communities are tried, and the second device is found with private.
            configuration.Settings.Snmp.Communities = new[] { "public", "private" };
            // Collection after discovery makes each answering device appear twice: once when
            // discovered and once when collected.
            configuration.Settings.RunCollectionAfterDiscovery = true;
            configuration.Settings.ProfileName = "MPSAgent Status";

            var events = Run(new DeviceDiscoveryTaskAction(), ToXml(configuration));

            Assert.Equal("OperationStarted", events.First().EventName);
            Assert.Equal("OperationCompleted", events.Last().EventName);
            // One progress event is published for each of the four addresses in the range.
            Assert.Equal(4, events.Count(e => e.EventName == "OperationProgress"));
            var devices = events.Where(e => e.EventName == "AssetDataCollected").Select(e => ((AssetDataCollectedEventArgs)e.EventArgs).AssetData.ToDevice()).ToList();
            // The first two entries come from discovery and the last two from the collection that
            // follows.
            Assert.Equal(new[] { "127.0.1.10", "127.0.1.11", "127.0.1.10", "127.0.1.11" }, devices.Select(d => d.IPAddress));
            Assert.Equal("private", devices[1].SnmpSettings.Community);
            // The first collected device reports idle with a single alert.
            Assert.Equal(PrinterStatus.Idle, devices[2].Status.PrinterStatus);
            Assert.Single(devices[2].Status.Alerts);
        }

        [Fact]
        public void CollectionReadsTheConfiguredDevices()
        {
            var configuration = new StatusConfiguration();
            configuration.Devices.Add(new ConfiguredDevice { Identifier = "A", DeviceChecksum = "c", IPAddress = "127.0.1.10" });
            configuration.Devices.Add(new ConfiguredDevice { Identifier = "B", DeviceChecksum = "d", IPAddress = "127.0.1.11" });

            // The generic action collects under the "Status" profile name it is given.
            var events = Run(new DeviceCollectionTaskAction<StatusConfiguration>("Status"), ToXml(configuration));

            // Of the two configured devices, only A yields collected data.
            var collected = events.Where(e => e.EventName == "AssetDataCollected").Select(e => ((AssetDataCollectedEventArgs)e.EventArgs).AssetData.ToDevice()).Single();
            Assert.Equal("A", collected.Identifier);
            Assert.Equal("Status", collected.CollectionProfile);
            // No meters are collected under this profile.
            Assert.Null(collected.Meters);
            Assert.Equal("OperationCompleted", events.Last().EventName);
        }

        [Fact]
        public void CancelledDiscoveryPublishesItsCancellation()
        {
            var cancellation = new CancellationTokenSource();
            // The source is cancelled before Execute, so no address is scanned.
            cancellation.Cancel();

            var events = Run(new DeviceDiscoveryTaskAction(), new DiscoveryConfiguration { ScanRanges = new[] { "127.0.1.10" } }, cancellation);

            // Only the start and the cancellation are published.
            Assert.Equal(new[] { "OperationStarted", "OperationCancelled" }, events.Select(e => e.EventName));
        }

        [Fact]
        public void UnknownProfileIsPublishedAsAnOperationError()
        {
            var configuration = new DiscoveryConfiguration { ScanRanges = new[] { "127.0.1.10" } };
            configuration.Settings.ProfileName = "No such profile";

            // The unknown profile yields one error event and nothing else, not even a start.
            var error = Assert.Single(Run(new DeviceDiscoveryTaskAction(), configuration));

            Assert.Equal("OperationError", error.EventName);
            var args = (OperationErrorEventArgs)error.EventArgs;
            // The error names SnmpAssetDiscovery as its source, and its message names the missing
            // profile.
            Assert.Equal("SnmpAssetDiscovery", args.Source);
            Assert.Contains("No such profile", args.Exception.Message);
        }

        [Fact]
        public void CountersKeepTheirValues()
        {
            var reporting = DeviceReportingPerformanceCounter.Instance;
            reporting.Report(DeviceReportingPerformanceCounter.DevicesSent, 7, "ignored");
            reporting.Report(DeviceReportingPerformanceCounter.DevicesSent, 5, null);
            // This counter keeps the last value reported, so it holds 5, not 12, and the instance
            // argument plays no part.
            Assert.Equal(5, reporting.GetCounterValue(DeviceReportingPerformanceCounter.DevicesSent));
            // An unknown counter name throws the base Exception type, which Assert.Throws matches
            // exactly.
            Assert.Throws<Exception>(() => reporting.Report("Other", 1, null));

            var wcf = WcfPerformanceCounter.Instance;
            // A fresh instance name starts this counter at zero.
            string instance = Guid.NewGuid().ToString();
            wcf.Report(WcfPerformanceCounter.BytesSent, 100, instance);
            wcf.Report(WcfPerformanceCounter.BytesSent, 20, instance);
            // This counter adds up per instance: 100 + 20 = 120, while any other instance stays at
            // 0.
            Assert.Equal(120, wcf.GetCounterValue(WcfPerformanceCounter.BytesSent, instance));
            Assert.Equal(0, wcf.GetCounterValue(WcfPerformanceCounter.BytesSent, "other"));
        }
    }
}
