using SQLite;

namespace EvriRex.Models
{
    /// <summary>
    /// One employee's week: each day "HH:mm-HH:mm", optionally "|HH:mm-HH:mm". Week B rows have Afm "AFM_B".
    /// </summary>
    public class ScheduleWeek
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Afm { get; set; }
        public string Monday { get; set; }
        public string Tuesday { get; set; }
        public string Wednesday { get; set; }
        public string Thursday { get; set; }
        public string Friday { get; set; }
        public string Saturday { get; set; }
        public string Sunday { get; set; }
    }
}
