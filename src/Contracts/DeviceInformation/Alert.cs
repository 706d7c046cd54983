/*
 * Models device alerts for data-contract serialization and filters them through a shared exclusion
 * list. An Alert is built from a DataRow or deserialized, and keeps its severity, group and code
 * as raw integers behind enum-typed properties. Alerts converts each row of a DataTable into an
 * Alert and keeps only those that AcceptAlert passes. AcceptAlert tests each alert against
 * exclusion rules parsed from JSON on first use, and logs the rule that rejected it. Alert and
 * Alerts compare by value, with descriptions compared ignoring case.
 */
namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.DeviceInformation
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;

    using ElteLix.AssetManagement.Collectors.AssetDataEnums;
    using ElteLix.AssetManagement.Library;
    using ElteLix.AssetManagement.Library.Communications;
    using ElteLix.AssetManagement.Library.ExtensionMethods;

    using ElteLix.ManagedPrintServices.Client.Agent.Common.Logging;
    using ElteLix.ManagedPrintServices.Client.Agent.Common.Resources;
    using ElteLix.ManagedPrintServices.Client.Agent.Contracts;

    /// <summary>
    /// Represents an alert a device may report.
    /// </summary>
    [DataContract(Namespace = Constants.DeviceContractsNamespace)]
    public class Alert : BaseDataContract, IEquatable<Alert>
    {
        /// <summary>
        /// Stored as an int so the wire value is the raw number; the enum getters cast without
        /// checking, so a value with no named enum member still round-trips.
        /// </summary>
        [DataMember(IsRequired = true, Name = "SeverityLevel", Order = 0)]
        private int severityLevel;

        [DataMember(IsRequired = true, Name = "Group", Order = 1)]
        private int group;

        [DataMember(IsRequired = true, Name = "Code", Order = 2)]
        private int code;

        public Alert()
        {
        }

        /// <summary>
        /// Each column is read with 0 or an empty string passed as the default; the description is
        /// trimmed so surrounding whitespace does not affect Equals or exclusion matching.
        /// </summary>
        public Alert(DataRow dataRow)
        {
            this.severityLevel = dataRow.Field<int>("SeverityLevel", 0);
            this.group = dataRow.Field<int>("Group", 0);
            this.code = dataRow.Field<int>("Code", 0);
            this.Description = dataRow.Field<string>("Description", string.Empty).Trim();
        }

        public AlertSeverityLevel SeverityLevel
        {
            get
            {
                return (AlertSeverityLevel)severityLevel;
            }
            set
            {
                severityLevel = (int)value;
            }
        }

        public AlertGroup Group
        {
            get
            {
                return (AlertGroup)group;
            }
            set
            {
                group = (int)value;
            }
        }

        public AlertCode Code
        {
            get
            {
                return (AlertCode)code;
            }
            set
            {
                code = (int)value;
            }
        }

        [DataMember(IsRequired = true, Order = 3)]
        public string Description { get; set; }

        /// <summary>
        /// Requires the exact same runtime type, so a subclass instance never equals a plain Alert;
        /// descriptions compare ignoring case, so 'Toner Low' equals 'toner low'.
        /// </summary>
        public bool Equals(Alert other)
        {
            if (other == null || other.GetType() != GetType())
            {
                return false;
            }

            return severityLevel == other.severityLevel && group == other.group && code == other.code && string.Equals(Description, other.Description, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Alert);
        }

        /// <summary>
        /// XORs the three integers with a case-insensitive description hash, which keeps the hash
        /// consistent with Equals: alerts that differ only in description case get the same value.
        /// </summary>
        public override int GetHashCode()
        {
            return severityLevel.GetHashCode() ^ group.GetHashCode() ^ code.GetHashCode() ^ (Description != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(Description) : 0);
        }
    }

    /// <summary>
    /// Represents an alert exclusion.
    /// </summary>
    [DataContract(Namespace = Constants.DeviceContractsNamespace)]
    internal sealed class AlertExclusion : BaseDataContract
    {
        #region Constructors and Destructors

        public AlertExclusion()
        {
        }

        #endregion

        #region Public Properties

        [DataMember(IsRequired = true, Order = 0)]
        public string Comment { get; set; }

        /// <summary>
        /// EmitDefaultValue = false leaves unset criteria out of the serialized form, and a missing
        /// member stays null after deserialization, which IsMatch treats as a wildcard.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public AlertSeverityLevel? SeverityLevel { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public AlertGroup? Group { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 3)]
        public AlertCode? Code { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 4)]
        public string Description { get; set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Every criterion that is set must match, and every null one matches anything; for
        /// example, a rule with only Code set excludes every alert with that code, whatever its
        /// severity, group or description.
        /// </summary>
        public bool IsMatch(Alert alert)
        {
            ArgumentValidator.ValidateArgumentNotNull("alert", alert);

            if ((!this.SeverityLevel.HasValue || this.SeverityLevel.Value == alert.SeverityLevel)
                && (!this.Group.HasValue || this.Group.Value == alert.Group)
                && (!this.Code.HasValue || this.Code.Value == alert.Code)
                && (this.Description == null || string.Compare(this.Description, alert.Description, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a log line such as "comment [SeverityLevel = Name(2), Group = *, Code = *,
        /// Description = 'text']", where * marks a wildcard and each enum is shown by name and
        /// number.
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder(this.Comment);

            result.Append(" [");

            result.Append("SeverityLevel = ");

            if (this.SeverityLevel.HasValue)
            {
                result.AppendFormat("{0}({1})", this.SeverityLevel.Value, (int)this.SeverityLevel.Value);
            }
            else
            {
                result.Append("*");
            }

            result.Append(", Group = ");

            if (this.Group.HasValue)
            {
                result.AppendFormat("{0}({1})", this.Group.Value, (int)this.Group.Value);
            }
            else
            {
                result.Append("*");
            }

            result.Append(", Code = ");

            if (this.Code.HasValue)
            {
                result.AppendFormat("{0}({1})", this.Code.Value, (int)this.Code.Value);
            }
            else
            {
                result.Append("*");
            }

            result.Append(", Description = ");

            // When Description is null the format string is just *, which has no placeholder, so
            // the null argument is ignored.
            result.AppendFormat(this.Description != null ? "'{0}'" : "*", this.Description);

            result.Append("]");

            return result.ToString();
        }

        #endregion
    }

    /// <summary>
    /// Represents a collection of alerts.
    /// </summary>
    [CollectionDataContract(Namespace = Constants.DeviceContractsNamespace, ItemName = "Alert")]
    public class Alerts : List<Alert>, IEquatable<Alerts>
    {
        public Alerts()
        {
        }

        /// <summary>
        /// Rows are converted one by one, and only alerts that AcceptAlert passes are added, so
        /// excluded alerts never enter the collection.
        /// </summary>
        public Alerts(DataTable alerts)
        {
            alerts.IfNotNull(
                source => AddRange(source.AsEnumerable().Select(dataRow => new Alert(dataRow)).Where(alert => AcceptAlert(alert))));
        }

        /// <summary>
        /// Parsed once on first access and shared by all instances; a failure in the factory is
        /// cached by Lazy and rethrown on later accesses.
        /// </summary>
        private static readonly Lazy<List<AlertExclusion>> AlertExclusions =
            new Lazy<List<AlertExclusion>>(
                () => BaseContract.FromJson<List<AlertExclusion>>(Files.AlertExclusions));

        /// <summary>
        /// Returns false as soon as any exclusion matches, and the first matching rule is the one
        /// logged.
        /// </summary>
        internal static bool AcceptAlert(Alert alert)
        {
            var alertExclusion = AlertExclusions.Value.FirstOrDefault(exclusion => exclusion.IsMatch(alert));

            if (alertExclusion != null)
            {
                Logger.LogVerbose("[Alerts] (AcceptAlert) Alert excluded by rule: {0}.", alertExclusion);

                return false;
            }

            return true;
        }

        public bool Equals(Alerts other)
        {
            if (other == null || other.GetType() != this.GetType())
            {
                return false;
            }

            // Order and duplicates are ignored: Except works on distinct items, so {A, A, B}
            // equals {A, B, B}; it runs both ways, so {A, A} does not equal {A, B}.
            return Count == other.Count && !this.Except(other).Any() && !other.Except(this).Any();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Alerts);
        }

        /// <summary>
        /// Only the count is hashed because Equals ignores order, and equal collections always have
        /// equal counts; as a result, collections of the same size share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Count;
        }
    }
}
