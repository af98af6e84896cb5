/*
 * Turns each employee's weekly schedule into the day's clock-in and clock-out tasks, saves them
 * and sets an alarm for each one. GenerateTodayTasks reads every schedule row and finds the
 * matching employee. GetAndAddTasksAsync decides whether the row applies this week, which may mean
 * updating the A/B week stored for that employee. ScheduleWeekToTask then picks the text for the
 * weekday, and GetSchedulingTaskFromExpression parses it into tasks. Every alarm id in the file is
 * derived the same way from the task's Afm and the last six characters of its Id, so tasks and
 * alarms can be matched again later.
 */
using EvriRex.DataSqlLite;
using EvriRex.Models;
using EvriRex.Services;
using EvriRex.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Plugin.LocalNotification;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;

namespace EvriRex.Data
{
    public class ScheduleGeneratorService
    {
        /// <summary>
        /// Each service instance owns its own ScheduleDb, and every task and history call below
        /// simply forwards to it.
        /// </summary>
        private ScheduleDb db = new ScheduleDb();

        /// <summary>
        /// The alarm service is resolved once here; GetService returns null when IAlarmService is
        /// not registered.
        /// </summary>
        public ScheduleGeneratorService(IServiceProvider serviceProvider)
        {
            AlarmService = serviceProvider.GetService<IAlarmService>();
        }
        public IAlarmService AlarmService { get; }

        public async Task<List<WorkRecordHis>> GetWorkRecordHisAsync()
        {
            return await db.GetWorkRecordHisAsync();
        }

        public async Task<WorkAttendenceRecord> GetWorkRecordHisAsync(string id)
        {
            return await db.GetWorkRecordHisAsync(id);
        }
        public async Task<bool> AddSchedulingTaskAsync(SchedulingTask task)
        {
            return await db.AddSchedulingTaskAsync(task);
        }

        public async Task<List<SchedulingTask>> GetNearestSchedulingTasksAsync(int WithinMinutes)
        {
            return await db.GetNearestSchedulingTasksAsync(WithinMinutes);
        }

        public async Task<List<SchedulingTask>> GetSchedulingQueueAsync()
        {
            return await db.GetSchedulingQueue();
        }
        public async Task<List<WorkAttendenceRecord>> GetHistoryTasks(int skip, int take)
        {
            return await db.GetHistoryTasks(skip, take);
        }
        public async Task<List<SchedulingTask>> GetAllSchedulingTasks(int skip, int take)
        {
            return await db.GetSchedulingTasks(skip, take);
        }

        /// <summary>
        /// Toggles a task in the database, then keeps its alarm in step: a false result sets the
        /// alarm at OnTime again and a true result cancels it.
        /// </summary>
        public async Task<bool> CancelOrRestoreTask(string Id,string Afm,DateTime OnTime)
        {
            var result = await db.CancelOrRestoreTask(Id);

            // Id ends with the task time as yyMMddHHmm, so its last six characters are ddHHmm; an
            // Id ending in 151830 (day 15, 18:30) adds 151830 to the parsed Afm to give the alarm
            // id.
            int id = int.Parse(Afm) + int.Parse(Id[(Id.Length-6)..]);

            if (!result)
                AlarmService.SetAlarm(OnTime, id);
            else
                AlarmService.CancelAlarm(id);
            return result;
        }
        public async Task<bool> MarkSchedulingTaskAsExcuted(string Id)
        {
            return await db.MarkScheduleingTaskAsExcuted(Id);
        }

        public async Task<int> DeleteSchedulingTask()
        {
            return await db.DeleteSchedulingTasks();
        }
        /// <summary>
        /// Returns the number of saved tasks, or 0 when there are no schedule rows at all.
        /// </summary>
        public async Task<int> GenerateTodayTasks(DateTime date)
        {
            var all = await db.getAllScheduleWeek();
            if (all == null || all?.Count == 0)
                return 0;
            var scheduleTasks = new List<SchedulingTask>();

            // One employee connection serves the whole loop and is passed down for the A/B week
            // updates; the finally block closes it on success and on failure.
            var employeesDb = new EmployeesDb();

            try
            {
                var WeekdayName = date.DayOfWeek;
                foreach (var item in all)
                {
                    string Afm = item.Afm;
                    // Rows for the second week of an alternating plan are stored under the Afm
                    // plus "_B"; the suffix is removed only to find the employee, and the original
                    // item.Afm goes on so the row can be told apart later.
                    if (Afm.EndsWith("_B"))
                    {
                        Afm = Afm[..^2];
                    }

                    var employee = await employeesDb.GetEmployeeByAfm(Afm);
                    // Schedule rows whose employee no longer exists produce no tasks.
                    if (employee != null)
                    {
                        await GetAndAddTasksAsync(employee,item.Afm, WeekdayName, date, item, scheduleTasks, employeesDb);

                    }

                }

                var result = await db.SaveSchedulingTasksAsync(scheduleTasks);
                // Alarms are set only after the save reports at least one row, and then for every
                // task built in this run.
                if (result > 0)
                {
                    foreach (var task in scheduleTasks)
                    {


                        int id = int.Parse(task.Afm)+ int.Parse(task.Id[^6..]);

                        AlarmService.SetAlarm(task.OnTime,id );
                    }
                }

                return result;
            }
            finally
            {
                employeesDb?.Dispose();
            }
        }

