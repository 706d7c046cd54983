using ElteLix.AssetManagement.Library.TaskFramework;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.Tasks
{
    /// <remarks>
    /// Best to keep this Contract "clean" (not something derived from the API class) so we can choose to change the underlying engine at anytime
    /// </remarks>
    [DataContract(Namespace = "http://schemas.printagent.example/ManagedPrintServices/Client/Agent/Contracts/Tasks")]
    public class CronSchedule : BaseCronSchedule, IEquatable<CronSchedule>
    {
        /// <summary>
        /// Base classes are required by the framework and should not be used directly
        /// </summary>
        public CronSchedule() { }

        [DataMember(IsRequired = true, Order = 0)]
        public string Expression
        {
            get; set;
        }

        #region BaseCronSchedule

        protected internal override string FormCronExpression()
        {
            // Passed through unchanged, so syntax errors appear only when the task framework
            // parses it.
            return this.Expression;
        }

        #endregion

        #region Overrides

        public override string ToString()
        {
            return "CronSchedule: " + this.Expression;
        }

        #endregion

        #region Equals

        public bool Equals(CronSchedule other)
        {
            if (other == null || other.GetType() != this.GetType())
            {
                return false;
            }

            // Compared ignoring case, as GetHashCode hashes.
            return string.Equals(this.Expression, other.Expression, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as CronSchedule);
        }

        public override int GetHashCode()
        {
            if (this.Expression == null)
            {
                return 0;
            }

            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Expression);
        }
        #endregion
    }
}
