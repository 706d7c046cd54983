/*
 * Maps a minutes-based repeat interval onto the task framework's interval schedule. Validate runs
 * first through the base CreateTaskSchedule and rejects negative minutes. ToTaskSchedule then
 * builds either a plain interval or one given the start of today as a second argument.
 */
using ElteLix.AssetManagement.Library.TaskFramework;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Resources;
using System;
using System.Runtime.Serialization;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.Tasks
{
    /// <summary>
    /// Defines a periodic interval at which a task should be executed.
    /// </summary>
    [DataContract(Namespace = "http://schemas.printagent.example/ManagedPrintServices/Client/Agent/Contracts/Tasks")]
    public class IntervalSchedule : BaseSchedule, IEquatable<IntervalSchedule>
    {
        /// <summary>
        /// Base classes are required by the framework and should not be used directly
        /// </summary>
        public IntervalSchedule() { }

        [DataMember(IsRequired = true, Order = 0)]
        public int Minutes
        {
            get; set;
        }

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public bool? OffsetFromMidnight
        {
            get; set;
        }

        #region BaseSchedule

        protected override ElteLix.AssetManagement.Library.TaskFramework.Schedule ToTaskSchedule()
        {
            // Null and false both take this plain-interval path.
            if (this.OffsetFromMidnight.GetValueOrDefault() == false)
            {
                return new ElteLix.AssetManagement.Library.TaskFramework.IntervalSchedule(TimeSpan.FromMinutes(this.Minutes));
            }

            // DateTime.Now.Date is local time with the clock part set to 00:00, so the value
            // depends on the machine's time zone and on the day the schedule is built.
            return new ElteLix.AssetManagement.Library.TaskFramework.IntervalSchedule(TimeSpan.FromMinutes(this.Minutes),
                                                                                            DateTime.Now.Date);
        }

        protected override void Validate()
        {
            // Zero passes here; Schedule.CreateTaskSchedule treats a zero interval as a disabled
            // schedule.
            if (this.Minutes < 0)
            {
                // This becomes the inner exception of the InvalidOperationException that
                // BaseSchedule.CreateTaskSchedule throws.
                throw new ArgumentOutOfRangeException(nameof(this.Minutes),
                                                      this.Minutes,
                                                      string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                    Strings.ErrorInvalidIntervalSchedule,
                                                                    this.Minutes));
            }
        }

        #endregion

        #region Overrides

        public override string ToString()
        {
            return string.Format("IntervalSchedule: {0} minutes", this.Minutes);
        }

        #endregion

        #region Equals

        public bool Equals(IntervalSchedule other)
        {
            if (other == null || other.GetType() != this.GetType())
            {
                return false;
            }

            // Compares both fields; the nullable flag matches only on the same value or when both
            // are null.
            return (this.Minutes== other.Minutes) &&
                   (this.OffsetFromMidnight == other.OffsetFromMidnight);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as IntervalSchedule);
        }

        public override int GetHashCode()
        {
            // XOR of the two hashes; both fields also feed Equals, so equal instances give equal
            // hashes.
            return this.Minutes.GetHashCode() ^
                   this.OffsetFromMidnight.GetHashCode();
        }

        #endregion
    }
}
