namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    using System.Runtime.Serialization;
    using ElteLix.AssetManagement.Configuration;

    /// <summary>
    /// Discovery Settings
    /// </summary>
    [DataContract(Namespace = Namespaces.TaskActions.Configuration)]
    public partial class DiscoverySettings : BaseSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DiscoverySettings"/> class.
        /// </summary>
        public DiscoverySettings()
            : base()
        {
        }

        /// <summary>
        /// Gets or sets the SNMP Settings
        /// </summary>
        [DataMember]
        public DiscoverySnmpSettings Snmp { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether collection should be run on the devices
        /// found by discovery during this discovery.
        /// </summary>
        [DataMember]
        public bool RunCollectionAfterDiscovery { get; set; }

        /// <summary>
        /// Called to initialize the default values for this data contract
        /// </summary>
        protected override void InitializeDefaultValues()
        {
            // The base call creates Collection and ResultPosting before the discovery defaults are
            // added.
            base.InitializeDefaultValues();

            Snmp = new DiscoverySnmpSettings();
            // Discovery on its own does not start collection unless the configuration turns this
            // on.
            this.RunCollectionAfterDiscovery = false;
        }

        /// <summary>
        /// Gets the snmp configuration for the device.
        /// </summary>
        /// <returns>Snmp configuration.</returns>
        protected override ISnmpConfiguration GetSnmpConfiguration()
        {
            // May return null if the Snmp section was deserialized as null.
            return Snmp;
        }
    }
}
