/*
 * Converts collected asset data into the Device contract using a tree of static key-to-property
 * mapping rules, and can then look up an address of the other IP family through DNS. DeviceMapper
 * holds the top-level rules. It passes keys that match the SnmpSettings, Meters and Status
 * wildcards to nested mappers, which fill their own objects before those are attached to the
 * Device. Keys matching the broad Asset.* pattern are also serialized into custom properties
 * through ConvertToCustomProperty. The mappers are built once in static field initializers, which
 * run in text order, so the nested mappers must stay declared above DeviceMapper, which reads them
 * while it is being built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using ElteLix.AssetManagement.Asset;
using ElteLix.AssetManagement.Collectors;
using AssetDataEnums = ElteLix.AssetManagement.Collectors.AssetDataEnums;
using ElteLix.AssetManagement.Library;
using ElteLix.AssetManagement.Library.ExtensionMethods;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Logging;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.DeviceInformation
{
    /// <summary>
    /// Stateless holder of the mapping rules; ToDevice is the only public entry point and is an
    /// extension method on IAssetData.
    /// </summary>
    public static class AssetDeviceMapper
    {
        #region Maps

        /// <summary>
        /// Every counter is converted to long?, so a counter whose key never appears keeps its
        /// default null rather than reading as zero.
        /// </summary>
        private static readonly KeyValuePairPropertyMapper<string, object, Meters> MetersMapper =
            new KeyValuePairPropertyMapper<string, object, Meters>()
                .MapProperty(key => key == "Asset.Meters.LifeCount", (m, value) => m.LifeCount = ChangeTypeHelpers.ChangeType<long?>(value))
                .MapProperty(key => key == "Asset.Meters.LifeCountMono", (m, value) => m.LifeCountMono = ChangeTypeHelpers.ChangeType<long?>(value))
                .MapProperty(key => key == "Asset.Meters.LifeCountColor", (m, value) => m.LifeCountColor = ChangeTypeHelpers.ChangeType<long?>(value))
                .MapProperty(key => key == "Asset.Meters.PrintCount", (m, value) => m.PrintCount = ChangeTypeHelpers.ChangeType<long?>(value))
                .MapProperty(key => key == "Asset.Meters.PrintCountMono", (m, value) => m.PrintCountMono = ChangeTypeHelpers.ChangeType<long?>(value))
                .MapProperty(key => key == "Asset.Meters.PrintCountColor", (m, value) => m.PrintCountColor = ChangeTypeHelpers.ChangeType<long?>(value))
                .MapProperty(key => key == "Asset.Meters.CopyCount", (m, value) => m.CopyCount = ChangeTypeHelpers.ChangeType<long?>(value))
                .MapProperty(key => key == "Asset.Meters.CopyCountMono", (m, value) => m.CopyCountMono = ChangeTypeHelpers.ChangeType<long?>(value))
                .MapProperty(key => key == "Asset.Meters.CopyCountColor", (m, value) => m.CopyCountColor = ChangeTypeHelpers.ChangeType<long?>(value))
                .MapProperty(key => key == "Asset.Meters.FaxCount", (m, value) => m.FaxCount = ChangeTypeHelpers.ChangeType<long?>(value))
                .MapProperty(key => key == "Asset.Meters.ScanCount", (m, value) => m.ScanCount = ChangeTypeHelpers.ChangeType<long?>(value))
                .MapProperty(key => key == "Asset.Meters.DuplexCount", (m, value) => m.DuplexCount = ChangeTypeHelpers.ChangeType<long?>(value))
                .MapProperty(key => key == "Asset.Meters.LedgerA3Count", (m, value) => m.LedgerA3Count = ChangeTypeHelpers.ChangeType<long?>(value))
                .MapProperty(key => key == "Asset.Meters.LetterA4Count", (m, value) => m.LetterA4Count = ChangeTypeHelpers.ChangeType<long?>(value))
                .MapProperty(key => key == "Asset.Meters.LegalCount", (m, value) => m.LegalCount = ChangeTypeHelpers.ChangeType<long?>(value));

        /// <summary>
        /// Status codes map to nullable enums, so an absent key leaves its field null; display text
        /// goes through Status.ProcessDisplayText, and the alert table is wrapped in an Alerts
        /// object.
        /// </summary>
        private static readonly KeyValuePairPropertyMapper<string, object, Status> StatusMapper =
            new KeyValuePairPropertyMapper<string, object, Status>()
                .MapProperty(key => key == "Asset.Status.PrinterStatus", (m, value) => m.PrinterStatus = ChangeTypeHelpers.ChangeType<AssetDataEnums.PrinterStatus?>(value))
                .MapProperty(key => key == "Asset.Status.ErrorState", (m, value) => m.ErrorState = ChangeTypeHelpers.ChangeType<AssetDataEnums.PrinterDetectedErrorState?>(value))
                .MapProperty(key => key == "Asset.Status.DeviceStatus", (m, value) => m.DeviceStatus = ChangeTypeHelpers.ChangeType<AssetDataEnums.DeviceStatus?>(value))
                .MapProperty(key => key == "Asset.Status.DisplayText", (m, value) => m.DisplayText = Status.ProcessDisplayText(ChangeTypeHelpers.ChangeType<string>(value)))
                .MapProperty(key => key == "Asset.Status.Alerts.Alert", (m, value) => m.Alerts = new Alerts(value.As<DataTable>()));

        /// <summary>
        /// Port converts to a non-nullable int, unlike the nullable meter and status fields.
        /// </summary>
        private static readonly KeyValuePairPropertyMapper<string, object, SnmpSettings> SnmpSettingsMapper =
                new KeyValuePairPropertyMapper<string, object, SnmpSettings>()
                    .MapProperty(key => key == "Asset.SnmpSettings.Community", (s, value) => s.Community = ChangeTypeHelpers.ChangeType<string>(value))
                    .MapProperty(key => key == "Asset.SnmpSettings.Port", (s, value) => s.Port = ChangeTypeHelpers.ChangeType<int>(value))
                    .MapProperty(key => key == "Asset.SnmpSettings.ProtocolConfigurationName",
                             (s, value) =>
                             {
                                 // A value that is not a string becomes null through the as cast,
                                 // so TryParse fails and ConfigurationGuid stays unset, as it does
                                 // for any text that is not a GUID.
                                 if (Guid.TryParse(value as string, out Guid configGuid))
                                 {
                                     // The parsed value is stored in Guid's default lowercase
                                     // hyphenated text form, whatever casing or braces the input
                                     // had.
                                     s.ConfigurationGuid = configGuid.ToString();
                                 }
                             });

        /// <summary>
        /// Wildcard rules hand whole groups of keys to the nested mappers declared above, and the
        /// setter attaches the object each one builds. The IP rule keeps the text of a real
        /// IPAddress object and otherwise converts the raw value. ProfileName has every occurrence
        /// of "MPSAgent " removed, so "MPSAgent Default" becomes "Default".
        /// </summary>
        private static readonly
            KeyValuePairPropertyMapper<string, object, Device>
            DeviceMapper = new KeyValuePairPropertyMapper<string, object, Device>()
                .MapProperty(key => key == "Asset.Identifier", (d, value) => d.Identifier = ChangeTypeHelpers.ChangeType<string>(value))
                .MapProperty(key => key == "Asset.DeviceChecksum", (d, value) => d.DeviceChecksum = ChangeTypeHelpers.ChangeType<string>(value))
                .MapProperty(key => key == "Asset.ReadTime", (d, value) => d.ReadTime = ChangeTypeHelpers.ChangeType<DateTime>(value))
                .MapProperty(key => key == "Asset.IPAddress", (d, value) => d.IPAddress = value.As<IPAddress>()?.ToString() ?? ChangeTypeHelpers.ChangeType<string>(value))
                .MapProperty(key => key == "Asset.Hostname", (d, value) => d.Hostname = ChangeTypeHelpers.ChangeType<string>(value))
                .MapProperty(key => key == "Asset.MacAddress", (d, value) => d.MacAddress = ChangeTypeHelpers.ChangeType<string>(value))
                .MapProperty(key => key == "Asset.Make", (d, value) => d.Make = ChangeTypeHelpers.ChangeType<string>(value))
                .MapProperty(key => key == "Asset.Model", (d, value) => d.Model = ChangeTypeHelpers.ChangeType<string>(value))
                .MapProperty(key => key == "Asset.SerialNumber", (d, value) => d.SerialNumber = ChangeTypeHelpers.ChangeType<string>(value))
                .MapProperty(key => key == "Asset.AssetNumber", (d, value) => d.AssetNumber = ChangeTypeHelpers.ChangeType<string>(value))
                .MapProperty(key => key == "Asset.FirmwareVersion", (d, value) => d.FirmwareVersion = ChangeTypeHelpers.ChangeType<string>(value))
                .MapProperty(key => key == "Asset.DeviceDescription", (d, value) => d.DeviceDescription = ChangeTypeHelpers.ChangeType<string>(value))
                .MapProperty(key => key == "Asset.SystemName", (d, value) => d.SystemName = ChangeTypeHelpers.ChangeType<string>(value))
                .MapProperty(key => key == "Asset.SystemDescription", (d, value) => d.SystemDescription = ChangeTypeHelpers.ChangeType<string>(value))
                .MapProperty(key => key == "Asset.Location", (d, value) => d.Location = ChangeTypeHelpers.ChangeType<string>(value))
                .MapProperty(key => key == "Asset.ColorSupported", (d, value) => d.ColorSupported = ChangeTypeHelpers.ChangeType<bool>(value))
                .MapProperty(key => key == "ProfileName", (d, value) => d.CollectionProfile = ChangeTypeHelpers.ChangeType<string>(value).Replace("MPSAgent ", string.Empty))
                .MapProperty(key => key == "ErrorsEncountered", (d, value) => d.ErrorsEncountered = ChangeTypeHelpers.ChangeType<bool>(value))
                .MapProperty(key => key == "Asset.Supplies.Supply", (d, value) => d.Supplies = new Supplies(value.As<DataTable>()))
                .MapProperties(key => key.Like("Asset.SnmpSettings.*"), SnmpSettingsMapper, (d, snmpSettings) => d.SnmpSettings = snmpSettings)
                .MapProperties(key => key.Like("Asset.Meters.*"), MetersMapper, (d, meters) => d.Meters = meters)
                .MapProperties(key => key.Like("Asset.Status.*"), StatusMapper, (d, status) => d.Status = status)
                .MapProperty(key => key == "Asset.IppUrl", (d, value) => d.IppUrl = ChangeTypeHelpers.ChangeType<string>(value))
                .MapProperties(key => key.Like("Asset.*"), (d, values) =>
                {
                    // Each matched Asset.* entry is serialized, and entries that fail to serialize
                    // come back null and are dropped here, so one bad value does not abort the
                    // whole mapping.
                    var customProperties = values.Select(kvp => ConvertToCustomProperty(kvp.Key, kvp.Value))
                                                 .Where(customProperty => customProperty != null)
                                                 .ToList();

                    // CustomProperties is created only when at least one entry survives, so a
                    // device with none keeps a null collection instead of an empty one.
                    if (customProperties.Any())
                    {
                        d.CustomProperties = new CustomProperties();
                        d.CustomProperties.AddRange(customProperties);
                    }
                });

        #endregion

        /// <summary>
        /// Serializes a value to XML text with DataContractSerializer and records the runtime
        /// type's full name beside it. The value must be non-null, because its runtime type selects
        /// the serializer. It returns null on failure.
        /// </summary>
        private static CustomProperty ConvertToCustomProperty(string key, object value)
        {
            DataContractSerializer serializer = new DataContractSerializer(value.GetType());

            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // Serialization errors, such as a type the serializer cannot handle, are
                    // thrown here and handled by the catch below.
                    serializer.WriteObject(memoryStream, value);
                    // ToArray copies only the written length, so the decoded text has no unused
                    // buffer bytes.
                    byte[] byteArray = memoryStream.ToArray();

                    return new CustomProperty
                    {
                        Name = key,
                        Type = value.GetType().FullName,
                        Value = Encoding.UTF8.GetString(byteArray, 0, byteArray.Length)
                    };
                }
            }
            catch (Exception e)
            {
                // The error is logged with the key so the dropped property can be traced; the
                // method then falls through and returns null.
                Logger.LogError(e, "[AssetToDevice] (ConvertToCustomProperty) Can't serialize property named '{0}'", key);
            }

            return null;
        }

        #region Converters

        /// <summary>
        ///  Converts asset data element to Device contract.
        /// </summary>
        /// <param name="resolveSecondaryIp">
        /// This parameter specifies whether to resolve the secondary IP address of a device.
        /// </param>
        /// <remarks>
        /// This method calls the Map method in the DeviceMapper so that we don't have to
        /// declare a new object and copy the properties over.
        /// </remarks>
        public static Device ToDevice(this IAssetData assetData, bool resolveSecondaryIp = false)
        {
            // Every field conversion happens in the DeviceMapper rules; the DNS step below runs
            // only when requested, because it makes network lookups.
            Device device = DeviceMapper.Map(assetData);

            // IPv6 and IPv4 are mutually exclusive and if the address we have is for one of them then the only thing
            // we can do is do a reverse lookup.
            if (resolveSecondaryIp)
            {
                device.SecondaryIPAddress = ResolveSecondaryIp(device, true);
            }

            return device;
        }

        /// <summary>
        /// Chooses an address of the family opposite to the primary IP. With dontThrow true, lookup
        /// failures are logged and give null; with false, they reach the caller.
        /// </summary>
        private static string ResolveSecondaryIp(Device d, bool dontThrow = false)
        {
            // The hostname is preferred as the lookup name; the IP string is used only when no
            // hostname was collected.
            var name = string.IsNullOrEmpty(d.Hostname) ? d.IPAddress : d.Hostname;
            var hostNameType = Uri.CheckHostName(d.IPAddress);
            var expectedSecondaryIpFamily = hostNameType == UriHostNameType.IPv4 ? AddressFamily.InterNetworkV6 : hostNameType == UriHostNameType.IPv6 ? AddressFamily.InterNetwork : (AddressFamily?)null;
            try
            {
                var hostEntry = Dns.GetHostEntry(name);
                Logger.LogVerbose("[AssetDeviceMapper] (ResolveSecondaryIp) Found hostname '{0}', address count {1}",hostEntry.HostName, hostEntry.AddressList.Length);
                foreach(var address in hostEntry.AddressList)
                {
                    Logger.LogVerbose("[AssetDeviceMapper] (ResolveSecondaryIp)  - {0}",address);
                }

                // A lookup by IP string can return just that one address. When it also yields a
                // different, non-empty hostname, a forward lookup on that name is tried to get the
                // host's full address list.
                if (hostEntry.AddressList.Length == 1 && name == d.IPAddress && hostEntry.HostName != name && !string.IsNullOrEmpty(hostEntry.HostName))
                {
                    Logger.LogVerbose("[AssetDeviceMapper] (ResolveSecondaryIp) Retry lookup using '{0}'", hostEntry.HostName);
                    hostEntry = Dns.GetHostEntry(hostEntry.HostName);
                    Logger.LogVerbose("[AssetDeviceMapper] (ResolveSecondaryIp) Found hostname '{0}', address count {1}", hostEntry.HostName, hostEntry.AddressList.Length);
                }

                // Only the expected family is kept, and loopback addresses of both families are
                // excluded.
                var secondaryIP = hostEntry.AddressList
                                           .Where(ip => ip.AddressFamily == expectedSecondaryIpFamily)
                                           .Where(ip => ! IPAddress.Loopback.Equals(ip) &&  ! IPAddress.IPv6Loopback.Equals(ip))
                                           .OrderBy(ip =>
                                           {
                                               var l = ip.GetAddressBytes();
                                               if (l[0] != 169 && l[0]!=254) { return 10; } // Priority to public or private IPs over 169.x.x.x
                                               return 100;
                                           }).FirstOrDefault();

                if (secondaryIP?.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    // A zero ScopeId drops the "%n" zone suffix that ToString would otherwise
                    // append to an IPv6 address.
                    secondaryIP.ScopeId = 0;
                }

                Logger.Log("[AssetDeviceMapper] (ResolveSecondaryIp) primary:{0} secondary:{1}", d.IPAddress, secondaryIP);
                return secondaryIP?.ToString();
            }
            catch (Exception ex) when (dontThrow)
            {
                // This branch runs only because of the when filter; with dontThrow false the
                // exception is never caught here.
                Logger.LogError("[AssetDeviceMapper] (ResolveSecondaryIp) Ignore exception '{0}'", ex.Message);
            }
            return null;
        }
        #endregion
    }
}
