/*
 * Wraps one SQLite async connection that stores weekly schedules, scheduled attendance tasks and
 * their submission history. The connection is opened in the constructor from
 * Constants.DatabasePath and Constants.Flags, and every method shares it. ScheduleWeek rows are
 * looked up and deleted by an Afm prefix match. SchedulingTask rows are added, queued, paged,
 * cancelled, marked executed and deleted, and WorkRecordHis rows share the task Id so history
 * queries can left-join them. Several read methods catch exceptions, write the message to the
 * console and return an empty list or null instead.
 */
using EvriRex.Models;
using SQLite;

namespace EvriRex.DataSqlLite
{
    public class ScheduleDb: IDisposable
    {
        

        public SQLiteAsyncConnection Database;



        public ScheduleDb()
        {

            Database = new SQLiteAsyncConnection(Constants.DatabasePath, Constants.Flags);


        }

        /// <summary>
        /// Existence is checked by exact Afm: a new Afm inserts the row and an existing one updates
        /// it, and each path returns the count of affected rows.
        /// </summary>
        public async Task<int> SaveItemAsync(ScheduleWeek info)
        {
            var record = await Database.Table<ScheduleWeek>().Where(w => w.Afm == info.Afm).FirstOrDefaultAsync();
            if (record == null)
            {
                return await Database.InsertAsync(info);
            }
            else
            {
                return await Database.UpdateAsync(info);
            }
        }

