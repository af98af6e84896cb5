using SQLite;

namespace EvriRex.Models
{
    /// <summary>
    /// A task's submission to the labour registry, keyed by the task's Id.
    /// </summary>
    public class WorkRecordHis
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Afm { get; set; }
        public string Name { get; set; }
        public string Sirname { get; set; }
        public int ActionType { get; set; }
        public string ErganiId { get; set; }
        public string Protocol { get; set; }
        public DateTime? SubmitDate { get; set; }
        public DateTime? ExcutedAt { get; set; }
        public string DelayReason { get; set; }
    }
}
