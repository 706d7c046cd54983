/*
 * Collection contract for serialized custom properties, with each element written under the
 * CustomProperty item name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.DeviceInformation
{
    [CollectionDataContract(ItemName = "CustomProperty", Namespace = "http://schemas.vendor.example/ManagedPrintServices/Client/Agent/Contracts/Device")]
    public class CustomProperties : List<CustomProperty>
    {
        public CustomProperties()
        {
        }
    }
}
