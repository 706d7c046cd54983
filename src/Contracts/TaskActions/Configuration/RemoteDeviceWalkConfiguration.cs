namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using ElteLix.AssetManagement.Library.Communications;
    using ElteLix.AssetManagement.Library.TaskFramework;

    /// <summary>
    /// Defines the values and acts as a wrapper for defining what RemoteDeviceWalkConfiguration should contain.
    /// </summary>
    [DataContract(Namespace = Namespaces.TaskActions.Configuration)]
    [TaskActionConfiguration]
    public partial class RemoteDeviceWalkConfiguration : BaseDataContract
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteDeviceWalkConfiguration"/> class.
        /// </summary>
        public RemoteDeviceWalkConfiguration()
        {
        }

        /// <summary>
        /// Gets network addresses.
        /// </summary>
        [DataMember]
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "xsd")]
        public string[] NetworkAddresses { get; set; }

        /// <summary>
        /// Gets correlation.
        /// </summary>
        [DataMember]
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "xsd")]
        public string[] Correlation { get; set; }

        /// <summary>
        /// Gets or sets SNMP settings.
        /// </summary>
        [DataMember]
        public BaseSnmpSettings Snmp { get; set; }

        /// <summary>
        /// Gets or sets Web crawler settings.
        /// </summary>
        [DataMember]
        public BaseWebCrawlerSettings Web { get; set; }
    }
}
