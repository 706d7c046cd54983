using ElteLix.AssetManagement.Library.Instrumentation;
using ElteLix.AssetManagement.Library.Utility;
using System;
using System.Diagnostics;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Instrumentation
{
    /// <summary>
    /// Performance counters for data sent from device plugins.
    /// </summary>
    public sealed class DeviceReportingPerformanceCounter : PerformanceCounterPublisher
    {
        /// <summary>
        /// The name of the performance counter.
        /// </summary>
        public const string Name = "ElteLix Device Agent Reporting";

        /// <summary>
        /// Definition for this performance counter category.
        /// </summary>
        public const string Help = @"The ElteLix Device Agent Reporting counter set consists of counters that measure aspects of device Agent reporting activity.";

        /// <summary>
        /// The third base argument is false here, while the WCF counter set passes true.
        /// </summary>
        private DeviceReportingPerformanceCounter()
            : base(Name, Help, false)
        {
        }

        /// <summary>
        /// Performance counter instance.
        /// </summary>
        public static DeviceReportingPerformanceCounter Instance { get; } = new DeviceReportingPerformanceCounter();

        #region Constants of Counter Keys
        /// <summary>
        /// Constants for total device sent to server per batch counter.
        /// </summary>
        public const String DevicesSent = "Devices sent per batch";

        /// <summary>
        /// Constants for device transfer duration counter.
        /// </summary>
        public const String TransferDuration = "Duration of sending";

        /// <summary>
        /// Constants for device transfer data size counter.
        /// </summary>
        public const String TransferSize = "Size of data transferred";
        #endregion

        #region PerformanceCounterPublisher Members

        /// <summary>
        /// Appends a specified performance count
        /// </summary>
        /// <param name="eventSource">The name of the event source to be performance counted.</param>
        /// <param name="value">The value representing a specified performance count.</param>
        /// <param name="instanceName">Not applicable for this counter set. This parameter may be null.</param>
        /// <param name="extraTag"></param>
        public override void Report(string eventSource, Int64 value, string instanceName, object extraTag = null)
        {
            switch (eventSource)
            {
                case DevicesSent:
                    // Values replace the counter rather than add to it, so each report overwrites
                    // the previous batch's figure; the instance name is ignored.
                    SetCounterValue(DevicesSent, value, null);
                    break;
                case TransferDuration:
                    SetCounterValue(TransferDuration, value, null);
                    break;
                case TransferSize:
                    SetCounterValue(TransferSize, value, null);
                    break;
                default:
                    // Only the three names declared above are accepted; any other source throws.
                    throw new Exception("Invalid Event Source:" + eventSource);
            }
        }
        #endregion

        #region CounterCreationData Builder

        /// <inheritdoc />
        protected override CounterCreationData[] CreateCounters()
        {
            // All counters are 32-bit, so durations in milliseconds and sizes in bytes must stay
            // within that range.
            return new[] {
                new CounterCreationData(
                    counterName: DevicesSent,
                    counterHelp: "# of devices sent to server per transfer.",
                    counterType: PerformanceCounterType.NumberOfItems32
                ),
                new CounterCreationData(
                    counterName: TransferDuration,
                    counterHelp: "Duration of transfer in milliseconds.",
                    counterType: PerformanceCounterType.NumberOfItems32
                ),
                new CounterCreationData(
                    counterName: TransferSize,
                    counterHelp: "Size of data transferred in bytes.",
                    counterType: PerformanceCounterType.NumberOfItems32
                )
            };
        }
        #endregion
    }
}
