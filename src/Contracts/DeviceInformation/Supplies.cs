/*
 * Holds a device's supplies as a list whose elements serialize under the item name Supply. One
 * constructor starts empty. The other adds one Supply built from each row of the given DataTable,
 * in row order.
 */
namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.DeviceInformation 
{
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    using ElteLix.AssetManagement.Library.ExtensionMethods;

    [CollectionDataContract(ItemName = "Supply", Namespace = "http://schemas.evritro.com/ManagedPrintServices/Client/Agent/Contracts/Device")]
    public class Supplies : List<Supply>
    {
        public Supplies()
        {
        }

        public Supplies(DataTable supplies)
        {
            supplies.IfNotNull(source => 
                this.AddRange(source.AsEnumerable().Select(dataRow => new Supply(dataRow))));
        }
    }
}
