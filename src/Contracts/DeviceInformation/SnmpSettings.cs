/*
 * Carries a device's SNMP community, port and configuration GUID. Community and port must be
 * present when deserializing, and ConfigurationGuid, though optional, is still written when null.
 */
namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.DeviceInformation
{
    using System.Runtime.Serialization;

    using ElteLix.AssetManagement.Library.Communications;

    [DataContract(Namespace = "http://schemas.evritro.com/ManagedPrintServices/Client/Agent/Contracts/Device")]
    public class SnmpSettings : BaseDataContract
    {
        public SnmpSettings()
        {
        }

        [DataMember(IsRequired = true)]
        public string Community { get; set; }

        [DataMember(IsRequired = true)]
        public int Port { get; set; }

        [DataMember]
        public string ConfigurationGuid { get; set; }
    }
}
