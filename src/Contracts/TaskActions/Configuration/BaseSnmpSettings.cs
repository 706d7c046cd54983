namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    using System.Runtime.Serialization;
    using ElteLix.AssetManagement.Configuration;
    using ElteLix.AssetManagement.Library.Communications;

    /// <summary>
    /// The snmp settings.
    /// </summary>
    [DataContract(Namespace = Namespaces.TaskActions.Configuration)]
    public partial class BaseSnmpSettings : BaseDataContract
    {
        private int defaultPort;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseSnmpSettings"/> class.
        /// </summary>
        public BaseSnmpSettings()
        {
        }

        /// <summary>
        /// Gets or sets the Snmp Default Community
        /// </summary>
        [DataMember]
        public string DefaultCommunity { get; set; }

        /// <summary>
        /// Gets or sets the Snmp Default Port
        /// </summary>
        [DataMember(Name = "DefaultPort")]
        public int DefaultPort
        {
            get
            {
                return defaultPort;
            }

            set
            {
                // Only ports 1 to 65535 are kept; 0, negative or larger values fall back to
                // DefaultSnmpPort.
                defaultPort = value > 0 && value <= ushort.MaxValue ? value : AssetManagementConfiguration.DefaultSnmpPort;
            }
        }

        /// <summary>
        /// Called to initialize the default values for this data contract
        /// </summary>
        protected override void InitializeDefaultValues()
        {
            DefaultCommunity = AssetManagementConfiguration.DefaultSnmpCommunity;
            DefaultPort = AssetManagementConfiguration.DefaultSnmpPort;
        }
    }
}
