/*
 * Tests the steps that turn collected printer data into devices and then filter and configure
 * them. These are mapping AssetData to Device, the duplicate and validity filter, reading task
 * configuration XML with defaults, and expanding discovery ranges into addresses. Unlike the other
 * classes it takes no AgentEnvironment and needs neither the server nor the registry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using ElteLix.AssetManagement.Asset;
using ElteLix.AssetManagement.Collectors.AssetDataEnums;
using ElteLix.AssetManagement.Library.Communications;
using ElteLix.AssetManagement.Snmp;
using ElteLix.ManagedPrintServices.Client.Agent.Common.DeviceProcessing;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.DeviceInformation;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration;
using Xunit;
using Device = ElteLix.ManagedPrintServices.Client.Agent.Contracts.DeviceInformation.Device;

namespace ElteLix.ManagedPrintServices.Client.Agent.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// The task action contracts use this namespace, which differs from the agent
        /// configuration's.
        /// </summary>
        private const string Ns = "http://schemas.evritro.com/ManagedPrintServices/Client/Agent/Contracts/TaskActionConfiguration";

        [Fact]
        public void CollectedAssetDataMapsToADevice()
        {
            // Alerts and supplies reach ToDevice as DataTables, one row for each item, under the
            // column names the mapping reads.
            var alerts = new DataTable();
            alerts.Columns.Add("SeverityLevel", typeof(int));
            alerts.Columns.Add("Group", typeof(int));
            alerts.Columns.Add("Code", typeof(int));
            alerts.Columns.Add("Description", typeof(string));
            // The padded description checks trimming. The second row is expected to be left out of
            // the device's alerts.
            alerts.Rows.Add(4, 8, 808, " Tray 2 empty ");
            alerts.Rows.Add(1, 5, 503, "Power up");
            var supplies = new DataTable();
            supplies.Columns.Add("ROW_IDENTIFIER", typeof(string));
            supplies.Columns.Add("Level", typeof(string));
            supplies.Rows.Add("284.6.1.3", "40");
            supplies.Rows.Add("none", "70");
            var guid = Guid.NewGuid();
            var data = new AssetData();
            data["Asset.IPAddress"] = IPAddress.Parse("127.0.1.10");
            data["Asset.Make"] = "Acme";
            data["Asset.ColorSupported"] = "true";
            data["Asset.Meters.LifeCount"] = "1200";
            // The Device has no member for this meter, and the single custom property asserted
            // below shows that it does not become one.
            data["Asset.Meters.Unmapped"] = "7";
            data["Asset.Status.PrinterStatus"] = "4";
            data["Asset.Status.ErrorState"] = 0x2000L;
            data["Asset.Status.Alerts.Alert"] = alerts;
            data["Asset.Supplies.Supply"] = supplies;
            data["Asset.SnmpSettings.Community"] = "public";
            data["Asset.SnmpSettings.Port"] = 161;
            // The protocol configuration name is the Guid in N form, without hyphens; the mapping
            // is expected to give it back in the default hyphenated form.
            data["Asset.SnmpSettings.ProtocolConfigurationName"] = guid.ToString("N");
            data["Asset.Custom.Floor"] = "3";
            // The expected collection profile is the part after the "MPSAgent " prefix.
            data["ProfileName"] = "MPSAgent Status";

            Device device = data.ToDevice();

            Assert.Equal("127.0.1.10", device.IPAddress);
            Assert.True(device.ColorSupported);
            Assert.Equal("Status", device.CollectionProfile);
            Assert.Equal(1200, device.Meters.LifeCount);
            // PrinterStatus arrives as the string "4" and ErrorState as a long, and both are
            // expected to be converted into their enums.
            Assert.Equal(PrinterStatus.Printing, device.Status.PrinterStatus);
            Assert.Equal(PrinterDetectedErrorState.LowToner, device.Status.ErrorState);
            var alert = Assert.Single(device.Status.Alerts);
            Assert.Equal(AlertCode.InputMediaSupplyEmpty, alert.Code);
            Assert.Equal("Tray 2 empty", alert.Description);
            Assert.Equal(new[] { 3, 2 }, device.Supplies.Select(s => s.Index));
            Assert.Equal(40, device.Supplies[0].Level);
            Assert.Equal(guid.ToString(), device.SnmpSettings.ConfigurationGuid);
            Assert.Equal(161, device.SnmpSettings.Port);
            // Only the Asset.Custom key becomes a custom property, with its value's .NET type
            // recorded by full name.
            var custom = Assert.Single(device.CustomProperties);
            Assert.Equal("Asset.Custom.Floor", custom.Name);
            Assert.Equal(typeof(string).FullName, custom.Type);

            var empty = new Alert { Code = AlertCode.InputMediaSupplyEmpty };
            // Alerts compares element by element, so two lists holding the same distinct members
            // with different duplicates are not equal.
            Assert.False(new Alerts { empty, empty }.Equals(new Alerts { empty, alert }));
            // Status equality ignores the case of DisplayText, so the set keeps only one of the
            // two.
            Assert.Single(new HashSet<Status> { new Status { DisplayText = "Ready" }, new Status { DisplayText = "READY" } });
        }

        [Fact]
        public void AcceptanceFilterGivesItsReasons()
        {
            // The filter remembers what it has accepted, so each later device is checked against
            // the earlier ones.
            var filter = new DeviceAcceptanceFilter();
            var good = new Device { IPAddress = "127.0.1.10", MacAddress = "00:11", Model = "Laser", Identifier = "A" };
            Assert.True(filter.AcceptDevice(good));
            Assert.Null(good.FilteredReason);

            // Make stands in for Model here, so no MissingModelDetails flag is expected. The
            // repeated identifier, IP address and MAC address each add their own flag.
            var copy = new Device { IPAddress = "127.0.1.10", MacAddress = "00:11", Make = "Acme", Identifier = "A" };
            Assert.False(filter.AcceptDevice(copy));
            Assert.Equal(DeviceFilteredReason.DuplicateIdentifier | DeviceFilteredReason.DuplicateIPAddress | DeviceFilteredReason.DuplicateMacAddress, copy.FilteredReason);

            // All reasons are reported together as flags: an unparsable IP address, no MAC
            // address, and neither make nor model.
            var bare = new Device { IPAddress = "no address" };
            Assert.False(filter.AcceptDevice(bare));
            Assert.Equal(DeviceFilteredReason.InvalidIPAddress | DeviceFilteredReason.InvalidMacAddress | DeviceFilteredReason.MissingModelDetails, bare.FilteredReason);

            // CollectionStarted clears what the filter remembers, so the first device is accepted
            // again.
            filter.CollectionStarted();
            Assert.True(filter.AcceptDevice(new Device { IPAddress = "127.0.1.10", MacAddress = "00:11", Model = "Laser", Identifier = "A" }));
        }

        [Fact]
        public void DeserializedConfigurationKeepsDefaultsAndDropsDuplicateDevices()
        {
            // The second device repeats identifier A and is expected to be dropped, while the
            // first is kept; only the first carries SNMP settings.
            string xml = $@"<StatusConfiguration xmlns=""{Ns}"">
  <Devices>
    <Device><DeviceChecksum>c1</DeviceChecksum><Hostname>printer-a</Hostname><IPAddress>127.0.1.10</IPAddress><Identifier>A</Identifier>
      <SnmpSettings><Community>private</Community><Port>1161</Port></SnmpSettings></Device>
    <Device><DeviceChecksum>c2</DeviceChecksum><IPAddress>127.0.1.11</IPAddress><Identifier>A</Identifier></Device>
    <Device><DeviceChecksum>c3</DeviceChecksum><IPAddress>127.0.1.12</IPAddress><Identifier>C</Identifier></Device>
  </Devices>
</StatusConfiguration>";
            var configuration = BaseContract.FromXml<StatusConfiguration>(xml);
            // A web timeout of 70000 is kept as written, unlike the out-of-range SNMP port in the
            // discovery test below.
            var walk = BaseContract.FromXml<RemoteDeviceWalkConfiguration>($@"<RemoteDeviceWalkConfiguration xmlns=""{Ns}""><Web><Timeout>70000</Timeout></Web></RemoteDeviceWalkConfiguration>");
            Assert.Equal(70000, walk.Web.Timeout);

            // Settings absent from the XML keep their defaults.
            Assert.Equal(100, configuration.Settings.ResultPosting.BatchSize);
            Assert.Equal("public", configuration.Settings.Snmp.DefaultCommunity);
            Assert.True(configuration.Settings.Collection.ConcurrencyLimit > 0);
            Assert.Equal(new[] { "A", "C" }, configuration.Devices.Select(d => d.Identifier));

            var first = configuration.Devices[0];
            // The device's SNMP settings set its port and community, and also the community of its
            // address's default SNMP protocol configuration.
            Assert.Equal(1161, first.Port);
            Assert.Equal("private", first.Community);
            Assert.Equal("private", first.SnmpAddress.DefaultSnmpProtocolConfiguration.Community);
            Assert.Equal("A", first.Data["Asset.Identifier"]);
            var third = configuration.Devices[1];
            // The device without SNMP settings gets port 161 and community public.
            Assert.Equal(161, third.Port);
            Assert.Equal("public", third.Community);
            Assert.Equal(IPAddress.Parse("127.0.1.12"), ((IAssetAddressing)third).IPAddress);
        }

        [Fact]
        public void DiscoveryScansItsRangesWithDistinctCommunities()
        {
            // A hyphenated range is expanded inclusively from end to end and a single address
            // stands alone, which gives four addresses in order.
            var discovery = new DiscoveryConfiguration { ScanRanges = new[] { "127.0.1.9-127.0.1.11", "127.0.1.20" } };
            // The empty community and the repeated public are expected to be dropped, and
            // first-seen order is kept.
            discovery.Settings.Snmp.Communities = new[] { "public", "", "private", "public" };
            // 70000 is above the largest port, 65535, so every address is expected to use 161
            // instead.
            discovery.Settings.Snmp.DefaultPort = 70000;

            var addresses = discovery.Select(asset => ((IAssetAddressing)asset).GetAddress<ISnmpAssetAddress>()).ToList();
            Assert.Equal(new[] { "127.0.1.9", "127.0.1.10", "127.0.1.11", "127.0.1.20" }, addresses.Select(a => a.IPAddress.ToString()));
            Assert.All(addresses, a => Assert.Equal(161, a.Port));
            Assert.Equal(new[] { "public", "private" }, discovery.Settings.Snmp.ProtocolConfigurations.Select(c => c.Name));
            Assert.NotNull(discovery.Settings.Snmp.GetSnmpProtocolConfigurationByName("private"));
            // A community that is not configured gives null rather than throwing.
            Assert.Null(discovery.Settings.Snmp.GetSnmpProtocolConfigurationByName("other"));
        }
    }
}
