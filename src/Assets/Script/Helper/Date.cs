using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace DStore
{
    /// <summary>
    /// Dates as the game reads, compares and shows them (RallaLin.Date is the same class).
    ///
    /// The server sends dates as JavaScript ISO strings in UTC, "2026-12-10T18:21:05.000Z"
    /// (what toISOString gives). ParseDateTime turns them into local time (Kind Local), the clock
    /// of DateTime.Now and DNetworkManager.Now, which every caller compares them with;
    /// DateTimeToJsString writes a date back in that UTC form.
    ///
    /// Clocks:
    /// - IsToday, FriendGiftDayDiff: the local clock; a day starts at the update hour the caller gives
    ///   (default_update_hour from the config when none is given).
    /// - BeforeDay, NextDay: the UTC clock. Their callers give the update hour minus 8 (the game's
    ///   hours are UTC+8) and add the 8 hours back themselves; these return UTC dates (Kind Utc).
    /// - DateTimeToTime: the UTC clock, for the same reason (its caller adds the 8 hours).
    /// - Periods (DateData week/hour): the local clock, like the promotion dates that
    ///   ParseLocalDateTime reads.
    /// - Differences (TimeDiff, DateDiff, DayDiff, the "one" strings) compare both sides in UTC,
    ///   so local and UTC dates mix safely.
    /// </summary>
    public class Date
    {
        private const string JS_FORMAT = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'";
        private const string STRING_FORMAT = "yyyy-MM-dd HH:mm:ss";
        private const string DATE_FORMAT = "yyyy/MM/dd";
        private const string FULL_DATE_FORMAT = "yyyy/MM/dd HH:mm";
        private const string TIME_FORMAT = "HH:mm";

        #region Parse and format

        /// <summary>
        /// A date from the server: an ISO string with "Z" (or an offset) becomes that moment in local time;
        /// a string without a zone ("yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd") is read as local time; none (a
        /// birthday never set) is DateTime.MinValue.
        /// </summary>
        public static DateTime ParseDateTime(string date)
        {
            if (string.IsNullOrEmpty(date)) return DateTime.MinValue;
            return DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AllowWhiteSpaces);
        }

        /// <summary>
        /// A wall-clock date (promotion start/end): the digits as written, taken as local time;
        /// a "Z" or an offset in the string is not applied.
        /// </summary>
        public static DateTime ParseLocalDateTime(string date)
        {
            DateTimeOffset offsetDate = DateTimeOffset.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AllowWhiteSpaces);
            return DateTime.SpecifyKind(offsetDate.DateTime, DateTimeKind.Local);
        }

        /// <summary>"2026-12-10T18:21:05.000Z": the date in UTC, as JavaScript's toISOString writes it.</summary>
        public static string DateTimeToJsString(DateTime date)
        {
            return date.ToUniversalTime().ToString(JS_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>"2026-12-10 18:21:05", the date as given.</summary>
        public static string DateTimeToString(DateTime date)
        {
            return date.ToString(STRING_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>"2026/12/10"</summary>
        public static string DateTimeToDateString(DateTime date)
        {
            return date.ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>"2026/12/10 18:21"</summary>
        public static string DateTimeToFullDateString(DateTime date)
        {
            return date.ToString(FULL_DATE_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>"18:21" on the UTC clock (the caller shifts the date to the game's hours first).</summary>
        public static string DateTimeToTime(DateTime date)
        {
            return date.ToUniversalTime().ToString(TIME_FORMAT, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Digits

        /// <summary>Seconds as "mm:ss".</summary>
        public static string TimeToTwoDigital(int seconds)
        {
            return (seconds / 60).ToString("00") + ":" + (seconds % 60).ToString("00");
        }

        /// <summary>Seconds as "hh:mm:ss".</summary>
        public static string TimeToThreeDigital(int seconds)
        {
            return (seconds / 3600).ToString("00") + ":" + (seconds / 60 % 60).ToString("00") + ":" + (seconds % 60).ToString("00");
        }

        /// <summary>A length in seconds (a voice message) as "mm:ss".</summary>
        public static string TimeToMsDigital(float seconds)
        {
            return TimeToTwoDigital(Mathf.FloorToInt(seconds));
        }

        /// <summary>A length in seconds written as text (a voice message's msg) as "mm:ss".</summary>
        public static string TimeToMsDigital(string seconds)
        {
            return TimeToMsDigital(float.Parse(seconds, CultureInfo.InvariantCulture));
        }

        /// <summary>An hour of the day as "04:00".</summary>
        public static string TimeToDayHour(int hour)
        {
            return hour.ToString("00") + ":00";
        }

        /// <summary>The name of a weekday, 0 (or 7) Sunday to 6 Saturday, as DayOfWeek counts.</summary>
        public static string GetDayOfWeek(int day)
        {
            return LanguageManager.GetText("day_of_week_" + (day % 7));
        }

        #endregion

        #region Before / after strings

        /// <summary>"3 hours ago": how long ago the date was, in its largest unit.</summary>
        public static string DateTimeToBeforeOneString(DateTime date)
        {
            return LanguageManager.GetText("time_before_one", OneUnitString(Span(date, DNetworkManager.Now)));
        }

        /// <summary>"in 3 hours": how long until the date, in its largest unit.</summary>
        public static string DateTimeToAfterOneString(DateTime date)
        {
            return LanguageManager.GetText("time_after_one", OneUnitString(Span(DNetworkManager.Now, date)));
        }

        /// <summary>"3 hours left": the time left until the date (a sale's end), in its largest unit.</summary>
        public static string DateTimeToLeftOneString(DateTime date)
        {
            return LanguageManager.GetText("time_left_one", OneUnitString(Span(DNetworkManager.Now, date)));
        }

        /// <summary>"refreshes in 3 hours": the time until the next update, in its largest unit.</summary>
        public static string DateTimeToAfterUpdateOneString(DateTime date)
        {
            return LanguageManager.GetText("time_after_update_one", OneUnitString(Span(DNetworkManager.Now, date)));
        }

        /// <summary>"3 hours": the time from one date to the other, in its largest unit.</summary>
        public static string DateTimeToOneString(DateTime from, DateTime to)
        {
            return OneUnitString(Span(from, to));
        }

        /// <summary>"3 days 4 hours": the time until the date, in its two largest units.</summary>
        public static string DateTimeToTwoString(DateTime date)
        {
            TimeSpan span = Span(DNetworkManager.Now, date);
            if (span.TotalDays >= 1)
            {
                return UnitString("day", (int)span.TotalDays) + " " + UnitString("hour", span.Hours);
            }
            if (span.TotalHours >= 1)
            {
                return UnitString("hour", span.Hours) + " " + UnitString("minute", span.Minutes);
            }
            return UnitString("minute", span.Minutes) + " " + UnitString("second", span.Seconds);
        }

        private static string OneUnitString(TimeSpan span)
        {
            if (span.TotalDays >= 1)
            {
                return UnitString("day", (int)span.TotalDays);
            }
            if (span.TotalHours >= 1)
            {
                return UnitString("hour", span.Hours);
            }
            if (span.TotalMinutes >= 1)
            {
                return UnitString("minute", span.Minutes);
            }
            return UnitString("second", span.Seconds);
        }

        // "time_unit_day" ... "time_unit_second", each with {0} for the count.
        private static string UnitString(string unit, int count)
        {
            return LanguageManager.GetText("time_unit_" + unit, count.ToString());
        }

        // The length of time between two dates, never negative.
        private static TimeSpan Span(DateTime from, DateTime to)
        {
            return (to.ToUniversalTime() - from.ToUniversalTime()).Duration();
        }

        #endregion

        #region Days

        /// <summary>Is the date in the same game day as DNetworkManager.Now, a day starting at default_update_hour.</summary>
        public static bool IsToday(DateTime date)
        {
            return IsToday(date, ConfigManager.GetData("default_update_hour").AsInt);
        }

        /// <summary>Is the date in the same game day as DNetworkManager.Now, a day starting at that hour (local clock).</summary>
        public static bool IsToday(DateTime date, int hour)
        {
            return IsToday(date, DNetworkManager.Now, hour);
        }

        /// <summary>Are both dates in the same day, a day starting at that hour (local clock).</summary>
        public static bool IsToday(DateTime date, DateTime now, int hour)
        {
            return DayIndex(ToLocal(date), hour) == DayIndex(ToLocal(now), hour);
        }

        /// <summary>How many game days (starting at default_update_hour) have begun since the date, 0 on the same day.</summary>
        public static int FriendGiftDayDiff(DateTime date)
        {
            int hour = ConfigManager.GetData("default_update_hour").AsInt;
            return (int)(DayIndex(ToLocal(DNetworkManager.Now), hour) - DayIndex(ToLocal(date), hour));
        }

        /// <summary>Whole days between the date and now, either way.</summary>
        public static int DayDiff(DateTime date)
        {
            return (int)Span(date, DNetworkManager.Now).TotalDays;
        }

        /// <summary>The start of the day holding the date, a day starting at that hour of the UTC clock (a UTC date).</summary>
        public static DateTime BeforeDay(DateTime date, int hour)
        {
            long day = DayIndex(date.ToUniversalTime(), hour);
            return new DateTime(day * TimeSpan.TicksPerDay + hour * TimeSpan.TicksPerHour, DateTimeKind.Utc);
        }

        /// <summary>The start of the day after the one holding the date, a day starting at that hour of the UTC clock (a UTC date).</summary>
        public static DateTime NextDay(DateTime date, int hour)
        {
            return BeforeDay(date, hour).AddDays(1);
        }

        /// <summary>
        /// "to - from" in whole units, cut toward zero (as moment's diff): "months", any other unit counts days.
        /// </summary>
        public static int DateDiff(DateTime to, DateTime from, string unit)
        {
            DateTime toUtc = to.ToUniversalTime();
            DateTime fromUtc = from.ToUniversalTime();
            switch (unit)
            {
                case "months":
                    return MonthDiff(toUtc, fromUtc);
                default:
                    return (int)(toUtc - fromUtc).TotalDays;
            }
        }

        /// <summary>Whole units from the date until now (see DateDiff(DateTime, DateTime, string)).</summary>
        public static int DateDiff(DateTime date, string unit)
        {
            return DateDiff(DNetworkManager.Now, date, unit);
        }

        /// <summary>Seconds between two dates, either way.</summary>
        public static float TimeDiff(DateTime from, DateTime to)
        {
            return (float)Span(from, to).TotalSeconds;
        }

        /// <summary>Seconds between now and the date, either way.</summary>
        public static float TimeDiff(DateTime date)
        {
            return TimeDiff(DNetworkManager.Now, date);
        }

        private static int MonthDiff(DateTime to, DateTime from)
        {
            int months = (to.Year - from.Year) * 12 + to.Month - from.Month;
            if (to >= from && from.AddMonths(months) > to)
            {
                months--;
            }
            else if (to < from && from.AddMonths(months) < to)
            {
                months++;
            }
            return months;
        }

        // Which day the date falls in, a day starting at that hour: whole days since 0001-01-01 at that hour.
        private static long DayIndex(DateTime date, int hour)
        {
            long ticks = date.Ticks - hour * TimeSpan.TicksPerHour;
            if (ticks < 0)
            {
                return (ticks + 1) / TimeSpan.TicksPerDay - 1;
            }
            return ticks / TimeSpan.TicksPerDay;
        }

        // A UTC date on the local clock; local and unspecified dates are taken as they are.
        private static DateTime ToLocal(DateTime date)
        {
            return date.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date;
        }

        #endregion

        #region Periods

        /// <summary>
        /// The weekly windows of a week and hour list: week holds weekdays 1 (Monday) to 7 (Sunday),
        /// hour holds start and end hours in pairs (a lone last start runs to 24; an end not after its start
        /// runs into the next day). Each window is [[startWeekday, startHour], [endWeekday, endHour]].
        /// </summary>
        public static List<List<List<int>>> WeekAndHourToPeriod(List<int> week, List<int> hour)
        {
            List<List<List<int>>> period = new List<List<List<int>>>();
            foreach (int day in week)
            {
                for (int i = 0; i < hour.Count; i += 2)
                {
                    int start = hour[i];
                    int end = i + 1 < hour.Count ? hour[i + 1] : 24;
                    int endDay = day;
                    if (end <= start)
                    {
                        endDay = day % 7 + 1;
                    }
                    period.Add(new List<List<int>>
                    {
                        new List<int> { day, start },
                        new List<int> { endDay, end }
                    });
                }
            }
            return period;
        }

        /// <summary>The same windows in week order, with windows that touch or overlap joined into one.</summary>
        public static List<List<List<int>>> WeekAndHourToCombinePeriod(List<int> week, List<int> hour)
        {
            List<List<List<int>>> period = WeekAndHourToPeriod(week, hour);
            period.Sort((a, b) => WeekHour(a[0]).CompareTo(WeekHour(b[0])));

            List<List<List<int>>> combine = new List<List<List<int>>>();
            foreach (List<List<int>> window in period)
            {
                if (combine.Count > 0)
                {
                    List<List<int>> last = combine[combine.Count - 1];
                    int lastStart = WeekHour(last[0]);
                    int lastEnd = WeekHour(last[1]);
                    if (lastEnd > lastStart && WeekHour(window[0]) <= lastEnd)
                    {
                        int end = WeekHour(window[1]);
                        if (end < WeekHour(window[0]) || end > lastEnd)
                        {
                            last[1] = new List<int>(window[1]);
                        }
                        continue;
                    }
                }
                combine.Add(new List<List<int>> { new List<int>(window[0]), new List<int>(window[1]) });
            }
            return combine;
        }

        /// <summary>Is DNetworkManager.Now within start and end and, when there are windows, inside one of them.</summary>
        public static bool CheckInPeriod(DateTime start, DateTime end, List<List<List<int>>> period)
        {
            return CheckInPeriod(DNetworkManager.Now, start, end, period);
        }

        /// <summary>Is now within start and end and, when there are windows, inside one of them.</summary>
        public static bool CheckInPeriod(DateTime now, DateTime start, DateTime end, List<List<List<int>>> period)
        {
            if (now < start || now >= end)
            {
                return false;
            }
            if (period.Count == 0)
            {
                return true;
            }
            double nowHour = WeekHour(now);
            foreach (List<List<int>> window in period)
            {
                int windowStart = WeekHour(window[0]);
                int windowEnd = WeekHour(window[1]);
                if (windowEnd > windowStart)
                {
                    if (nowHour >= windowStart && nowHour < windowEnd)
                    {
                        return true;
                    }
                }
                else if (nowHour >= windowStart || nowHour < windowEnd)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Is now inside the dates and windows of a discount (or any dated data).</summary>
        public static bool CheckInPeriod(DateTime now, GameData.DateData data)
        {
            return CheckInPeriod(now, data.startDate, data.endDate, data.period);
        }

        /// <summary>
        /// The next moment after DNetworkManager.Now at which the data goes in or out of its period:
        /// its start, its end, or the edge of one of its weekly windows; DateTime.MaxValue when none comes.
        /// </summary>
        public static DateTime GetUpdateDate(GameData.DateData data)
        {
            DateTime now = DNetworkManager.Now;
            DateTime next = DateTime.MaxValue;
            if (data.startDate > now)
            {
                next = data.startDate;
            }
            if (data.endDate > now && data.endDate < next)
            {
                next = data.endDate;
            }
            if (now >= data.startDate && now < data.endDate)
            {
                DateTime weekStart = now.Date.AddDays(-(WeekDay(now) - 1));
                foreach (List<List<int>> window in data.combinePeriod)
                {
                    foreach (List<int> edge in window)
                    {
                        DateTime edgeDate = weekStart.AddHours(WeekHour(edge));
                        if (edgeDate <= now)
                        {
                            edgeDate = edgeDate.AddDays(7);
                        }
                        if (edgeDate < next)
                        {
                            next = edgeDate;
                        }
                    }
                }
            }
            return next;
        }

        // Weekday 1 (Monday) to 7 (Sunday).
        private static int WeekDay(DateTime date)
        {
            int day = (int)date.DayOfWeek;
            return day == 0 ? 7 : day;
        }

        // Hours since Monday 00:00 of a [weekday, hour] point.
        private static int WeekHour(List<int> point)
        {
            return (point[0] - 1) * 24 + point[1];
        }

        // Hours since Monday 00:00 of the date (local clock).
        private static double WeekHour(DateTime date)
        {
            return (WeekDay(date) - 1) * 24 + date.TimeOfDay.TotalHours;
        }

        #endregion
    }
}
