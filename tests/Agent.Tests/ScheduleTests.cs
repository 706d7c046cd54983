/*
 * Checks how a schedule contract becomes a task-framework schedule: fixed intervals, cron
 * expressions, run-once, and calendar weekdays or month days turned into cron expressions. Next
 * runs are computed from a fixed local start time. Exactly one kind of schedule may be set, and
 * CreateTaskSchedule refuses conflicting or out-of-range values with InvalidOperationException.
 */
using System;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.Tasks;
using Xunit;
using TaskFramework = ElteLix.AssetManagement.Library.TaskFramework;

namespace ElteLix.ManagedPrintServices.Client.Agent.Tests
{
    public class ScheduleTests
    {
        /// <summary>
        /// A fixed local 10:00 start keeps every next-run result the same from run to run; results
        /// are passed through ToLocalTime before they are compared with it.
        /// </summary>
        private static readonly DateTime Monday = new DateTime(2026, 12, 14, 10, 0, 0, DateTimeKind.Local);

        [Fact]
        public void IntervalRunsEveryIntervalAndZeroMinutesDisables()
        {
            var schedule = new Schedule { Interval = new IntervalSchedule { Minutes = 15 } }.CreateTaskSchedule();
            // From 10:00, a 15-minute interval next runs at 10:15.
            Assert.Equal(Monday.AddMinutes(15), schedule.GetNextRun(Monday)?.ToLocalTime());

            var midnight = new Schedule { Interval = new IntervalSchedule { Minutes = 60, OffsetFromMidnight = true } }.CreateTaskSchedule();
            // Offsetting from midnight aligns a 60-minute interval to whole hours, so the next run
            // falls on minute 0 whatever the current time.
            Assert.Equal(0, midnight.GetNextRun(DateTime.Now)?.ToLocalTime().Minute);

            var contract = new Schedule { Interval = new IntervalSchedule { Minutes = 0 } };
            var disabled = contract.CreateTaskSchedule();
            // Zero minutes disables both the contract and the created schedule, which then has no
            // next run.
            Assert.False(contract.Enabled);
            Assert.False(disabled.Enabled);
            Assert.Null(disabled.GetNextRun(Monday));
        }

        [Fact]
        public void CronAndRunOnceComputeTheirNextRun()
        {
            var cron = new Schedule { Cron = new CronSchedule { Expression = "30 2 * * *" } }.CreateTaskSchedule();
            // At 10:00 today's 02:30 is already past, so the next run is 02:30 on the following
            // day.
            Assert.Equal(new DateTime(2026, 12, 15, 2, 30, 0), cron.GetNextRun(Monday)?.ToLocalTime());

            var once = (TaskFramework.CronSchedule)new Schedule { RunOnce = true }.CreateTaskSchedule();
            // Run-once becomes an every-minute cron, so from 10:00 it next runs at 10:01.
            Assert.Equal("* * * * *", once.Expression);
            Assert.Equal(Monday.AddMinutes(1), once.GetNextRun(Monday)?.ToLocalTime());
        }

        [Fact]
        public void CalendarByWeekdayAndByDayOfMonth()
        {
            var weekly = (TaskFramework.CronSchedule)new Schedule { Calendar = new CalendarSchedule { DayOfWeek = 3, TimeOfDay = "07:45" } }.CreateTaskSchedule();
            // Cron fields are minute, hour, day of month, month and weekday; weekday 3 is two days
            // after the Monday start, so the next run falls then at 07:45.
            Assert.Equal("45 7 * * 3", weekly.Expression);
            Assert.Equal(new DateTime(2026, 12, 16, 7, 45, 0), weekly.GetNextRun(Monday)?.ToLocalTime());

            var monthly = (TaskFramework.CronSchedule)new Schedule { Calendar = new CalendarSchedule { DayOfMonth = 1 } }.CreateTaskSchedule();
            // With no time of day the run is at midnight, and the first of this month has passed,
            // so the next run is the first of the next month.
            Assert.Equal("0 0 1 * *", monthly.Expression);
            Assert.Equal(new DateTime(2027, 1, 1), monthly.GetNextRun(Monday)?.ToLocalTime());
        }

        [Fact]
        public void WindowPastMidnightMovesTheWeekday()
        {
            bool crossed = false;
            // The chosen time varies from call to call, so 200 tries are made to see the midnight
            // crossing at least once.
            for (int i = 0; i < 200; i++)
            {
                var expression = ((TaskFramework.CronSchedule)new Schedule { Calendar = new CalendarSchedule { DayOfWeek = 6, TimeOfDay = "23:59-00:01" } }.CreateTaskSchedule()).Expression;
                // A window from 23:59 to 00:01 yields either Saturday at 23:59 or midnight, and a
                // time after midnight also moves weekday 6 to weekday 0.
                Assert.Contains(expression, new[] { "59 23 * * 6", "0 0 * * 0" });
                crossed |= expression == "0 0 * * 0";
            }

            Assert.True(crossed);
        }

        [Fact]
        public void InvalidCombinationsAreRefused()
        {
            // No kind of schedule is set.
            Assert.Throws<InvalidOperationException>(() => new Schedule().CreateTaskSchedule());
            // Two kinds are set together.
            Assert.Throws<InvalidOperationException>(() => new Schedule { Interval = new IntervalSchedule { Minutes = 5 }, Cron = new CronSchedule { Expression = "* * * * *" } }.CreateTaskSchedule());
            Assert.Throws<InvalidOperationException>(() => new Schedule { Interval = new IntervalSchedule { Minutes = -1 } }.CreateTaskSchedule());
            Assert.Throws<InvalidOperationException>(() => new Schedule { Cron = new CronSchedule { Expression = "not cron" } }.CreateTaskSchedule());
            // A weekday and a day of month are set together.
            Assert.Throws<InvalidOperationException>(() => new Schedule { Calendar = new CalendarSchedule { DayOfWeek = 1, DayOfMonth = 1 } }.CreateTaskSchedule());
            // A weekday window may cross midnight, but a day-of-month window may not.
            Assert.Throws<InvalidOperationException>(() => new Schedule { Calendar = new CalendarSchedule { DayOfMonth = 5, TimeOfDay = "23:00-01:00" } }.CreateTaskSchedule());
            // Weekday 7 is refused; the valid weekdays used above run from 0 to 6.
            Assert.Throws<InvalidOperationException>(() => new Schedule { Calendar = new CalendarSchedule { DayOfWeek = 7 } }.CreateTaskSchedule());
            // 24:00 is past the last valid time of day.
            Assert.Throws<InvalidOperationException>(() => new Schedule { Calendar = new CalendarSchedule { TimeOfDay = "24:00" } }.CreateTaskSchedule());
        }
    }
}