        public async Task<List<ScheduleWeek>> GetScheduleWeekByAfm(string afm)
        {
            try
            {
                // Appending % makes LIKE a prefix match, so afm "12" also returns rows for "123";
                // on any exception an empty list is returned.
                string searchPattern = afm + '%';
                return await Database.QueryAsync<ScheduleWeek>("SELECT * FROM ScheduleWeek WHERE Afm LIKE ? ORDER BY Afm", searchPattern);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return new List<ScheduleWeek>();
        }

        public async Task<SchedulingTask> GetSchedulingTaskById(string id)
        {
            return await Database.Table<SchedulingTask>().Where(s => s.Id.Equals(id)).FirstOrDefaultAsync();
        }
        public async Task<bool> IsExistSchedulingTaskById(string Id)
        {
            var resultCount = await Database.ExecuteScalarAsync<int>("Select COUNT(Id) from SchedulingTask where Id=?", Id);
            return resultCount > 0;
        }

        /// <summary>
        /// Only tasks whose Id is not yet stored are inserted, and existing rows are left
        /// untouched; the result sums the inserted rows. Each check runs after the previous insert,
        /// so a duplicate Id later in the same list is skipped.
        /// </summary>
        public async Task<int> SaveSchedulingTasksAsync(List<SchedulingTask> schedulingTasks)
        {
            var result = 0;
            foreach (var task in schedulingTasks)
            {
                bool isExist = await IsExistSchedulingTaskById(task.Id);
                if (!isExist)
                {
                    result += await Database.InsertAsync(task);
                }
            }
            return result;


        }

        /// <summary>
        /// Removes only tasks scheduled after the current time; past tasks and WorkRecordHis rows
        /// stay.
        /// </summary>
        public async Task<int> DeleteSchedulingTasks()
        {
            return await Database.ExecuteAsync("DELETE FROM SchedulingTask where OnTime>?", DateTime.Now);
        }

        public async Task<List<ScheduleWeek>> getAllScheduleWeek()
        {
            try
            {

                return await Database.Table<ScheduleWeek>().ToListAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return new List<ScheduleWeek>();
        }

        public async Task<int> DeleteScheduleWeekAsync(string afm)
        {
            // Same prefix rule as the lookup: every week whose Afm starts with afm is deleted.
            return await Database.ExecuteAsync("DELETE FROM ScheduleWeek WHERE Afm LIKE ?", afm + '%');
        }

        public async Task<int> DeleteScheduleWeekAsync(ScheduleWeek scheduleWeek)
        {
            return await Database.DeleteAsync(scheduleWeek);
        }

        #region SchedulingTask
        public async Task<List<SchedulingTask>> GetSchedulingTasks(int skip,int take)
        {
            try
            {
                // Pages pending future tasks by time, and cancelled ones are still included. With
                // skip 20 and take 10 it returns the 21st to 30th matches, or null if the query
                // throws.
                return await Database.QueryAsync<SchedulingTask>("Select * from SchedulingTask where IsExcuted<>? and OnTime>? order by OnTime LIMIT ? OffSet ?",true,DateTime.Now,take,skip);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return null;
        }

        public async Task<List<SchedulingTask>> GetSchedulingQueue()
        {
            try
            {
                // Unlike the paged list, this ignores time and excludes cancelled tasks, giving
                // every not-yet-executed active task in time order.
                return await Database.QueryAsync<SchedulingTask>("Select * from SchedulingTask where IsExcuted<>? and IsCancelled=? order by OnTime", true,false);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return null;
        }
        public async Task<int> DeleteExcutedTask(string Id)
        {
            return await Database.ExecuteAsync("DELETE FROM SchedulingTask WHERE Id=?",Id);
        }

        public async Task<bool> CancelOrRestoreTask(string Id)
        {
           // Reads the current flag, inverts it, writes it back and returns the new state, so
           // calling twice restores the task.
           var isCancelled = await Database.ExecuteScalarAsync<bool>("Select IsCancelled from SchedulingTask where Id=?", Id);
            isCancelled=!isCancelled;
            await Database.ExecuteAsync("update SchedulingTask set IsCancelled=? where Id=?", isCancelled, Id);
            return isCancelled;
        }
        public async void Dispose()
        {
           await Database?.CloseAsync();
        }

        public async Task<bool> MarkScheduleingTaskAsExcuted(string id)
        {
            // Returns false when no row has this Id.
            var rowCount = await Database.ExecuteAsync("update SchedulingTask set IsExcuted=? where Id=?", true, id);
            return rowCount > 0;
        }


        #endregion

        #region History

        public async Task<List<WorkAttendenceRecord>?> GetHistoryTasks(int skip, int take)
        {
            try
            {
                // Returns past tasks newest first, left-joined to history by Id, so tasks never
                // submitted still appear with empty Protocol, SubmitDate and ExcutedAt.
                return await Database.QueryAsync<WorkAttendenceRecord>("Select s.Id,s.Sirname,s.Name,s.ActionType,s.OnTime,s.Afm,s.IsCancelled,s.IsExcuted,w.Protocol,w.SubmitDate,w.ExcutedAt from SchedulingTask s left join WorkRecordHis w on s.Id=w.Id where s.OnTime<=? order by s.OnTime desc LIMIT ? OffSet ?", DateTime.Now, take, skip);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return null;
        }

        public async Task<List<WorkRecordHis>> GetWorkRecordHisAsync()
        {
            return await Database.Table<WorkRecordHis>().ToListAsync();
        }

        public async Task<WorkAttendenceRecord?> GetWorkRecordHisAsync(string Id)
        {
            var list = await Database.QueryAsync<WorkRecordHis>("select * from WorkRecordHis where Id=?", Id);

            // Only exactly one match is mapped; none yields an empty record rather than null.
            if (list.Count == 1)
            {
                return new WorkAttendenceRecord
                {
                    DelayReason=list[0].DelayReason,
                    Afm=list[0].Afm,
                    ActionType=list[0].ActionType,
                    ErganiId=list[0].ErganiId,
                    ExcutedAt=list[0].ExcutedAt,
                    Id=list[0].Id,
                    Protocol=list[0].Protocol,
                    Name=list[0].Name,
                    Sirname=list[0].Sirname,
                    SubmitDate=list[0].SubmitDate
                };
            }
            return new WorkAttendenceRecord();
        }

        public async Task<int> SaveWorkRecordHisAsync(WorkRecordHis record)
        {
            // Keyed by the task's Id, so posting a task again replaces its history row.
            return await Database.InsertOrReplaceAsync(record);
        }





        #endregion

        public async Task<bool> AddSchedulingTaskAsync(SchedulingTask task)
        {
            // Replaces any stored task with the same key, unlike SaveSchedulingTasksAsync, which
            // skips existing Ids.
            var result = await Database.InsertOrReplaceAsync(task);
            return result > 0;
        }

        public async Task<List<SchedulingTask>> GetNearestSchedulingTasksAsync(int withinMinutes)
        {
            try
            {
                // The window runs from five minutes ago to withinMinutes ahead. At 12:00 with 10
                // it covers 11:55 to 12:10, so slightly overdue tasks that are neither cancelled
                // nor executed are still picked up.
                DateTime nearest =DateTime.Now.AddMinutes(withinMinutes);

               return await Database.QueryAsync<SchedulingTask>("Select * from SchedulingTask where IsExcuted<>? and IsCancelled=? and OnTime between ? and ? order by OnTime", true, false, DateTime.Now.AddMinutes(-5), nearest);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return null;
        }
    }
}
