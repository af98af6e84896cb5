namespace EvriRex.Models
{
    /// <summary>
    /// A task with the outcome of its submission, as the history query returns it.
    /// </summary>
    public class WorkAttendenceRecord
    {
        public WorkAttendenceRecord() { }

        /// <summary>
        /// The task's record, before or without the registry's answer.
        /// </summary>
        public WorkAttendenceRecord(SchedulingTask task)
        {
            Id = task.Id;
            Afm = task.Afm;
            Name = task.Name;
            Sirname = task.Sirname;
            ActionType = task.ActionType;
            OnTime = task.OnTime;
            IsCancelled = task.IsCancelled;
            IsExcuted = task.IsExcuted;
        }

        public string Id { get; set; }
        public string Afm { get; set; }
        public string Name { get; set; }
        public string Sirname { get; set; }
        public int ActionType { get; set; }
        public DateTime OnTime { get; set; }
        public bool IsCancelled { get; set; }
        public bool IsExcuted { get; set; }
        public string ErganiId { get; set; }
        public string Protocol { get; set; }
        public DateTime? SubmitDate { get; set; }
        public DateTime? ExcutedAt { get; set; }
        public string DelayReason { get; set; }
    }
}
