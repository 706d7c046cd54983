/*
 * Captures a device's status and lets two readings be compared by value. The three enum-typed
 * properties are views over private numeric fields. Only those fields, the display text and the
 * alerts are serialized, in a fixed order. A static helper cleans display text by dropping lines
 * that parse as dates or times. Equality and hashing both treat display text case-insensitively so
 * equal statuses hash alike.
 */
namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.DeviceInformation 
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;

    using ElteLix.AssetManagement.Collectors.AssetDataEnums;
    using ElteLix.AssetManagement.Library.Communications;

    [DataContract(Namespace = "http://schemas.evritro.com/ManagedPrintServices/Client/Agent/Contracts/Device")]
    public class Status : BaseDataContract, IEquatable<Status>
    {
        public Status()
        {
        }

        #region Base Properties

        /// <summary>
        /// Cultures tried when deciding whether a line is a date. CurrentCulture is read once when
        /// the type initializes, so a later culture change is not seen.
        /// </summary>
        private static readonly CultureInfo[] KnownDateTimeCultures = new[] { CultureInfo.InvariantCulture, CultureInfo.CurrentCulture, new CultureInfo("en-US"), new CultureInfo("en-NZ") };

        /// <summary>
        /// The raw number is the serialized value, so codes outside the enum's defined members
        /// still round-trip unchanged through the property.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "DeviceStatus", Order = 0)]
        private int? deviceStatus;
        [IgnoreDataMember]
        public DeviceStatus? DeviceStatus
        {
            get => (DeviceStatus?)this.deviceStatus;
            set => this.deviceStatus = (int?)value;
        }

        [DataMember(EmitDefaultValue = false, Name = "PrinterStatus", Order = 1)]
        private int? printerStatus;
        [IgnoreDataMember]
        public PrinterStatus? PrinterStatus
        {
            get => (PrinterStatus?)this.printerStatus;
            set => this.printerStatus = (int?)value;
        }

        [DataMember(EmitDefaultValue = false, Name = "ErrorState", Order = 2)]
        private long? errorState;
        [IgnoreDataMember]
        public PrinterDetectedErrorState? ErrorState
        {
            get => (PrinterDetectedErrorState?)this.errorState;
            set => this.errorState = (long?)value;
        }

        [DataMember(EmitDefaultValue = false, Order = 3)]
        public string DisplayText { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 4)]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "xsd contract")]
        public Alerts Alerts { get; set; }


        /// <summary>
        /// Splits on Environment.NewLine only, drops empty lines and any line that parses as a date
        /// or time, then rejoins the rest. For example "Ready", "", "10:45" becomes just "Ready".
        /// Null or empty input comes back as is, while text made only of such lines becomes an
        /// empty string.
        /// </summary>
        public static string ProcessDisplayText(string displayText)
        {
            return string.IsNullOrEmpty(displayText)
                ? displayText
                : string.Join(
                    Environment.NewLine,
                    from displayLine in displayText.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                    where !IsKnownDateTimeString(displayLine)
                    select displayLine);
        }

        private static bool IsKnownDateTimeString(string line)
        {
            return KnownDateTimeCultures.Any(c => DateTime.TryParse(line, c, DateTimeStyles.AllowWhiteSpaces, out _));
        }

        #endregion

        public bool Equals(Status other)
        {
            // The exact type check means a subclass instance never equals a plain Status, even
            // with identical fields.
            if (other is null || other.GetType() != this.GetType())
            {
                return false;
            }

            return this.deviceStatus == other.deviceStatus &&
                   this.printerStatus == other.printerStatus &&
                   this.errorState == other.errorState &&
                   string.Equals(this.DisplayText, other.DisplayText, StringComparison.OrdinalIgnoreCase) &&
                   object.Equals(this.Alerts, other.Alerts);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as Status);
        }

        public override int GetHashCode()
        {
            return this.deviceStatus.GetHashCode() ^
                   this.printerStatus.GetHashCode() ^
                   this.errorState.GetHashCode() ^
                   (this.DisplayText != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(this.DisplayText) : 0) ^
                   (this.Alerts != null ? this.Alerts.GetHashCode() : 0);
        }
    }
}
