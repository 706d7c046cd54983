/*
 * Holds a device's usage counters as nullable 64-bit values. A counter the device did not report
 * stays null and is omitted from serialized output, while a real reading of zero is still written.
 * Life, print and copy totals each have mono and color variants beside them; fax, scan, duplex and
 * the paper-size counters stand alone. Every member is optional, so a reading can carry any subset
 * of counters.
 */
namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.DeviceInformation
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    using ElteLix.AssetManagement.Library.Communications;

    [DataContract(Namespace = "http://schemas.evritro.com/ManagedPrintServices/Client/Agent/Contracts/Device")]
    public class Meters : BaseDataContract
    {
        public Meters()
        {
        }

        #region Base Properties

        /// <summary>
        /// Nothing here derives or checks a total against its mono and color parts, so each value
        /// is sent exactly as it was set.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public long? LifeCount { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public long? LifeCountMono { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public long? LifeCountColor { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public long? PrintCount { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public long? PrintCountMono { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public long? PrintCountColor { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public long? CopyCount { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public long? CopyCountMono { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public long? CopyCountColor { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public long? FaxCount { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public long? ScanCount { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public long? DuplexCount { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public long? LedgerA3Count { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public long? LetterA4Count { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public long? LegalCount { get; set; }

        #endregion

    }
}
