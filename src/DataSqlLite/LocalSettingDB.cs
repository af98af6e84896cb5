/*
 * Creates all the app's tables once and reads or saves the single LocalSetting row. The connection
 * is static: the Instance factory first runs the constructor, which assigns it, and only then
 * creates the tables. Any later new instance replaces the shared connection.
 */
using EvriRex.Models;
using SQLite;

namespace EvriRex.DataSqlLite
{
    public class LocalSettingDB : IDisposable
    {

        public static SQLiteAsyncConnection Database;

        public static readonly AsyncLazy<LocalSettingDB> Instance = new AsyncLazy<LocalSettingDB>(async () =>
        {
            var instance = new LocalSettingDB();

            // CreateTableAsync creates each table if it is missing or adds any new columns, so it
            // can run on every start.
            await Database.CreateTableAsync<LocalSetting>();
            await Database.CreateTableAsync<RegisterInfo>();
            await Database.CreateTableAsync<LoginInfo>();
            await Database.CreateTableAsync<Employee>();
            await Database.CreateTableAsync<ScheduleWeek>();
            await Database.CreateTableAsync<SchedulingTask>();
            await Database.CreateTableAsync<WorkRecordHis>();

            return instance;
        });

        public LocalSettingDB()
        {

            Database = new SQLiteAsyncConnection(Constants.DatabasePath, Constants.Flags, storeDateTimeAsTicks: true);

        }

        public async Task<LocalSetting> GetLocalSetting()
        {
            // Only the first row is read, and null is returned when none exists.
            return await Database.Table<LocalSetting>().FirstOrDefaultAsync();
        }


        public Task<int> Save(LocalSetting localSetting)
        {
            // An Id of 0 marks a setting that has not been stored yet, so it is inserted; any
            // other Id updates that row.
            if (localSetting.Id == 0)
                return Database.InsertAsync(localSetting);

            else
                return Database.UpdateAsync(localSetting);
        }
        public async void Dispose()
        {
            await Database.CloseAsync();
        }
    }
}
