// Stand-in for the maker's ElteLix.AssetManagement library (not available): the task framework's
// schedules, which compute their next run (cron parsing by the Cronos package), and the task
// action contracts.
namespace ElteLix.AssetManagement.Library.TaskFramework
{
    using System;
    using System.Runtime.Serialization;
    using System.Threading;
    using Cronos;

    public abstract class Schedule
    {
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Windows or IANA time zone id; null means local time.
        /// </summary>
        public string TimeZone { get; set; }

        /// <summary>
        /// The next run after the given time, or null when the schedule is disabled or has no
        /// further run.
        /// </summary>
        public DateTime? GetNextRun(DateTime after)
        {
            return this.Enabled ? this.NextRun(after.ToUniversalTime(), this.TimeZone == null ? TimeZoneInfo.Local : TimeZoneInfo.FindSystemTimeZoneById(this.TimeZone)) : null;
        }

        protected abstract DateTime? NextRun(DateTime afterUtc, TimeZoneInfo zone);
    }

    public class CronSchedule : Schedule
    {
        private readonly CronExpression cron;

        public CronSchedule(string expression)
        {
            this.cron = CronExpression.Parse(expression);
            this.Expression = expression;
        }

        public string Expression { get; }

        protected override DateTime? NextRun(DateTime afterUtc, TimeZoneInfo zone) =>
            this.cron.GetNextOccurrence(DateTime.SpecifyKind(afterUtc, DateTimeKind.Utc), zone);
    }

    public class IntervalSchedule : Schedule
    {
        public IntervalSchedule(TimeSpan interval)
            : this(interval, null)
        {
        }

        public IntervalSchedule(TimeSpan interval, DateTime? start)
        {
            this.Interval = interval;
            this.Start = start;
        }

        public TimeSpan Interval { get; }

        /// <summary>
        /// The time runs are counted from; without it the first run is one interval away.
        /// </summary>
        public DateTime? Start { get; }

        protected override DateTime? NextRun(DateTime afterUtc, TimeZoneInfo zone)
        {
            if (this.Interval <= TimeSpan.Zero)
            {
                return null;
            }

            if (this.Start == null)
            {
                return afterUtc + this.Interval;
            }

            DateTime startUtc = this.Start.Value.ToUniversalTime();
            if (afterUtc < startUtc)
            {
                return startUtc;
            }

            long intervals = (afterUtc - startUtc).Ticks / this.Interval.Ticks + 1;
            return startUtc + TimeSpan.FromTicks(intervals * this.Interval.Ticks);
        }
    }

    public class TaskSchedule
    {
    }

    [DataContract]
    public class TaskExecutionHistory
    {
    }

    public interface ITaskActionExecutionHandler
    {
        void Execute(object configuration, CancellationTokenSource cancellationTokenSource);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TaskActionConfigurationAttribute : Attribute
    {
    }
}

namespace ElteLix.AssetManagement.Library.Utilities
{
}
