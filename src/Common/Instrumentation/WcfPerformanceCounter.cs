using ElteLix.AssetManagement.Library.Instrumentation;
using ElteLix.AssetManagement.Library.Utility;
using System;
using System.Diagnostics;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Instrumentation
{
    /// <summary>
    /// Performance counters for data sent through WCF calls.
    /// </summary>
    public sealed class WcfPerformanceCounter : PerformanceCounterPublisher
    {
        /// <summary>
        /// The name of the performance counter.
        /// </summary>
        public const string Name = "ElteLix Device Agent WCF Communication";

        /// <summary>
        /// Definition for this performance counter category.
        /// </summary>
        public const string Help = @"The ElteLix Device Agent WCF Communication counter set consists of counters that measure aspects of device Agent WCF communication.";

        /// <summary>
        /// The third base argument is true, unlike the device reporting counter set, and instance
        /// names are passed through per report.
        /// </summary>
        private WcfPerformanceCounter()
            : base(Name, Help, true)
        {
        }

        /// <summary>
        /// Performance counter instance.
        /// </summary>
        public static WcfPerformanceCounter Instance { get; } = new WcfPerformanceCounter();

        #region Constants of Counter Keys

        /// <summary>
        /// Constants for total WCF calls.
        /// </summary>
        public const String Calls = "Total calls";

        /// <summary>
        /// Constants for accumulated duration of calls.
        /// </summary>
        public const String CallDuration = "Call duration";

        /// <summary>
        /// Constants for bytes sent through WCF.
        /// </summary>
        public const String BytesSent = "Bytes sent";

        /// <summary>
        /// Constants for bytes received through WCF.
        /// </summary>
        public const String BytesReceived = "Bytes received";

        #endregion

        #region PerformanceCounterPublisher Members

        /// <summary>
        /// Appends a specified performance count
        /// </summary>
        /// <param name="eventSource">The name of the event source to be performance counted.</param>
        /// <param name="value">The value representing a specified performance count.</param>
        /// <param name="instanceName">The device id of the device being tracked</param>
        /// <param name="extraTag"></param>
        public override void Report(string eventSource, Int64 value, string instanceName, object extraTag = null)
        {
            switch (eventSource)
            {
                case Calls:
                    // Values are added to the running total for the given instance, so call count
                    // and durations accumulate instead of being replaced.
                    IncrementCounterBy(Calls, value, instanceName, true);
                    break;
                case CallDuration:
                    IncrementCounterBy(CallDuration, value, instanceName, true);
                    break;
                case BytesSent:
                    IncrementCounterBy(BytesSent, value, instanceName, true);
                    break;
                case BytesReceived:
                    IncrementCounterBy(BytesReceived, value, instanceName, true);
                    break;
                default:
                    // Unknown source names throw, so callers must use the constants declared in
                    // this class.
                    throw new Exception("Invalid Event Source:" + eventSource);
            }
        }
        #endregion

        #region CounterCreationData Builder

        /// <inheritdoc />
        protected override CounterCreationData[] CreateCounters()
        {
            // Accumulated byte and duration totals grow with every call, so they live in 64-bit
            // counters.
            return new[] {
                new CounterCreationData(
                    counterName: Calls,
                    counterHelp: "Total number of WCF calls.",
                    counterType: PerformanceCounterType.NumberOfItems32
                ),
                new CounterCreationData(
                    counterName: CallDuration,
                    counterHelp: "Accumulated duration of calls in milliseconds.",
                    counterType: PerformanceCounterType.NumberOfItems64
                ),
                new CounterCreationData(
                    counterName: BytesSent,
                    counterHelp: "Total number of bytes sent.",
                    counterType: PerformanceCounterType.NumberOfItems64
                ),
                new CounterCreationData(
                    counterName: BytesReceived,
                    counterHelp: "Total number of bytes received.",
                    counterType: PerformanceCounterType.NumberOfItems64
                )
            };
        }
        #endregion
    }
}
