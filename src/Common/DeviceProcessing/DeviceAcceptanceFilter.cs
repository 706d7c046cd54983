/*
 * Decides which discovered devices pass through a collection run, rejecting those with unusable
 * addresses, no model details, or a key already seen earlier in the same run. Duplicate detection
 * relies on five key sets that persist between calls, so each checked device records its keys as a
 * side effect. Starting, completing or resetting a collection clears the sets, so duplicates are
 * only detected within one run. Both AcceptDevice overloads share the identifier, checksum and IP
 * sets, so mixing device types in one run lets them see each other's keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Logging;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.DeviceInformation;
using PSDevice = ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration.Device;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.DeviceProcessing
{
    public sealed class DeviceAcceptanceFilter : BaseDeviceProcessFilter
    {
        /// <summary>
        /// Keys seen since the last Reset. The default string comparer is ordinal and
        /// case-sensitive, so "AA:BB" and "aa:bb" count as different keys.
        /// </summary>
        private readonly HashSet<string> duplicateChecksums = new HashSet<string>();
        private readonly HashSet<string> duplicateHostnames = new HashSet<string>();
        private readonly HashSet<string> duplicateIdentifiers = new HashSet<string>();
        private readonly HashSet<string> duplicateIPAddresses = new HashSet<string>();
        private readonly HashSet<string> duplicateMacAddresses = new HashSet<string>();

        public DeviceAcceptanceFilter()
        {
        }

        /// <summary>
        /// Every check runs with no early return, so a device can collect several reasons, and its
        /// keys are still recorded even when it is rejected. For example, a device with no model
        /// details still registers its identifier, and a later valid device with that identifier is
        /// then rejected as a duplicate.
        /// </summary>
        public override bool AcceptDevice(Device device)
        {
            bool reject = false;

            if (FilteredByInvalidIPAddress(device.IPAddress))
            {
                AssignFilteredReason(device, DeviceFilteredReason.InvalidIPAddress);
                reject = true;
            }

            if (FilteredByInvalidMacAddress(device.MacAddress))
            {
                AssignFilteredReason(device, DeviceFilteredReason.InvalidMacAddress);
                reject = true;
            }

            if (FilteredByMissingModelDetails(device))
            {
                AssignFilteredReason(device, DeviceFilteredReason.MissingModelDetails);
                reject = true;
            }

            if (FilteredByDuplicateIdentifier(device.Identifier))
            {
                AssignFilteredReason(device, DeviceFilteredReason.DuplicateIdentifier);
                reject = true;
            }

            if (FilteredByDuplicateChecksum(device.DeviceChecksum))
            {
                AssignFilteredReason(device, DeviceFilteredReason.DuplicateChecksum);
                reject = true;
            }

            if (FilteredByDuplicateIPAddress(device.IPAddress))
            {
                AssignFilteredReason(device, DeviceFilteredReason.DuplicateIPAddress);
                reject = true;
            }

            if (FilteredByDuplicateMacAddress(device.MacAddress))
            {
                AssignFilteredReason(device, DeviceFilteredReason.DuplicateMacAddress);
                reject = true;
            }

            return !reject;
        }

        /// <summary>
        /// Runs a different set of checks from the other overload: no MAC or model checks, and no
        /// reason is assigned. The result comes only from the returned bool and the log.
        /// </summary>
        public bool AcceptDevice(PSDevice device)
        {
            bool reject = false;

            if (FilteredByDuplicateIdentifier(device.Identifier))
            {
                reject = true;
            }

            if (FilteredByDuplicateChecksum(device.DeviceChecksum))
            {
                reject = true;
            }

            if (FilteredByInvalidIPAddress(device.IPAddress))
            {
                reject = true;
            }

            if (FilteredByDuplicateHostname(device.Hostname))
            {
                reject = true;
            }

            // Because of the short circuit, the IP is only checked and recorded when the hostname
            // is empty. Devices with hostnames may therefore share an IP, and their IPs are never
            // stored, so a later device without a hostname at that IP is still accepted.
            if (string.IsNullOrEmpty(device.Hostname) && FilteredByDuplicateIPAddress(device.IPAddress))
            {
                reject = true;
            }

            return !reject;
        }

        /// <summary>
        /// Shared pattern of the duplicate helpers: null or empty keys are never duplicates and are
        /// not stored, the first occurrence is stored and accepted, and later ones are logged and
        /// rejected. For example, "abc" then "abc" returns false, then true.
        /// </summary>
        private bool FilteredByDuplicateChecksum(string checksum)
        {
            if (string.IsNullOrEmpty(checksum)) { return false; }
            if (duplicateChecksums.Contains(checksum))
            {
                Logger.Log("[DeviceAcceptanceFilter] (FilteredByDuplicateChecksum) Device ignored as it has the duplicate checksum '{0}'.", checksum);
                return true;
            }

            duplicateChecksums.Add(checksum);
            return false;
        }

        private bool FilteredByDuplicateHostname(string hostname)
        {
            if (string.IsNullOrEmpty(hostname)) { return false; }
            if (duplicateHostnames.Contains(hostname))
            {
                Logger.Log("[DeviceAcceptanceFilter] (FilteredByDuplicateHostname) Device ignored as it has the duplicate hostname '{0}'.", hostname);
                return true;
            }

            duplicateHostnames.Add(hostname);
            return false;
        }

        private bool FilteredByDuplicateIdentifier(string identifier)
        {
            if (string.IsNullOrEmpty(identifier)) { return false; }
            if (duplicateIdentifiers.Contains(identifier))
            {
                Logger.Log("[DeviceAcceptanceFilter] (FilteredByDuplicateIdentifier) Device ignored as it has the duplicate identifier '{0}'.", identifier);
                return true;
            }

            duplicateIdentifiers.Add(identifier);
            return false;
        }

        private bool FilteredByDuplicateIPAddress(string ipAddress)
        {
            if (string.IsNullOrEmpty(ipAddress)) { return false; }
            if (duplicateIPAddresses.Contains(ipAddress))
            {
                Logger.Log("[DeviceAcceptanceFilter] (FilteredByDuplicateIPAddress) Device ignored as it has the duplicate IP address '{0}'.", ipAddress);
                return true;
            }

            duplicateIPAddresses.Add(ipAddress);
            return false;
        }

        private bool FilteredByDuplicateMacAddress(string macAddress)
        {
            if (string.IsNullOrEmpty(macAddress)) { return false; }
            if (duplicateMacAddresses.Contains(macAddress))
            {
                Logger.Log("[DeviceAcceptanceFilter] (FilteredByDuplicateMacAddress) Device ignored as it has the duplicate MAC address '{0}'.", macAddress);
                return true;
            }

            duplicateMacAddresses.Add(macAddress);
            return false;
        }

        private bool FilteredByInvalidIPAddress(string ipAddress)
        {
            // Null and empty are treated differently. Null follows IPAddressOptional, while an
            // empty string reaches TryParse, fails, and is rejected.
            if (ipAddress == null) { return !DeviceAcceptanceFilter.IPAddressOptional; }
            if (!IPAddress.TryParse(ipAddress, out IPAddress ip))
            {
                Logger.Log("[DeviceAcceptanceFilter] (FilteredByInvalidIPAddress) Device ignored as it has no IP address @ {0}.", ipAddress);
                return true;
            }

            return false;
        }

        private bool FilteredByInvalidMacAddress(string macAddress)
        {
            // Checks only that a MAC is present; its format is not validated.
            if (string.IsNullOrEmpty(macAddress))
            {
                Logger.Log("[DeviceAcceptanceFilter] (FilteredByInvalidMacAddress) Device ignored as it has no MAC address.");
                return true;
            }

            return false;
        }

        private bool FilteredByMissingModelDetails(Device device)
        {
            // Rejects only when all four fields are empty; any single non-empty field is enough to
            // keep the device.
            if (
                string.IsNullOrEmpty(device.Make) &&
                string.IsNullOrEmpty(device.Model) &&
                string.IsNullOrEmpty(device.SystemDescription) &&
                string.IsNullOrEmpty(device.DeviceDescription)
            )
            {
                Logger.Log("[DeviceAcceptanceFilter] (FilteredByMissingModelDetails) Device ignored as it has no model details @ {0}.", device.IPAddress);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clearing at both ends of a run keeps keys from the previous run from causing false
        /// duplicates and stops the sets from growing between runs.
        /// </summary>
        public override void CollectionCompleted()
        {
            Reset();
        }

        public override void CollectionStarted()
        {
            Reset();
        }

        public override void Reset()
        {
            duplicateChecksums.Clear();
            duplicateHostnames.Clear();
            duplicateIdentifiers.Clear();
            duplicateIPAddresses.Clear();
            duplicateMacAddresses.Clear();
        }

        /// <summary>
        /// Static, so the setting applies to every instance. It defaults to false, which means a
        /// null IP is rejected unless this is set.
        /// </summary>
        public static bool IPAddressOptional { get; set; }
    }
}