        /// <summary>
        /// Plans beginning "1 " use the same row every week; plans beginning "2 " alternate between
        /// A rows and "_B" rows; any other plan adds nothing.
        /// </summary>
        private async Task GetAndAddTasksAsync(Employee employee,string Afm, DayOfWeek day, DateTime date, ScheduleWeek item, List<SchedulingTask> scheduleTasks, EmployeesDb employeesDb)
        {

            if (employee.WorkPlan.StartsWith("1 "))
            {

                await ScheduleWeekToTask(employee,day, date, item, scheduleTasks);

                return;
            }
            else if (employee.WorkPlan.StartsWith("2 "))
            {
                // The week is taken from today's date, not from the date being generated.
                var weekNumber = DateTimeExtentions.GetWeeNumber(DateTime.Today);
                // The A/B name is recalculated and stored only once per new week number, so later
                // rows for the same employee in that run reuse the stored result.
                if (employee.CurrentWeekNumber != weekNumber)
                {
                    employee.CurrentWeekNumber = weekNumber;
                    // Weeks are counted between the Mondays of the two ISO weeks, so across a year's end
                    // too. Example: last update in week 10, now week 13, so the difference is 3 (odd)
                    // and A becomes B; a difference of 2 keeps the name.
                    var diff = (ISOWeek.ToDateTime(ISOWeek.GetYear(DateTime.Today), weekNumber, DayOfWeek.Monday)
                        - ISOWeek.ToDateTime(ISOWeek.GetYear(employee.LastUpdateDate), DateTimeExtentions.GetWeeNumber(employee.LastUpdateDate), DayOfWeek.Monday)).Days / 7;


                    if (diff % 2 != 0)
                    {
                        employee.CurrentScheduleName = employee.CurrentScheduleName == "A" ? "B" : "A";


                    }

                    await employeesDb.UpdateCurrentWeekNumberName(Afm, weekNumber, employee.CurrentScheduleName);


                }

                // Schedule B uses only the "_B" rows and schedule A only the rows without the
                // suffix, so each employee gets one row's tasks per day.
                if (employee.CurrentScheduleName.Equals("B") && item.Afm.EndsWith("_B"))
                {
                    await ScheduleWeekToTask(employee, day, date, item, scheduleTasks);
                    return;
                }
                else if (employee.CurrentScheduleName.Equals("A") && !item.Afm.EndsWith("_B"))
                {
                    await ScheduleWeekToTask(employee, day, date, item, scheduleTasks);
                }


            }
        }

        private async Task ScheduleWeekToTask(Employee employee,DayOfWeek day, DateTime date, ScheduleWeek item, List<SchedulingTask> scheduleTasks)
        {
            // DayOfWeek names such as "Monday" are used as ScheduleWeek property names; a missing
            // property or an empty value adds no tasks.
            var dayProperty = day.ToString();
            PropertyInfo property = typeof(ScheduleWeek).GetProperty(dayProperty);

            if (property != null)
            {
                var DbExpression = property.GetValue(item) as string;
                if (!string.IsNullOrEmpty(DbExpression))
                {
                    var inTodayTask = await GetSchedulingTaskFromExpression(employee, DbExpression, date);
                    if (inTodayTask != null)
                        scheduleTasks.AddRange(inTodayTask);
                }
            }
        }



