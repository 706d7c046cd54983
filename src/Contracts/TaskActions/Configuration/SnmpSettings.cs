/*
 * SNMP options for task actions, serialized as a data contract. The numeric options fall back to
 * the asset management defaults when given zero or less. Protocol configurations are built lazily
 * from the default community and the SNMPv3 list, then cached until that list is replaced. After
 * deserialization the SNMPv3 list is taken from the shared configurations manager, not from the
 * serialized data.
 */
namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using ElteLix.AssetManagement.Configuration;
    using ElteLix.AssetManagement.Library.Snmp;
    using ElteLix.ManagedPrintServices.Client.Agent.Common;

    [DataContract(Namespace = @"http://schemas.evritro.com/ManagedPrintServices/Client/Agent/Contracts/TaskActionConfiguration")]
    public class SnmpSettings : BaseSnmpSettings, ISnmpConfiguration
    {
        #region Private Fields

        private int requestRetries;
        private int requestTimeout;
        private int pingRequestDelay;
        private ISnmpProtocolConfigurations protocolConfigurations;
        private IEnumerable<SnmpV3Configuration> snmpV3ConfigurationList;

        #endregion

        #region Properties

        /// <summary>
        /// Serialized under the name "Retries", so the contract name differs from the property
        /// name.
        /// </summary>
        [DataMember(Name = "Retries")]
        public int RequestRetries
        {
            get
            {
                return requestRetries;
            }

            set
            {
                // Non-positive values are replaced, so 0 or -1 store the configured default while
                // 3 is stored as given.
                requestRetries = value > 0 ? value : AssetManagementConfiguration.Default.SnmpConfiguration.RequestRetries;
            }
        }

        [DataMember(Name = "TimeoutInMilliseconds")]
        public int RequestTimeout
        {
            get
            {
                return requestTimeout;
            }

            set
            {
                requestTimeout = value > 0 ? value : AssetManagementConfiguration.Default.SnmpConfiguration.RequestTimeout;
            }
        }

        /// <summary>
        /// Not a data member, so it is never read from or written to the serialized form.
        /// </summary>
        public int PingRequestDelay
        {
            get
            {
                return pingRequestDelay;
            }

            set
            {
                pingRequestDelay = value > 0 ? value : AssetManagementConfiguration.Default.SnmpConfiguration.PingRequestDelay;
            }
        }

        public ISnmpProtocolConfigurations ProtocolConfigurations
        {
            get
            {
                // Community-based entries are added first, then one entry per SNMPv3
                // configuration, and the result is cached in the field.
                if (protocolConfigurations == null)
                {
                    var newProtocolConfigurations = new List<ISnmpProtocolConfiguration>();

                    foreach (var community in GetCommunities())
                    {
                        newProtocolConfigurations.Add(new SnmpProtocolConfiguration(community));
                    }

                    // A null list counts as empty, leaving only the community entries.
                    foreach (var configuration in SnmpV3ConfigurationList ?? new SnmpV3Configuration[] { })
                    {
                        var v3Configuration = new V3SnmpProtocolConfiguration(configuration.ConfigurationGuid, configuration.ContextName, configuration.Username, configuration.AuthenticationProtocol, configuration.AuthenticationPassword, configuration.PrivacyProtocol, configuration.PrivacyPassword);
                        newProtocolConfigurations.Add(new SnmpProtocolConfiguration(v3Configuration));
                    }

                    protocolConfigurations = new SnmpProtocolConfigurations(newProtocolConfigurations);
                }

                return protocolConfigurations;
            }
        }

        public IEnumerable<SnmpV3Configuration> SnmpV3ConfigurationList
        {
            get
            {
                return snmpV3ConfigurationList;
            }

            set
            {
                snmpV3ConfigurationList = value;
                // Clearing the cache makes the next ProtocolConfigurations read rebuild from the
                // new list.
                this.protocolConfigurations = null;
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Yields at most the default community, and nothing when it is null or empty; subclasses
        /// may override to supply more.
        /// </summary>
        protected virtual IEnumerable<string> GetCommunities()
        {
            if (!string.IsNullOrEmpty(DefaultCommunity))
            {
                yield return DefaultCommunity;
            }
        }

        protected override void InitializeDefaultValues()
        {
            base.InitializeDefaultValues();

            // Assigned through the setters, so a non-positive configured default is stored as is.
            this.RequestRetries = AssetManagementConfiguration.Default.SnmpConfiguration.RequestRetries;
            this.RequestTimeout = AssetManagementConfiguration.Default.SnmpConfiguration.RequestTimeout;
            this.PingRequestDelay = AssetManagementConfiguration.Default.SnmpConfiguration.PingRequestDelay;
        }

        #endregion

        #region Event Handlers

        [OnDeserialized]
        void OnDeserialized(StreamingContext streamingContext)
        {
            // Goes through the setter, so the protocol cache is also reset; if the manager has no
            // current set, the list becomes null.
            SnmpV3ConfigurationList = SnmpV3ConfigurationsManager.Instance.Current?.Configurations;
        }

        #endregion

        #region ISnmpConfiguration

        public ISnmpProtocolConfiguration GetSnmpProtocolConfigurationByName(string name)
        {
            // Returns null when no configuration with that name exists.
            return ProtocolConfigurations.TryGet(name, out var result) ? result : null;
        }

        #endregion
    }
}
