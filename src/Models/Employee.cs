using SQLite;

namespace EvriRex.Models
{
    public class Employee
    {
        [PrimaryKey]
        public string AFM { get; set; }
        /// <summary>
        /// The company's own number for the employee.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public string Sirname { get; set; }
        public int WorkingHoursPerWeek { get; set; }
        /// <summary>
        /// "1 ..." one fixed week, "2 ..." weeks A and B in turn.
        /// </summary>
        public string WorkPlan { get; set; }
        public int CurrentWeekNumber { get; set; }
        public string CurrentScheduleName { get; set; } = "A";
        public DateTime LastUpdateDate { get; set; }

        /// <summary>
        /// Reads a work card's QR text "erg|nm|AFM|surname|name"; null when it is no card.
        /// </summary>
        public static Employee FromCard(string qrCode)
        {
            var parts = qrCode?.Split('|');
            if (parts == null || parts.Length < 5 || parts[0] != "erg" || parts[1] != "nm")
                return null;
            return new Employee { AFM = parts[2].Trim(), Sirname = parts[3].Trim(), Name = parts[4].Trim() };
        }
    }
}
