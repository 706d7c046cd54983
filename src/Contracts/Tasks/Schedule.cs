/*
 * Wraps one concrete schedule (interval, cron or calendar), or none when RunOnce is set, together
 * with shared Enabled and TimeZone settings. CreateTaskSchedule checks that choice and asks the
 * chosen sub-schedule to build the task framework schedule. It then copies Enabled and TimeZone
 * onto the result. Equality and hashing combine these settings with the sub-schedules' own Equals
 * and GetHashCode.
 */
using ElteLix.AssetManagement.Library.Communications;
using ElteLix.AssetManagement.Library.TaskFramework;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Resources;
using System;
using System.Runtime.Serialization;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.Tasks
{
    /// <summary>
    /// Defines tasks that run on a schedule, whether periodic, or one of a set of time/date periods
    /// </summary>
    [DataContract(Namespace = "http://schemas.printagent.example/ManagedPrintServices/Client/Agent/Contracts/Tasks")]
    public class Schedule : BaseDataContract, IEquatable<Schedule>
    {
        /// <summary>
        /// Base classes are required by the framework and should not be used directly
        /// </summary>
        public Schedule() { }

        /// <summary>
        /// Enables or disables a schedule.
        /// </summary>
        [DataMember(IsRequired = true, Order = 0)]
        public bool Enabled
        {
            // Defaults to true through InitializeDefaultValues; CreateTaskSchedule sets it to
            // false for a zero-minute interval.
            get; set;
        }

        /// <summary>
        /// Time zone that should be used to evaluate the schedule.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string TimeZone
        {
            // Passed to the framework schedule unchanged, including null.
            get; set;
        }

        /// <summary>
        /// Interval schedule.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 2)]
        public IntervalSchedule Interval
        {
            // Interval, Cron and Calendar share Order 2, and Validate allows at most one of them.
            get; set;
        }

        /// <summary>
        /// Cron schedule.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 2)]
        public CronSchedule Cron
        {
            get; set;
        }

        /// <summary>
        /// Calendar event schedule.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 2)]
        public CalendarSchedule Calendar
        {
            get; set;
        }

        /// <summary>
        /// Whether a task should run once.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 3)]
        public bool RunOnce
        {
            // With EmitDefaultValue false, a false value is left out of serialized output.
            get; set;
        }

        #region Task Schedule
        
        /// <summary>
        /// Transforms a DataContract schedule into a schedule object understood by the task framework.
        /// </summary>
        public ElteLix.AssetManagement.Library.TaskFramework.Schedule CreateTaskSchedule()
        {
            // Throws before anything is built when the sub-schedule count is wrong.
            this.Validate();

            ElteLix.AssetManagement.Library.TaskFramework.Schedule taskSchedule = null;

            if (this.Interval != null)
            {
                taskSchedule = this.Interval.CreateTaskSchedule();

                // A zero interval is accepted but switches the schedule off, and this change stays
                // on the contract object after the call.
                if (this.Interval.Minutes == 0)
                {
                    this.Enabled = false;
                }
            }

            // Validate permits one sub-schedule only, so these blocks never overwrite each other.
            if (this.Calendar != null)
            {
                taskSchedule = this.Calendar.CreateTaskSchedule();
            }

            if (this.Cron != null)
            {
                taskSchedule = this.Cron.CreateTaskSchedule();
            }

            // RunOnce with no sub-schedule becomes the cron expression "* * * * *", which matches
            // every minute.
            if (taskSchedule == null && this.RunOnce == true)
            {
                taskSchedule = new ElteLix.AssetManagement.Library.TaskFramework.CronSchedule("* * * * *");
            }

            // Final guard that throws when no schedule object was produced.
            if (taskSchedule == null)
            {
                throw new InvalidOperationException(Strings.ErrorInvalidSchedule);
            }

            // Set after building, so Enabled (including the zero-interval switch-off) and TimeZone
            // apply to whichever sub-schedule was used.
            taskSchedule.Enabled = this.Enabled;
            taskSchedule.TimeZone = this.TimeZone;

            return taskSchedule;
        }

        #endregion

        #region Overrides

        public override string ToString()
        {
            string state;

            // Checks Interval, Cron, Calendar and then RunOnce; a valid schedule takes only one
            // branch, and an empty state prints as "Enabled: True. ".
            if (this.Interval != null)
            {
                state = this.Interval.ToString();
            }
            else if (this.Cron != null)
            {
                state = this.Cron.ToString();
            }
            else if (this.Calendar != null)
            {
                state = this.Calendar.ToString();
            }
            else if (this.RunOnce != false)
            {
                state = "RunOnce";
            }
            else
            {
                state = "";
            }

            return string.Format("Enabled: {0}. {1}", this.Enabled, state);
        }

        protected override void InitializeDefaultValues()
        {
            // Base defaults are applied first, then Enabled is set to true.
            base.InitializeDefaultValues();

            this.Enabled = true;
        }

        private void Validate()
        {
            int schedulesCount = 0;

            if (this.Interval != null)
            {
                schedulesCount++;
            }

            if (this.Calendar != null)
            {
                schedulesCount++;
            }

            if (this.Cron != null)
            {
                schedulesCount++;
            }

            // Example: Interval plus Cron gives a count of 2 and throws; nothing set with RunOnce
            // false throws; nothing set with RunOnce true passes.
            if (schedulesCount > 1 || (schedulesCount == 0 && !this.RunOnce))
            {
                throw new InvalidOperationException(Strings.ErrorInvalidSchedule);
            }
        }
        
        #endregion

        #region Equals

        public bool Equals(Schedule other)
        {
            // Uses the same exact-type rule as the sub-schedules.
            if (other == null || other.GetType() != this.GetType())
            {
                return false;
            }

            // TimeZone compares ignoring case; sub-schedules compare through object.Equals, which
            // handles nulls and then calls their overrides.
            return this.Enabled == other.Enabled &&
                   string.Equals(this.TimeZone, other.TimeZone, StringComparison.OrdinalIgnoreCase) &&
                   object.Equals(this.Interval, other.Interval) &&
                   object.Equals(this.Cron, other.Cron) &&
                   object.Equals(this.Calendar, other.Calendar);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as Schedule);
        }

        public override int GetHashCode()
        {
            // TimeZone is hashed ignoring case to match Equals, and a missing part contributes 0.
            return this.Enabled.GetHashCode() ^
                   (this.TimeZone != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(this.TimeZone) : 0) ^
                   (this.Interval != null ? this.Interval.GetHashCode() : 0) ^
                   (this.Calendar != null ? this.Calendar.GetHashCode() : 0) ^
                   (this.Cron != null ? this.Cron.GetHashCode() : 0);
        }
        #endregion
    }
}
