using System;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.DeviceInformation;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.DeviceProcessing
{
    /// <summary>
    /// A flags enum, so one filtered device can carry several reasons at once, for example
    /// InvalidIPAddress | DuplicateChecksum = 0x2 | 0x8 = 0xA.
    /// </summary>
    [Flags]
    public enum DeviceFilteredReason
    {
        /// <summary>
        /// Each value must stay a distinct single bit; reusing a bit would make two reasons
        /// impossible to tell apart in a combined value.
        /// </summary>
        InvalidDevice = 0x1,
        InvalidIPAddress = 0x2,
        InvalidMacAddress = 0x4,
        DuplicateChecksum = 0x8,
        /// <summary>
        /// Duplicate reasons are kept separate per key (checksum, identifier, MAC, IP), so the key
        /// that caused a device to be filtered is preserved.
        /// </summary>
        DuplicateIdentifier = 0x10,
        DuplicateMacAddress = 0x20,
        DuplicateIPAddress = 0x40,
        /// <summary>
        /// This reason is about an unchanged status rather than bad data, so it is counted apart
        /// from the invalid and duplicate reasons.
        /// </summary>
        UnchangedStatus = 0x80,
        MissingModelDetails = 0x100
    }

    /// <summary>
    /// Interface to device collection/filtering operations
    /// </summary>
    public interface IDeviceProcessFilter
    {
        /// <summary>
        /// Accepts and reports on a device for uploading.
        /// </summary>
        /// <remarks>
        /// This method filters bogus data, duplicates (based on IP) and reports 
        /// on devices that changed so that custom metrics can be calculated
        /// </remarks>
        /// <param name="device">The device to filter/inspect.</param>
        /// <returns> true if device is accepted</returns>
        bool AcceptDevice(Device device);

        /// <summary>
        /// Should be called at the beginning of processing; resets history and counters
        /// </summary>
        void CollectionStarted();

        /// <summary>
        /// Should be called after all devices are processed (filtered); logs filtering details
        /// with valid device count.
        /// </summary>
        void CollectionCompleted();

        /// <summary>
        /// Resets history and counters
        /// </summary>
        void Reset();
    }
}
