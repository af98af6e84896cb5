/*
 * Checks the employee list, the weekly schedule editor, and task generation with its alarms.
 * AddEmployee writes an employee, and optionally week rows, straight into the app's databases. A
 * test then opens the page with Open and works it with On and Do as a user would. The databases
 * are shared with the other tests, so tests that rely on exact counts first delete the rows they
 * do not want, and every test ends with Home.
 */
using EvriRex.Data;
using EvriRex.DataSqlLite;
using EvriRex.Models;
using EvriRex.Pages;
using EvriRex.Services;

namespace EvriRex.Tests;

/// <summary>
/// The paid sections' jobs. The licence check keeps those sections hidden, so each test begins
/// behind it: it opens the section's page from the app's services.
/// </summary>
public class PaidJobsTests(AppFixture app) : AppTest(app)
{
    /// <summary>
    /// Week texts fill only today's weekday column: the first goes to the row keyed by the AFM
    /// (week A), the second to the row keyed by AFM plus "_B". At most two weeks can be given, one
    /// per suffix.
    /// </summary>
    static async Task<Employee> AddEmployee(string afm, string name, string plan = "1 Fixed week", params string[] weeks)
    {
        // The current week number and today's date as the last update mark the employee's plan as
        // already up to date on week A.
        var employee = new Employee { AFM = afm, Name = name, Sirname = "Test", WorkPlan = plan, CurrentScheduleName = "A",
            CurrentWeekNumber = EvriRex.Utilities.DateTimeExtentions.GetWeeNumber(DateTime.Today), LastUpdateDate = DateTime.Today };
        // Not disposed: closing a database object closes the connection the app shares.
        await new EmployeesDb().SaveItemAsync(employee);
        var suffixes = new[] { "", "_B" };
        for (int i = 0; i < weeks.Length; i++)
        {
            var row = new ScheduleWeek { Afm = afm + suffixes[i] };
            typeof(ScheduleWeek).GetProperty(DateTime.Today.DayOfWeek.ToString())!.SetValue(row, weeks[i]);
            await new ScheduleDb().Database.InsertAsync(row);
        }
        return employee;
    }

    /// <summary>
    /// The alarm code the test expects: the AFM as a number plus the last six characters of the
    /// task Id. For example, Id "500000001…091430" with AFM 500000001 gives 500000001 + 91430 =
    /// 500091431.
    /// </summary>
    static int AlarmCode(SchedulingTask task) => int.Parse(task.Afm) + int.Parse(task.Id[^6..]);

    [Fact]
    public async Task Employees_are_listed_by_name()
    {
        // The employees are added in reverse alphabetical order, so Anna listed before Zoe shows
        // sorting by name, not by insertion.
        await AddEmployee("100000002", "Zoe");
        await AddEmployee("100000001", "Anna");
        var screen = await Open(Service<EmployeesListPage>());
        Assert.True(screen.IndexOf("Anna Test") < screen.IndexOf("Zoe Test"), screen);
        await Home();
    }

    [Fact]
    public async Task Employee_is_added_from_a_scanned_card_edited_and_refused_without_afm_or_name()
    {
        await Open(Service<EmployeesListPage>());
        var form = await On("tap", "button Add");
        Assert.Contains("== New employee ==", form);

        var mark = Log.Mark;
        // A save with an empty form must be refused with a snackbar and must leave the form open.
        await On("tap", "button Save");
        Assert.Contains("[snackbar] AFM and name are required", Log.Since(mark));

        await On("tap", "toolbar Scan");
        // The scan command delivers the card's text; its fields fill the form, and the list then
        // shows the first name NIKOS before the surname PAPAS.
        var filled = await Do("scan erg|nm|200000001|PAPAS|NIKOS");
        Assert.Contains("200000001", filled);
        await On("type", "entry \"Hours per week\"", "40");
        var list = await On("tap", "button Save");
        Assert.Contains("NIKOS PAPAS", list);
        Assert.Equal(40, (await new EmployeesDb().GetEmployeeByAfm("200000001")).WorkingHoursPerWeek);

        // With `after`, the first Edit button below the "NIKOS PAPAS" line is tapped, which is
        // that employee's button.
        await On("tap", "button Edit", after: "NIKOS PAPAS");
        await On("type", "entry \"Surname\"", "PAPADOPOULOS");
        Assert.Contains("NIKOS PAPADOPOULOS", await On("tap", "button Save"));
        await Home();
    }

    [Fact]
    public async Task Employee_delete_asks_and_removes_the_employee_and_its_schedule()
    {
        await AddEmployee("300000001", "Aaron", "2 Alternating weeks A/B", "08:00-16:00", "09:00-17:00");
        await Open(Service<EmployeesListPage>());

        var asked = await On("tap", "button Delete", after: "Aaron Test");
        Assert.Contains("[alert] Confirm delete: Do you want to delete Aaron Test? [Yes] [Cancel]", asked);
        // Cancel must leave the employee listed.
        Assert.Contains("Aaron Test", await Do("answer Cancel"));

        await On("tap", "button Delete", after: "Aaron Test");
        Assert.DoesNotContain("Aaron Test", await Do("answer Yes"));
        Assert.Null(await new EmployeesDb().GetEmployeeByAfm("300000001"));
        // Deleting the employee must also remove its schedule rows for that AFM.
        Assert.Empty(await new ScheduleDb().GetScheduleWeekByAfm("300000001"));
        await Home();
    }

