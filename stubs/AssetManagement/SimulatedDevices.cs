// Stand-in for the printers on the network: devices are not rebuilt. Discovery and collection
// read the file SimulatedDevices.xml in AssetManagementConfiguration.ApplicationDataDirectory
// instead of sending SNMP requests. The file lists the collector profiles by name, each with the
// data keys it reads ("*" wildcards; none means every key), and the devices by address and
// community with the values a collection reads; a table value holds one row a line:
//
// <SimulatedDevices>
//   <Profile Name="MPSAgent Usage" Reads="Asset.Meters.*" />
//   <Device Address="127.0.1.10" Community="public">
//     <Value Name="Asset.Make">Acme</Value>
//     <Table Name="Asset.Supplies.Supply"><Row ROW_IDENTIFIER="284.6.1.1" Level="40" /></Table>
//   </Device>
// </SimulatedDevices>
namespace ElteLix.AssetManagement.Asset
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using ElteLix.AssetManagement.Collectors;
    using ElteLix.AssetManagement.Configuration;
    using ElteLix.AssetManagement.Library.ExtensionMethods;
    using ElteLix.AssetManagement.Snmp;

    internal sealed class SimulatedDevices
    {
        public const string FileName = "SimulatedDevices.xml";

        private readonly XElement root;

        private SimulatedDevices(XElement root)
        {
            this.root = root;
        }

        public static SimulatedDevices Load()
        {
            string path = Path.Combine(AssetManagementConfiguration.ApplicationDataDirectory ?? string.Empty, FileName);
            return new SimulatedDevices(File.Exists(path) ? XDocument.Load(path).Root : new XElement("SimulatedDevices"));
        }

        /// <summary>
        /// The key patterns the named profile reads, or null when the file has no such profile.
        /// </summary>
        public IEnumerable<string> ProfileReads(string name)
        {
            var profile = this.root.Elements("Profile").FirstOrDefault(p => (string)p.Attribute("Name") == name);
            return profile == null ? null : ((string)profile.Attribute("Reads") ?? "*").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The data of the device at the address that answers one of the communities, limited to
        /// the keys read (all when null); null when no device answers.
        /// </summary>
        public AssetData Read(ISnmpAssetAddress address, IEnumerable<string> communities, IEnumerable<string> reads)
        {
            string text = address?.IPAddress?.ToString() ?? address?.Hostname;
            var device = this.root.Elements("Device").FirstOrDefault(d =>
                ((string)d.Attribute("Address") == text || (string)d.Attribute("Hostname") == text)
                && communities.Contains((string)d.Attribute("Community")));
            if (device == null)
            {
                return null;
            }

            var data = new AssetData();
            foreach (var value in device.Elements().Where(e => reads == null || reads.Any(pattern => ((string)e.Attribute("Name")).Like(pattern))))
            {
                data[(string)value.Attribute("Name")] = value.Name == "Table" ? (object)ToTable(value) : value.Value;
            }

            data[AssetDataNames.IPAddress] = address.IPAddress;
            data[AssetDataNames.Hostname] = (string)device.Attribute("Hostname") ?? address.Hostname;
            data[AssetDataNames.ReadTime] = DateTime.Now;
            data["Asset.SnmpSettings.Community"] = (string)device.Attribute("Community");
            data["Asset.SnmpSettings.Port"] = address.Port;
            return data;
        }

        private static DataTable ToTable(XElement table)
        {
            var result = new DataTable((string)table.Attribute("Name"));
            foreach (var row in table.Elements("Row"))
            {
                foreach (var cell in row.Attributes().Where(a => !result.Columns.Contains(a.Name.LocalName)))
                {
                    result.Columns.Add(cell.Name.LocalName, typeof(string));
                }

                var dataRow = result.NewRow();
                foreach (var cell in row.Attributes())
                {
                    dataRow[cell.Name.LocalName] = cell.Value;
                }

                result.Rows.Add(dataRow);
            }

            return result;
        }
    }
}
