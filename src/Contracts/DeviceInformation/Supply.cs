using ElteLix.AssetManagement.Library.Communications;
using ElteLix.AssetManagement.Library.ExtensionMethods;
using System;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.DeviceInformation
{
    /// <summary>
    /// This class DataMember has a generic named Index, and it is not always unique or reflects the slot trigger for the MIB variables.
    /// Therefore, need to derive the slot index from  the DataRow.ROW_IDENTIFIER field and use that value instead for the MIB variables.
    /// The INDEX needs to be the last number in the ROW_IDENTIFIER label.
    /// </summary>
    [DataContract(Namespace = "http://schemas.printagent.example/ManagedPrintServices/Client/Agent/Contracts/Device")]
    public class Supply : BaseDataContract
    {
        public Supply() { }

        public Supply(DataRow dataRow)
        {
            int index;

            // Need to distiguish between multiple colorants for a device.
            // Example: row_identifier=284.6.1.1, Index=1, 284.6.1.2, Index=2, 284.6.1.3. Index=3, 284.6.1.4,Index=4
            if (!int.TryParse(dataRow.Field<string>("ROW_IDENTIFIER", string.Empty).Split('.').Last(), out index))
            {
                // The row's position in its table is used when the last ROW_IDENTIFIER segment is
                // not a number, so the index is one-based like the parsed ones. Rows with
                // identifiers ending in the same number still share an index.
                index = dataRow.Table.Rows.IndexOf(dataRow) + 1;
            }

            // Index is always set, either from the identifier or from the row position, so it is
            // never left at zero by a parse failure.
            Index = index;
            // Missing numeric columns fall back to zero and missing text columns to an empty
            // string, so every required member is filled even for sparse rows.
            Class = dataRow.Field<int>("Class", 0);
            Type = dataRow.Field<int>("Type", 0);
            // Description and Colorant are trimmed because padded values would otherwise break
            // text comparisons between colorants.
            Description = dataRow.Field<string>("Description", string.Empty).Trim();
            Colorant = dataRow.Field<string>("Colorant", string.Empty).Trim();
            Unit = dataRow.Field<int>("Unit", 0);
            MaxCapacity = dataRow.Field<int>("MaxCapacity", 0);
            Level = dataRow.Field<int>("Level", 0);
        }

        [DataMember(IsRequired = true, Order = 0)]
        public int Index
        {
            get; set;
        }

        [DataMember(IsRequired = true, Order = 1)]
        public int Class
        {
            get; set;
        }

        [DataMember(IsRequired = true, Order = 2)]
        public int Type
        {
            get; set;
        }

        [DataMember(IsRequired = true, Order = 3)]
        public int Unit
        {
            get; set;
        }

        [DataMember(IsRequired = true, Order = 4)]
        public int MaxCapacity
        {
            get; set;
        }

        [DataMember(IsRequired = true, Order = 5)]
        public int Level
        {
            get; set;
        }

        [DataMember(IsRequired = true, Order = 6)]
        public string Description
        {
            get; set;
        }

        [DataMember(IsRequired = true, Order = 7)]
        public string Colorant
        {
            get; set;
        }
    }
}