        /// <summary>
        /// Parses text such as "08:00-16:00|18:00-22:00": up to two '|'-separated shifts, each
        /// "start-end", where the start gives ActionType 0 and the end ActionType 1. Any shift
        /// after the second is ignored, and a shift without '-' or with an unparsable time throws.
        /// </summary>
        private async Task<List<SchedulingTask>> GetSchedulingTaskFromExpression(Employee employee, string DbExpression, DateTime date)
        {
            var today = date.Date;
            var sts = new List<SchedulingTask>();
            var patterns = DbExpression.Split('|', StringSplitOptions.RemoveEmptyEntries);
            if (patterns.Length >= 1)
            {
                // For "08:00-16:00", the Ids are the AFM followed by the date and 0800, and the
                // AFM followed by the date and 1600, with OnTime at those times on the given day.
                var t1 = patterns[0].Split('-', StringSplitOptions.RemoveEmptyEntries);
                sts.Add(
                    new SchedulingTask
                    {
                        ActionType = 0,
                        Afm = employee.AFM,
                        OnTime = today + TimeSpan.Parse(t1[0]),
                        Id = $"{employee.AFM}{today + TimeSpan.Parse(t1[0]):yyMMddHHmm}",
                        Name = employee.Name,
                        Sirname = employee.Sirname
                    }
                     );
                sts.Add(
                    new SchedulingTask
                    {
                        ActionType = 1,
                        Afm = employee.AFM,
                        OnTime = today + TimeSpan.Parse(t1[1]),
                        Id = $"{employee.AFM}{today + TimeSpan.Parse(t1[1]):yyMMddHHmm}",
                        Name = employee.Name,
                        Sirname = employee.Sirname
                    });
            }

            if(patterns.Length > 1)
            {
                var t2 = patterns[1].Split("-", StringSplitOptions.RemoveEmptyEntries);
                sts.Add(
                     new SchedulingTask
                     {
                         ActionType = 0,
                         Afm = employee.AFM,
                         OnTime = today + TimeSpan.Parse(t2[0]),
                         Id = $"{employee.AFM}{today + TimeSpan.Parse(t2[0]):yyMMddHHmm}",
                         Name = employee.Name,
                         Sirname = employee.Sirname
                     }
                );
                sts.Add(
                    new SchedulingTask
                    {
                        ActionType = 1,
                        Afm = employee.AFM,
                        OnTime = today + TimeSpan.Parse(t2[1]),
                        Id = $"{employee.AFM}{today + TimeSpan.Parse(t2[1]):yyMMddHHmm}",
                        Name = employee.Name,
                        Sirname = employee.Sirname
                    }
                    );
            }
            
           return sts;
        }


        /// <summary>
        /// Queries the alarm service for each task in turn, using the same id rule as when the
        /// alarm was set, and records the answer in IsAlarmSet.
        /// </summary>
        public async Task CheckAlarm(ObservableCollection<SchedulingTask> schedulingTasks)
        {
            foreach (var task in schedulingTasks)
            {
                int id = int.Parse(task.Afm) + int.Parse(task.Id[^6..]);

                await AlarmService.IsSetAlarm(id).ContinueWith(t => {
                    if (t.Result)
                        task.IsAlarmSet = true;
                    else
                        task.IsAlarmSet = false;
                });

            }
           
        }

        internal async Task SetRepeatAlarm()
        {
            // The daily alarm first fires at 00:05 tomorrow and repeats every day under the fixed
            // DailyAlarmCode.
            AlarmService.SetRepeatingAlarm(DateTime.Today.AddDays(1).AddMinutes(5), TimeSpan.FromDays(1), Services.AlarmService.DailyAlarmCode);
            // Checks that the alarm is now registered and shows a local success or failure
            // notification with localized text; both use DailyAlarmCode as their id, so the second
            // replaces the first.
            await AlarmService.IsSetAlarm(Services.AlarmService.DailyAlarmCode).ContinueWith(async  t => {
                if (t.Result)
                {
                    var notification = new NotificationRequest
                    {
                        NotificationId = Services.AlarmService.DailyAlarmCode,
                        Title = LocalizationResourceManager.Instance["Success"].ToString(),
                        Subtitle = LocalizationResourceManager.Instance["AddingDailyTask"].ToString(),
                        Description = LocalizationResourceManager.Instance["DailyAlarmSet"].ToString(),
                        Android = {
                            IconSmallName = {ResourceName = "notificationicon" },
                            IconLargeName = {ResourceName ="ergani_logo_h" },
                            Color = {ResourceName ="colorPrimary" },
                             
                            },
                    };
                    await LocalNotificationCenter.Current.Show(notification);
                }
                else
                {
                    var notification = new NotificationRequest
                    {
                        NotificationId = Services.AlarmService.DailyAlarmCode,
                        Title = LocalizationResourceManager.Instance["AddingDailyTask"].ToString()+ LocalizationResourceManager.Instance["Error"].ToString(),
                        Subtitle = LocalizationResourceManager.Instance["Fail"].ToString(),
                        Description = LocalizationResourceManager.Instance["DailyAlarmSetFail"].ToString(),
                        Android = {
                            IconSmallName = {ResourceName = "bell_error" },
                            IconLargeName ={ResourceName ="ergani_logo_h" },
                            Color = {ResourceName ="colorPrimary" },
                            Priority = Plugin.LocalNotification.AndroidOption.AndroidPriority.High,
                            }
                       
                    };
                    await LocalNotificationCenter.Current.Show(notification);
                }
            });
            
        }
    }
}
