/*
 * Extension check that a string parses to an IPv4 address other than the all-ones broadcast value.
 */
using System.Net;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.DeviceInformation
{
    public static class DeviceExtensions
    {
        public static bool IsIPv4Address(this string addressStr)
        {
            bool result = false;

            if (!string.IsNullOrEmpty(addressStr) && IPAddress.TryParse(addressStr, out IPAddress address))
                result = !Equals(address, IPAddress.None) && address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork;

            return result;
        }
    }
}
