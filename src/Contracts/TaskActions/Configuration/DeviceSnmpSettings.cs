namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    using System.Runtime.Serialization;
    using ElteLix.AssetManagement.Library.Communications;

    /// <summary>
    /// Defines the values and acts as a wrapper for defining what DeviceSnmpSettings should contain.
    /// </summary>
    [DataContract(Namespace = Namespaces.TaskActions.Configuration)]
    public partial class DeviceSnmpSettings : BaseDataContract
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceSnmpSettings"/> class.
        /// </summary>
        public DeviceSnmpSettings()
        {
        }

        /// <summary>
        /// Gets or sets the Community.
        /// </summary>
        [DataMember]
        public string Community { get; set; }

        /// <summary>
        /// Gets or sets the Port.
        /// </summary>
        [DataMember]
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the snmp v3 configuration guid.
        /// </summary>
        [DataMember]
        public string ConfigurationGuid { get; set; }
    }
}
