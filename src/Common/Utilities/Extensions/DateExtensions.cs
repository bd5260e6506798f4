namespace Torritix.GalveVex.Common.Utilities.Extensions
{
    /// <summary>
    ///     Day arithmetic in the local time zone; a day begins at local midnight
    /// </summary>
    public static class DateExtensions
    {
        /// <summary>
        ///     The local calendar day of the instant
        /// </summary>
        public static DateOnly ToDateOnly(this DateTimeOffset value) => DateOnly.FromDateTime(value.LocalDateTime);

        /// <summary>
        ///     The local time zone's offset at the instant
        /// </summary>
        public static TimeSpan GetLocalUtcOffset(this DateTimeOffset value) => TimeZoneInfo.Local.GetUtcOffset(value);

        /// <summary>
        ///     00:00 of the day at the offset
        /// </summary>
        public static DateTimeOffset ToLocalMidnight(this DateOnly day, TimeSpan offset) =>
            new(day.ToDateTime(TimeOnly.MinValue), offset);

        /// <summary>
        ///     Each day after the start's own day whose local midnight is before the end, oldest first
        /// </summary>
        public static IEnumerable<DateOnly> DayRangeExclusive(this DateTimeOffset start, DateTimeOffset end)
        {
            for (var day = start.ToDateOnly().AddDays(1); new DateTimeOffset(day.ToDateTime(TimeOnly.MinValue)) < end; day = day.AddDays(1))
            {
                yield return day;
            }
        }
    }
}
