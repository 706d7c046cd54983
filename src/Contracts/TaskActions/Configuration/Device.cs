namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Net;
    using System.Runtime.Serialization;
    using ElteLix.AssetManagement.Asset;
    using ElteLix.AssetManagement.Configuration;
    using ElteLix.AssetManagement.Library.Communications;
    using ElteLix.AssetManagement.Library.ExtensionMethods;
    using ElteLix.AssetManagement.Library.Snmp;
    using ElteLix.AssetManagement.Snmp;

    /// <summary>
    /// Defines the values and acts as a wrapper for defining what Device should contain
    /// </summary>
    [DataContract(Namespace = Namespaces.TaskActions.Configuration)]
    public sealed partial class Device : BaseDataContract, IAsset, IAssetAddressing
    {
        private volatile ISnmpAssetAddress snmpAddress;
        private object lockObj;

        /// <summary>
        /// Initializes a new instance of the <see cref="Device"/> class
        /// </summary>
        public Device()
        {
        }

        /// <summary>
        /// Gets or sets the Identifier for the device
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Identifier { get; set; }

        /// <summary>
        /// Gets or sets the Device Checksum for the device
        /// </summary>
        [DataMember(IsRequired = true)]
        public string DeviceChecksum { get; set; }

        /// <summary>
        /// Gets or sets the IP Address for the device
        /// </summary>
        [DataMember(IsRequired = true)]
        public string IPAddress { get; set; }

        /// <summary>
        /// Gets or sets the Hostname for the device
        /// </summary>
        [DataMember]
        public string Hostname { get; set; }

        /// <summary>
        /// Gets or sets the SNMP settings for the device
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DeviceSnmpSettings SnmpSettings { get; set; }

        /// <summary>
        /// Called to initialize the default values for this data contract
        /// </summary>
        protected override void InitializeDefaultValues()
        {
            // lockObj must exist before SnmpAddress is first read, since the lazy initialization
            // locks on it.
            DefaultSnmpSettings = new SnmpSettings();
            lockObj = new object();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext streamingContext)
        {
            IMutableAssetData assetData = new AssetData();
            if (!Identifier.IsNullOrWhiteSpace())
                assetData["Asset.Identifier"] = Identifier;
            if (!DeviceChecksum.IsNullOrWhiteSpace())
                assetData["Asset.DeviceChecksum"] = DeviceChecksum;

            // Data carries only the non-blank identifier and checksum; if both are blank it is an
            // empty asset data set.
            Data = assetData;
        }

        /// <summary>
        /// Gets the default SNMP settings.
        /// </summary>
        public SnmpSettings DefaultSnmpSettings { get; internal set; }

        /// <summary>
        /// Gets the port.
        /// </summary>
        public int Port
        {
            get
            {
                // A per-device port of 0 means unset. Otherwise the configuration default applies,
                // then the global default.
                if (SnmpSettings != null && SnmpSettings.Port != 0)
                    return SnmpSettings.Port;
                else if (DefaultSnmpSettings != null)
                    return DefaultSnmpSettings.DefaultPort;
                else
                    return AssetManagementConfiguration.DefaultSnmpPort;
            }
        }

        /// <summary>
        /// Gets the community.
        /// </summary>
        public string Community
        {
            get
            {
                // A blank per-device community counts as unset, in the same order as Port.
                if (SnmpSettings != null && !SnmpSettings.Community.IsNullOrWhiteSpace())
                    return SnmpSettings.Community;
                else if (DefaultSnmpSettings != null)
                    return DefaultSnmpSettings.DefaultCommunity;
                else
                    return AssetManagementConfiguration.DefaultSnmpCommunity;
            }
        }

        /// <summary>
        /// Gets the SNMP address.
        /// </summary>
        public ISnmpAssetAddress SnmpAddress
        {
            get
            {
                // Double-checked lazy build. The address is created once, so later changes to
                // IPAddress, Port, Community or the SNMP settings are not reflected.
                if (snmpAddress == null)
                {
                    lock (lockObj)
                    {
                        if (snmpAddress == null)
                        {
                            // With no IP address the address is built from the hostname alone. It is
                            // built in a local and published only once complete, so a reader that
                            // skips the lock never sees it without its protocol configuration.
                            SnmpAssetAddress address;
                            if (IPAddress == null)
                            {
                                address = new SnmpAssetAddress(Hostname, Port, Community);
                            }
                            else
                            {
                                address = new SnmpAssetAddress(IPAddress, Hostname, Port, Community);
                            }

                            // Lookup order: the protocol configuration named by the device's
                            // ConfigurationGuid, then one named by its community, then a new
                            // configuration built from that community. With no community, the
                            // address keeps its default protocol configuration.
                            var snmpConfig = DefaultSnmpSettings?.GetSnmpProtocolConfigurationByName(SnmpSettings?.ConfigurationGuid);
                            if (snmpConfig == null)
                            {
                                if (!string.IsNullOrEmpty(SnmpSettings?.Community))
                                {
                                    snmpConfig = DefaultSnmpSettings?.GetSnmpProtocolConfigurationByName(SnmpSettings.Community);
                                    if (snmpConfig == null)
                                    {
                                        snmpConfig = new SnmpProtocolConfiguration(SnmpSettings.Community);
                                    }
                                }
                            }

                            if (snmpConfig != null)
                            {
                                address.DefaultSnmpProtocolConfiguration = snmpConfig;
                            }

                            snmpAddress = address;
                        }
                    }
                }

                return snmpAddress;
            }
        }

        /// <summary>
        /// Gets the data associated with the asset
        /// </summary>
        public IAssetData Data { get; set; }

        /// <summary>
        /// Addresses are derived from the device fields, so replacing one is refused.
        /// </summary>
        void IAssetAddressing.SetAddress(IAssetAddress assetAddress) =>
            throw new System.NotSupportedException();

        T IAssetAddressing.GetAddress<T>()
        {
            if (typeof(ISnmpAssetAddress) == typeof(T))
                return (T)SnmpAddress;

            // Only SNMP addresses are supported; any other requested type gets the default value,
            // which is null for reference types.
            return default;
        }

        /// <summary>
        /// Gets the hostname for this asset
        /// </summary>
        string IAssetAddressing.Hostname => ((IAssetAddress)SnmpAddress).Hostname;

        /// <summary>
        /// Gets the ip address for this asset
        /// </summary>
        IPAddress IAssetAddressing.IPAddress => ((IAssetAddress)SnmpAddress).IPAddress;

        /// <summary>
        /// Gets the <see cref="IEnumerator{IAssetAddress}"/>
        /// </summary>
        /// <returns>The required <see cref="IEnumerator{IAssetAddress}"/></returns>
        public IEnumerator<IAssetAddress> GetEnumerator()
        {
            yield return SnmpAddress;
        }

        /// <summary>
        /// Gets the <see cref="IEnumerator"/>
        /// </summary>
        /// <returns>The required <see cref="IEnumerator"/></returns>
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// A string that represents the current object.
        /// <returns>The string</returns>
        public override string ToString()
        {
            return string.Format("Device = Identifier: {0}, Hostname: {1}, IPAddress: {2}",
                Identifier.IfNullOrEmptyThen("<<Unknown>>"),
                Hostname.IfNullOrEmptyThen("<<Unknown>>"),
                IPAddress.IfNullOrEmptyThen("<<Unknown>>"));
        }
    }
}
