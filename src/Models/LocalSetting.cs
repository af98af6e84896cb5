using EvriRex.DataSqlLite;
using SQLite;

namespace EvriRex.Models
{
    /// <summary>
    /// The device's own settings: the language and the labour registry connection.
    /// </summary>
    public class LocalSetting
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string DefaultLanguage { get; set; } = "en";
        public string ClientAmf { get; set; }
        public int ClientBranchId { get; set; }
        public string YekaUserName { get; set; }
        public string YekaUserType { get; set; } = "01";
        public string YekaPassword { get; set; }

        /// <summary>
        /// Inserts the row the first time (Id 0), updates it afterwards; waits for the write.
        /// </summary>
        public int Save()
        {
            return Task.Run(async () => await (await LocalSettingDB.Instance).Save(this)).Result;
        }
    }
}
