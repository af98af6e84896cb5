/*
 * The constructor splits the stored text and hands each shift to ReadShift. ToText rebuilds the
 * text from whichever start-end pairs are complete, so text whose shifts both parse round-trips.
 */
namespace EvriRex.Models
{
    /// <summary>
    /// One day of a ScheduleWeek: up to two shifts, read from and written as "HH:mm-HH:mm|HH:mm-HH:mm".
    /// </summary>
    public class DailyTime
    {
        public DailyTime(string title, string text)
        {
            Title = title;
            // Null text and empty pieces are dropped, so "" or "|" leave all four times null. A
            // third shift is ignored.
            var shifts = (text ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries);
            if (shifts.Length > 0)
                (OnWork, OffWork) = ReadShift(shifts[0]);
            if (shifts.Length > 1)
                (OnWork2, OffWork2) = ReadShift(shifts[1]);
        }

        public string Title { get; set; }
        public TimeSpan? OnWork { get; set; }
        public TimeSpan? OffWork { get; set; }
        public TimeSpan? OnWork2 { get; set; }
        public TimeSpan? OffWork2 { get; set; }

        /// <summary>
        /// Only complete start-end pairs are written; an empty day gives null.
        /// </summary>
        public string ToText()
        {
            var shifts = new List<string>();
            // The hh format drops whole days, so a time of 24 hours or more loses its day part.
            if (OnWork is TimeSpan on && OffWork is TimeSpan off)
                shifts.Add($"{on:hh\\:mm}-{off:hh\\:mm}");
            if (OnWork2 is TimeSpan on2 && OffWork2 is TimeSpan off2)
                shifts.Add($"{on2:hh\\:mm}-{off2:hh\\:mm}");
            return shifts.Count > 0 ? string.Join("|", shifts) : null;
        }

        private static (TimeSpan?, TimeSpan?) ReadShift(string shift)
        {
            var times = shift.Split('-');
            // A piece without exactly one '-' or with an unparsable time yields no shift. For
            // example, "08:00" gives (null, null), while "08:00-14:00" gives 8h and 14h.
            return times.Length == 2 && TimeSpan.TryParse(times[0], out var on) && TimeSpan.TryParse(times[1], out var off)
                ? (on, off) : (null, null);
        }
    }
}
