/*
 * Adds a Copy extension method that builds a new SNMPv3 configuration object holding the same
 * identity, user, protocol, password and context values as its source.
 */
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Extensions
{
    /// <summary>
    /// Extensions methods for various configurations
    /// </summary>
    public static class ConfigurationExtensions
    {
        /// <summary>
        /// Creates a new copy of <see cref="SnmpV3Configuration"/> object.
        /// </summary>
        public static SnmpV3Configuration Copy(this SnmpV3Configuration source)
        {
            // A null source throws NullReferenceException at the first property read. Any property
            // not assigned below keeps its default value in the copy.
            return new SnmpV3Configuration
            {
                ConfigurationGuid = source.ConfigurationGuid,
                ConfigurationName = source.ConfigurationName,
                Username = source.Username,
                AuthenticationProtocol = source.AuthenticationProtocol,
                AuthenticationPassword = source.AuthenticationPassword,
                PrivacyProtocol = source.PrivacyProtocol,
                PrivacyPassword = source.PrivacyPassword,
                ContextName = source.ContextName
            };

        }
    }
}
