namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using ElteLix.AssetManagement.Asset;
    using ElteLix.AssetManagement.Configuration;
    using ElteLix.AssetManagement.Library.Communications;
    using ElteLix.AssetManagement.Library.TaskFramework;

    /// <summary>
    /// Discovery configuration
    /// </summary>
    [DataContract(Namespace = Namespaces.TaskActions.Configuration)]
    [TaskActionConfiguration]
    public partial class DiscoveryConfiguration : BaseDataContract, IAssetProvider, IBaseSettingsProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DiscoveryConfiguration"/> class.
        /// </summary>
        public DiscoveryConfiguration()
        {
        }

        /// <summary>
        /// IP Address Ranges To Scan
        /// </summary>
        [DataMember(IsRequired = true)]
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "xsd")]
        public string[] ScanRanges { get; set; }

        /// <summary>
        /// Gets or sets the discovery settings.
        /// </summary>
        [DataMember]
        public DiscoverySettings Settings { get; set; }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        BaseSettings IBaseSettingsProvider.Settings => this.Settings;

        /// <summary>
        /// Called to initialize the default values for this data contract
        /// </summary>
        protected override void InitializeDefaultValues()
        {
            this.Settings = new DiscoverySettings();
            // An empty range list makes discovery enumerate nothing rather than fail on null.
            this.ScanRanges = new string[0];
        }

        /// <summary>
        /// Gets the <see cref="IEnumerator{IAsset}"/>
        /// </summary>
        /// <returns>The required <see cref="IEnumerator{IAsset}"/></returns>
        public IEnumerator<IAsset> GetEnumerator()
        {
            // The global defaults are used only when Settings or its Snmp section is null.
            var port = AssetManagementConfiguration.DefaultSnmpPort;
            var community = AssetManagementConfiguration.DefaultSnmpCommunity;

            if (this.Settings?.Snmp != null)
            {
                port = this.Settings.Snmp.DefaultPort;
                community = this.Settings.Snmp.DefaultCommunity;
            }

            // Only the default port and a single community are passed on here; the Communities
            // list is not given to this provider.
            var snmpAssetProvider = new SnmpAssetProvider(this.ScanRanges, port, community);
            return snmpAssetProvider.GetEnumerator();
        }

        /// <summary>
        /// Gets the <see cref="IEnumerator"/>
        /// </summary>
        /// <returns>The required <see cref="IEnumerator"/></returns>
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
