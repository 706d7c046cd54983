/*
 * Defines the serialized contract for one device reading. It has two records: a name, type and
 * value custom property, and the Device record. Device gathers identity, address and read-time
 * fields with nested SNMP settings, meters, status, supplies and custom properties. Every
 * serialized member here shares one contract namespace, so that string must stay identical for
 * existing readers to match elements. Members marked required must be present when deserializing.
 * Most others are left out of the output whenever they are null.
 */
namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.DeviceInformation {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    using ElteLix.AssetManagement.Collectors.AssetDataEnums;
    using ElteLix.AssetManagement.Library.Communications;
    using ElteLix.ManagedPrintServices.Client.Agent.Common.DeviceProcessing;

    /// <summary>
    /// All three members are required, so deserializing a property that lacks its name, type or
    /// value fails. Value travels as a string whatever Type holds.
    /// </summary>
    [DataContract(Namespace = "http://schemas.evritro.com/ManagedPrintServices/Client/Agent/Contracts/Device")]
    public class CustomProperty : BaseDataContract {
        public CustomProperty() {
        }

        [DataMember(IsRequired = true)]
        public string Name { get; set; }

        [DataMember(IsRequired = true)]
        public string Type { get; set; }

        [DataMember(IsRequired = true)]
        public string Value { get; set; }
    }

    [DataContract(Namespace = "http://schemas.evritro.com/ManagedPrintServices/Client/Agent/Contracts/Device")]
    public class Device : BaseDataContract
    {
        public Device()
        {
        }

        #region Base Properties

        [DataMember(IsRequired=true)]
        public DateTime ReadTime { get; set; }
        
        [DataMember(IsRequired = true)]
        public string IPAddress { get; set; }

        /// <summary>
        /// Optional on input, but default values are still emitted here. A null secondary address
        /// is therefore written as an explicit null element rather than omitted.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string SecondaryIPAddress { get; set; }

        [DataMember(IsRequired=true)]
        public string MacAddress { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Identifier { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string DeviceChecksum { get; set; }
            
        [DataMember(EmitDefaultValue = false)]
        public string Hostname { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Make { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Model { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string SerialNumber { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string AssetNumber { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string FirmwareVersion { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string DeviceDescription { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string SystemName { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string SystemDescription { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Location { get; set; }

        /// <summary>
        /// Only null is skipped here. A device reporting no color support still serializes false,
        /// because the default of a nullable bool is null, not false.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool? ColorSupported { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string CollectionProfile { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool? ErrorsEncountered { get; set; }

        #endregion

        [DataMember(EmitDefaultValue = false)]
        public SnmpSettings SnmpSettings { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public Meters Meters { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public Status Status { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [SuppressMessage(
            "Microsoft.Usage",
            "CA2227:CollectionPropertiesShouldBeReadOnly",
            Justification = "xsd contract")]
        public Supplies Supplies { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [SuppressMessage(
            "Microsoft.Usage",
            "CA2227:CollectionPropertiesShouldBeReadOnly",
            Justification = "xsd contract")]
        public CustomProperties CustomProperties { get; set; }

        /// <summary>
        /// Has no DataMember attribute, so under data-contract serialization it stays in memory
        /// only and is never sent or received.
        /// </summary>
        public DeviceFilteredReason? FilteredReason { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string IppUrl { get; set; }
    }
}
