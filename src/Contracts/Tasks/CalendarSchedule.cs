/*
 * Turns a calendar schedule (a time of day or a time range, plus an optional weekday or day of
 * month) into a five-field cron expression. FormCronExpression checks the property combination,
 * then builds the day-of-month, time and day-of-week fields. The time must come before the
 * weekday, because a random time picked from a range that runs past midnight moves the weekday
 * forward by one. Random times come from one process-wide Random guarded by a lock.
 */
using ElteLix.AssetManagement.Library.TaskFramework;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Logging;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Resources;
using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.Tasks
{
    /// <summary>
    /// A schedule that is based on the calendar day and time.
    /// </summary>
    [DataContract(Namespace = "http://schemas.printagent.example/ManagedPrintServices/Client/Agent/Contracts/Tasks")]
    public class CalendarSchedule : BaseCronSchedule, IEquatable<CalendarSchedule>
    {
        /// <remarks>
        /// Provides thread safety for sharing a single <see cref="Random"/> instance across the current process. See more
        /// https://msdn.microsoft.com/en-us/library/system.random%28v=vs.80%29.aspx
        /// </remarks>
        private static readonly Lazy<Random> Rng = new Lazy<Random>();

        /// <summary>
        /// Built once in the static constructor; it accepts "HH:mm" or "HH:mm-HH:mm" with hours 00
        /// to 23 and minutes 00 to 59, for example "08:30" or "22:00-02:00".
        /// </summary>
        private static readonly Regex TimeOfDayValidator;

        private const string TimeOfDayFromFormat = @"(?<hour_from>([01][0-9]|2[0-3])):(?<minute_from>[0-5][0-9])";
        private const string TimeOfDayToFormat = @"-(?<hour_to>([01][0-9]|2[0-3])):(?<minute_to>[0-5][0-9])";

        static CalendarSchedule()
        {
            // Both alternatives are anchored, so the whole string must match; a single time leaves
            // the hour_to and minute_to groups unmatched.
            TimeOfDayValidator = new Regex(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                                         "^{0}$|^{0}{1}$",
                                                         TimeOfDayFromFormat,
                                                         TimeOfDayToFormat));
        }

        /// <summary>
        /// Base classes are required by the framework and should not be used directly
        /// </summary>
        public CalendarSchedule() { }

        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string TimeOfDay
        {
            get; set;
        }

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public int? DayOfWeek
        {
            get; set;
        }

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public int? DayOfMonth
        {
            get; set;
        }

        public override string ToString()
        {
            return string.Format("CalendarSchedule: DayOfMonth={0}, DayOfWeek={1}, TimeOfDay={2}",
                                  this.DayOfMonth,
                                  this.DayOfWeek,
                                  this.TimeOfDay);
        }

        #region BaseCronSchedule

        /// <summary>
        /// Example: TimeOfDay "02:15" with DayOfWeek 1 gives "15 2 * * 1", and DayOfMonth 10 with
        /// no TimeOfDay gives "0 0 10 * *". A range draws a new random time, so each call can
        /// return a different expression.
        /// </summary>
        protected internal override string FormCronExpression()
        {
            this.ValidatePropertyCombinations();

            string qualifiedDayOfMonth = this.FormDayOfMonthPart();
            bool timeOffsetCrossesDayBoundary;
            string qualifiedTimeOfDay = this.FormTimeOfDayPart(out timeOffsetCrossesDayBoundary);
            string qualifiedDayOfWeek = this.FormDayOfWeekPart(timeOffsetCrossesDayBoundary);

            // ref: Minutes Hours DayOfMonth Months DayOfWeek
            return qualifiedTimeOfDay + " " + qualifiedDayOfMonth + " * " + qualifiedDayOfWeek;
        }

        private string FormDayOfMonthPart()
        {
            string qualifiedDayOfMonth = "*";

            if (this.DayOfMonth != null)
            {
                // Values outside 1 to 31 throw; a null DayOfMonth leaves the field as "*".
                if (this.DayOfMonth < 1 || this.DayOfMonth > 31)
                {
                    throw new ArgumentOutOfRangeException(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                        Strings.ErrorInvalidCalendarScheduleProperty,
                                                                        "DayOfMonth",
                                                                        this.DayOfMonth,
                                                                        Strings.CalendarScheduleDayOfMonthFormat));
                }

                qualifiedDayOfMonth = Convert.ToString(this.DayOfMonth, System.Globalization.CultureInfo.InvariantCulture);
            }

            return qualifiedDayOfMonth;
        }

        private string FormDayOfWeekPart(bool timeOfDayCrossesDayBoundary)
        {
            string qualifiedDayOfWeek = "*";

            if (this.DayOfWeek != null)
            {
                // Weekdays are numbered 0 to 6; a null weekday stays "*" and needs no shift.
                if (this.DayOfWeek < 0 || this.DayOfWeek > 6)
                {
                    throw new ArgumentOutOfRangeException(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                        Strings.ErrorInvalidCalendarScheduleProperty,
                                                                        "DayOfWeek",
                                                                        this.DayOfWeek,
                                                                        Strings.CalendarScheduleDayOfWeekFormat));
                }

                int dayOfWeek = this.DayOfWeek.Value;

                if (timeOfDayCrossesDayBoundary)
                {
                    // The chosen time fell after midnight, so the run belongs to the next weekday,
                    // wrapping 6 to 0: DayOfWeek 6 with "23:00-01:00" and a pick of 00:30 gives
                    // "30 0 * * 0".
                    dayOfWeek = (dayOfWeek + 1) % 7;
                }

                qualifiedDayOfWeek = Convert.ToString(dayOfWeek, System.Globalization.CultureInfo.InvariantCulture);
            }

            return qualifiedDayOfWeek;
        }

        private TimeSpan FormRandomTimeOfDay(TimeSpan start, TimeSpan end, out bool crossesDayBoundary)
        {
            crossesDayBoundary = false;

            // Equal ends such as "08:00-08:00" give exactly that time, with no random draw and no
            // day crossing.
            if (start == end)
            {
                return start;
            }

            TimeSpan oneDayTimeSpan = TimeSpan.FromDays(1);

            // A range running past midnight is unrolled onto a 48-hour line: "22:00-02:00" becomes
            // 22:00 to 26:00.
            if (end < start)
            {
                end += oneDayTimeSpan;
            }

            // A day of month is not moved forward the way a weekday is, so with DayOfMonth set,
            // any range reaching beyond midnight is rejected; "23:00-00:00" still passes because
            // its end becomes exactly 24:00.
            if (this.DayOfMonth != null && end > oneDayTimeSpan)
            {
                throw new ArgumentOutOfRangeException(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                    Strings.ErrorInvalidCalendarScheduleProperty,
                                                                    "TimeOfDay",
                                                                    this.TimeOfDay,
                                                                    Strings.CalendarScheduleTimeOfDayFormat));
            }

            TimeSpan randomTimeOfDay = CalendarSchedule.GenerateRandomTimeOfDay(start, end);

            // Picks at or past 24:00 belong to the following day: a pick of 25:10 becomes 01:10,
            // and the crossing flag is set.
            if (randomTimeOfDay >= oneDayTimeSpan)
            {
                crossesDayBoundary = true;
                randomTimeOfDay -= oneDayTimeSpan;
            }

            return randomTimeOfDay;
        }

        private string FormTimeOfDayPart(out bool crossesDayBoundary)
        {
            crossesDayBoundary = false;
            // Cron fields are minutes then hours, so "0 0" is midnight, which is used when only a
            // day is given.
            string qualifiedTimeOfDay = "0 0";

            if (this.TimeOfDay != null)
            {
                Match timeOfDayMatch = TimeOfDayValidator.Match(this.TimeOfDay);

                if (!timeOfDayMatch.Success)
                {
                    throw new ArgumentOutOfRangeException(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                        Strings.ErrorInvalidCalendarScheduleProperty,
                                                                        "TimeOfDay",
                                                                        this.TimeOfDay,
                                                                        Strings.CalendarScheduleTimeOfDayFormat));
                }

                // Turns a named group into an int, or into null when that group took no part in
                // the match.
                Func<string, int?> convertToNullableInteger = (groupName) =>
                {
                    Group matchedGroup = timeOfDayMatch.Groups[groupName];

                    if (!matchedGroup.Success)
                    {
                        return null;
                    }

                    return Convert.ToInt32(matchedGroup.Value, System.Globalization.CultureInfo.InvariantCulture);
                };

                int? fromHours = convertToNullableInteger("hour_from");
                int? fromMinutes = convertToNullableInteger("minute_from");
                int? toHours = convertToNullableInteger("hour_to");
                int? toMinutes = convertToNullableInteger("minute_to");

                // For a single time these are the final hours and minutes; a range replaces them
                // below.
                int hours = fromHours.GetValueOrDefault();
                int minutes = fromMinutes.GetValueOrDefault();

                if (toHours != null && toMinutes != null)
                {
                    TimeSpan randomTimeOfDay = this.FormRandomTimeOfDay(new TimeSpan(fromHours.GetValueOrDefault(), fromMinutes.GetValueOrDefault(), 0),
                                                                        new TimeSpan(toHours.Value, toMinutes.Value, 0),
                                                                        out crossesDayBoundary);

                    // The log records which time within the range this expression uses.
                    Logger.Log("[CalendarSchedule] The random time of day '{0:D2}:{1:D2}' was chosen between the range '{2}'.",
                                randomTimeOfDay.Hours,
                                randomTimeOfDay.Minutes,
                                this.TimeOfDay);

                    hours = randomTimeOfDay.Hours;
                    minutes = randomTimeOfDay.Minutes;
                }

                // Minutes come first to match the cron field order.
                qualifiedTimeOfDay = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                                    "{0} {1}",
                                                    minutes,
                                                    hours);
            }

            return qualifiedTimeOfDay;
        }

        private static TimeSpan GenerateRandomTimeOfDay(TimeSpan start, TimeSpan end)
        {
            // Random is not thread-safe, so every draw locks the shared instance.
            lock (CalendarSchedule.Rng.Value)
            {
                // Next(n) returns 0 to n-1, so the end minute itself is never picked:
                // "22:00-02:00" gives 1320 plus 0 to 239 minutes, that is 22:00 to 25:59.
                return TimeSpan.FromMinutes(start.TotalMinutes + CalendarSchedule.Rng.Value.Next((int)(end.TotalMinutes - start.TotalMinutes)));
            }
        }

        /// <remarks>
        /// To determine the intended schedule run frequency the schedule must always
        /// contain TimeOfDay and either DayOfWeek or DayOfMonth.
        /// </remarks>
        private void ValidatePropertyCombinations()
        {
            // Throws when nothing at all is set, or when both DayOfWeek and DayOfMonth are set.
            // TimeOfDay alone, a day alone, or a time with one kind of day all pass.
            if ((this.TimeOfDay == null && this.DayOfWeek == null && this.DayOfMonth == null) ||
                (this.DayOfWeek != null && this.DayOfMonth != null))
            {
                throw new InvalidOperationException(Strings.ErrorInvalidCalendarSchedule);
            }
        }
        #endregion

        #region IEquatable

        public bool Equals(CalendarSchedule other)
        {
            // Requires the exact same runtime type, so a derived instance never equals a base one.
            if (other == null || other.GetType() != this.GetType())
            {
                return false;
            }

            // TimeOfDay compares ignoring case; the day values compare as nullable ints, so null
            // equals only null.
            return string.Equals(this.TimeOfDay, other.TimeOfDay, StringComparison.OrdinalIgnoreCase) &&
                   this.DayOfWeek == other.DayOfWeek &&
                   this.DayOfMonth == other.DayOfMonth;
        }

        public override bool Equals(object obj)
        {
            // The as-cast turns any argument that is not a CalendarSchedule into null, which
            // yields false.
            return this.Equals(obj as CalendarSchedule);
        }

        public override int GetHashCode()
        {
            // A null nullable int hashes to 0, the same as a null TimeOfDay.
            return (this.TimeOfDay != null ? this.TimeOfDay.GetHashCode() : 0) ^
                   this.DayOfWeek.GetHashCode() ^
                   this.DayOfMonth.GetHashCode();
        }

        #endregion
    }
}
