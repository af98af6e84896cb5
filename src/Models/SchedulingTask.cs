/*
 * A stored clock action whose cancel and alarm flags raise PropertyChanged through SetProperty
 * when their value actually changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SQLite;

namespace EvriRex.Models
{
    /// <summary>
    /// One clock-in (ActionType 0) or clock-out (1) to post at OnTime; Id is AFM + yyMMddHHmm.
    /// </summary>
    public class SchedulingTask : ObservableObject
    {
        private bool isCancelled;
        private bool isAlarmSet;

        [PrimaryKey]
        public string Id { get; set; }
        public string Afm { get; set; }
        public string Name { get; set; }
        public string Sirname { get; set; }
        public int ActionType { get; set; }
        public DateTime OnTime { get; set; }
        public bool IsExcuted { get; set; }
        public bool IsCancelled { get => isCancelled; set => SetProperty(ref isCancelled, value); }

        /// <summary>
        /// Not stored in SQLite, so it is false whenever a task is read back.
        /// </summary>
        [Ignore]
        public bool IsAlarmSet { get => isAlarmSet; set => SetProperty(ref isAlarmSet, value); }
    }
}
