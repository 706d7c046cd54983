using System;
using System.Globalization;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Utilities
{
    public static class DiagnosticsHelper
    {
        /// <summary>
        /// The machine facts sent with a registration: host, operating system and runtime.
        /// </summary>
        public static string CollectVitalInfo()
        {
            return string.Format(CultureInfo.InvariantCulture, "MachineName={0}; OSVersion={1}; Is64BitOperatingSystem={2}; ProcessorCount={3}; ClrVersion={4}",
                Environment.MachineName, Environment.OSVersion, Environment.Is64BitOperatingSystem, Environment.ProcessorCount, Environment.Version);
        }
    }
}