    [Fact]
    public async Task Weekly_schedule_checks_times_and_saves_week_a_and_b()
    {
        // All other employees are removed so that the single Schedule button found belongs to
        // Alex; `?? []` covers a null list.
        var employees = new EmployeesDb();
        foreach (var other in await employees.GetEmployeesList() ?? [])
            await employees.DeleteItemAsync(other);
        await AddEmployee("400000001", "Alex", "2 Alternating weeks A/B");
        await Open(Service<EmployeesListPage>());
        var screen = await On("tap", "button Schedule");
        var times = Numbers(screen, "] time");
        // Two weeks of seven days with four times each (start and end of two shifts) give 56 time
        // fields, week A first.
        Assert.Equal(2 * 7 * 4, times.Count);

        // Fields 0 to 3 are Monday's first start, first end, second start and second end; a start
        // of 10:00 after the end of 09:00 is refused.
        await Do($"time {times[1]} 09:00");
        var refused = await Do($"time {times[0]} 10:00");
        Assert.Contains("[alert] Error: Please check the working times", refused);
        await Do("answer OK");
        await Do($"time {times[0]} 08:00");
        await Do($"time {times[2]} 13:00");
        await Do($"time {times[3]} 17:00");
        // Field 28 (7 × 4) is the first field of week B, its Monday start.
        await Do($"time {times[7 * 4]} 07:00");
        await Do($"time {times[7 * 4 + 1]} 15:00");
        await On("tap", "toolbar Save");

        var rows = await new ScheduleDb().GetScheduleWeekByAfm("400000001");
        Assert.Equal("08:00-09:00|13:00-17:00", rows.Single(r => r.Afm == "400000001").Monday);
        Assert.Equal("07:00-15:00", rows.Single(r => r.Afm == "400000001_B").Monday);
        // A day with no times stored is kept as null, not as an empty text.
        Assert.Null(rows.Single(r => r.Afm == "400000001").Tuesday);
        await Home();
    }

    [Fact]
    public async Task Today_tasks_are_generated_with_alarms_cancelled_restored_and_future_ones_deleted()
    {
        // The shifts begin 30 to 33 minutes from now; when that falls past midnight the test
        // returns early and passes without checking anything.
        var soon = DateTime.Now.AddMinutes(30);
        if (soon.Date != DateTime.Today)
            return; // no later shift fits into today
        // Only this test's plan and tasks.
        await new ScheduleDb().Database.DeleteAllAsync<ScheduleWeek>();
        await Service<ScheduleGeneratorService>().DeleteSchedulingTask();
        var shift = $"{soon:HH:mm}-{soon.AddMinutes(1):HH:mm}";
        // Two shifts give four tasks, one for the start and one for the end of each.
        await AddEmployee("500000001", "Bella", "1 Fixed week", $"{shift}|{soon.AddMinutes(2):HH:mm}-{soon.AddMinutes(3):HH:mm}");
        var generator = Service<ScheduleGeneratorService>();
        // A task an hour in the past, with an Id built from the AFM and the time; it is not
        // counted among the generated tasks and stays in the history.
        var past = new SchedulingTask { Id = $"500000001{DateTime.Now.AddHours(-1):yyMMddHHmm}", Afm = "500000001", Name = "Bella", OnTime = DateTime.Now.AddHours(-1) };
        await generator.AddSchedulingTaskAsync(past);

        await Open(Service<TaskListPage>());
        var mark = Log.Mark;
        var listed = await On("tap", "button Generate today's tasks");
        Assert.Contains("[toast] 4 tasks generated", Log.Since(mark));
        Assert.Equal(4, Numbers(listed, "tap:").Count);
        var tasks = await generator.GetAllSchedulingTasks(0, 10);
        // Every generated task must have its alarm set, with the code computed by AlarmCode.
        Assert.All(tasks, t => Assert.True(Service<IAlarmService>().IsSetAlarm(AlarmCode(t)).Result));

        // Tapping the first task toggles its cancellation: the first tap cancels it and removes
        // its alarm, the second restores both. This relies on the first listed line being the
        // first stored task.
        await On("tap", "tap:");
        Assert.True((await generator.GetAllSchedulingTasks(0, 10))[0].IsCancelled);
        Assert.False(await Service<IAlarmService>().IsSetAlarm(AlarmCode(tasks[0])));
        await On("tap", "tap:");
        Assert.False((await generator.GetAllSchedulingTasks(0, 10))[0].IsCancelled);
        Assert.True(await Service<IAlarmService>().IsSetAlarm(AlarmCode(tasks[0])));

        var emptied = await On("tap", "button Delete future tasks");
        Assert.Empty(Numbers(emptied, "tap:"));
        Assert.Empty(await generator.GetAllSchedulingTasks(0, 10));
        // Deleting the future tasks must keep the past one in the history.
        Assert.Contains((await generator.GetHistoryTasks(0, 10)), r => r.Id == past.Id);
        await Home();
    }

    [Fact]
    public async Task Daily_task_sets_the_repeating_alarm_and_notifies()
    {
        await Open(Service<TaskListPage>());
        var mark = Log.Mark;
        await On("tap", "button Daily task");
        await WaitFor(() => Log.Since(mark).Contains("[notification] Success (Adding daily tasks ): The daily alarm is set."), "the notification");
        // The daily task uses its own fixed alarm code, separate from the codes of the tasks.
        Assert.True(await Service<IAlarmService>().IsSetAlarm(AlarmService.DailyAlarmCode));
        await Home();
    }
}
