/*
 * Checks the rules below the pages that task generation and the licence rest on. These are: which
 * week of an alternating plan applies today, how a day's text is built from its shift times, how
 * stored licence values are encoded and decoded, and that an expired licence keeps the paid
 * sections hidden. The tests write rows straight into the databases and secure storage, and call
 * the generator, the day model and a fresh App and AppShell directly. The licence test removes
 * everything it stored in a finally block, so later tests still see an unregistered app.
 */
using EvriRex.Data;
using EvriRex.DataSqlLite;
using EvriRex.Models;
using EvriRex.Utilities;
using Microsoft.Extensions.Logging;

namespace EvriRex.Tests;

/// <summary>
/// The rules the jobs rest on: week A/B plans, day texts, the stored licence values and the licence check.
/// </summary>
public class RulesTests(AppFixture app) : AppTest(app)
{
    [Fact]
    public async Task Alternating_plan_switches_to_week_b_after_an_odd_number_of_weeks_across_a_year_end_too_and_uses_only_its_row()
    {
        // Schedule rows left by other tests are deleted so that only this test's employees produce
        // tasks.
        await new ScheduleDb().Database.DeleteAllAsync<ScheduleWeek>();
        var lastWeek = DateTime.Today.AddDays(-7);
        // The employee was last updated a week ago on week A; one week has passed, which is odd,
        // so week B must apply today.
        await new EmployeesDb().SaveItemAsync(new Employee { AFM = "110000001", Name = "Week", Sirname = "B", WorkPlan = "2 Alternating weeks A/B",
            CurrentScheduleName = "A", CurrentWeekNumber = DateTimeExtentions.GetWeeNumber(lastWeek), LastUpdateDate = lastWeek });
        var day = DateTime.Today.DayOfWeek.ToString();
        var weekA = new ScheduleWeek { Afm = "110000001" };
        var weekB = new ScheduleWeek { Afm = "110000001_B" };
        // Week A and week B hold different times in today's column, so the tasks show which row
        // was used.
        typeof(ScheduleWeek).GetProperty(day)!.SetValue(weekA, "23:50-23:51");
        typeof(ScheduleWeek).GetProperty(day)!.SetValue(weekB, "23:56-23:57");
        await new ScheduleDb().Database.InsertAllAsync(new[] { weekA, weekB });

        // Last updated in week 53 of the latest such year before this one: the weeks passed since then
        // have another parity than the plain difference of the week numbers.
        var year = System.Globalization.ISOWeek.GetYear(DateTime.Today) - 1;
        while (System.Globalization.ISOWeek.GetWeeksInYear(year) != 53) year--;
        // The year-end case: for example, a Monday in ISO week 2 of the next year is 14 days, or 2
        // weeks, after week 53 began, an even count giving A, while 53 − 2 = 51 is odd.
        var week53 = System.Globalization.ISOWeek.ToDateTime(year, 53, DayOfWeek.Monday);
        await new EmployeesDb().SaveItemAsync(new Employee { AFM = "110000002", Name = "Year", Sirname = "End", WorkPlan = "2 Alternating weeks A/B",
            CurrentScheduleName = "A", CurrentWeekNumber = 53, LastUpdateDate = week53 });
        // This employee's rows are empty, so it only has its week switched and makes no tasks.
        await new ScheduleDb().Database.InsertAllAsync(new[] { new ScheduleWeek { Afm = "110000002" }, new ScheduleWeek { Afm = "110000002_B" } });

        await Service<ScheduleGeneratorService>().GenerateTodayTasks(DateTime.Today);
        Assert.Equal((DateTime.Today - week53).Days / 7 % 2 == 1 ? "B" : "A", (await new EmployeesDb().GetEmployeeByAfm("110000002")).CurrentScheduleName);

        var tasks = await new ScheduleDb().Database.Table<SchedulingTask>().Where(t => t.Afm == "110000001").ToListAsync();
        Assert.Equal(new[] { "23:56", "23:57" }, tasks.OrderBy(t => t.OnTime).Select(t => $"{t.OnTime:HH:mm}"));
        // The start of a shift gets action type 0 and its end 1.
        Assert.Equal(new[] { 0, 1 }, tasks.OrderBy(t => t.OnTime).Select(t => t.ActionType));
        var employee = await new EmployeesDb().GetEmployeeByAfm("110000001");
        // After generation the employee's week number is moved to the current week.
        Assert.Equal(("B", DateTimeExtentions.GetWeeNumber(DateTime.Today)), (employee.CurrentScheduleName, employee.CurrentWeekNumber));
    }

    [Fact]
    public void Day_text_keeps_only_complete_shifts()
    {
        // Shifts are written "start-end" and separated by '|'; the second shift is parsed into
        // OnWork2 and OffWork2.
        var day = new DailyTime("Monday", "08:00-12:00|13:00-17:00");
        Assert.Equal((new TimeSpan(13, 0, 0), new TimeSpan(17, 0, 0)), (day.OnWork2, day.OffWork2));
        // Without its end, the second shift is dropped from the text.
        day.OffWork2 = null;
        Assert.Equal("08:00-12:00", day.ToText());
        day.OnWork = null;
        // With no complete shift left, the text is null.
        Assert.Null(day.ToText());
    }

    [Fact]
    public async Task Stored_licence_values_decode_with_the_password_and_an_expired_licence_keeps_paid_sections_hidden()
    {
        var password = "c2VjcmV0";
        // Decode gives a sequence whose second element is the decoded text; a different password
        // must not yield the original value.
        Assert.Equal("5", "5".Encode(password).Decode(password)[1]);
        Assert.NotEqual("5", "5".Encode(password).Decode("other")[1..].FirstOrDefault());

        // A login whose licence ended yesterday, stored as the licence log in stores it.
        var login = new LoginInfo { RegisterGuid = "expired-licence", UserName = "owner", Password = password,
            EndDate = $"{DateTime.Today.AddDays(-1):yyyy-MM-dd}".Encode(password), WorkersCount = "5".Encode(password) };
        await new LogInInfoDB().Database.InsertAsync(login);
        await SecureStorage.Default.SetAsync("RegisterGuid", login.RegisterGuid);
        await SecureStorage.Default.SetAsync("Password", password);
        // The worker count in secure storage is set to 0, so a 5 afterwards can only come from the
        // stored login.
        await SecureStorage.Default.SetAsync("WorkersCount", "0");
        try
        {
            // The next start reads the worker count from the stored login, and the shell checks the licence.
            var (label, paid) = await Ui(async () =>
            {
                var running = Application.Current;
                new App(Service<ILogger<App>>());
                Application.Current = running;
                var shell = new AppShell();
                // The licence check runs explicitly on the new shell; the end date of yesterday
                // must leave the label at "Not registered" and the Schedule section hidden.
                await shell.UpdateLicenceEndDate();
                return (((Label)shell.FindByName("lbl_LicenceEnddate")).Text, ((ShellContent)shell.FindByName("ShellContent_Schedule")).IsVisible);
            });
            Assert.Equal(5, App.WorkerCount);
            Assert.Equal("Not registered", label);
            Assert.False(paid);
        }
        finally
        {
            // Removing the login, the secure values and the static App fields leaves the app
            // unregistered for the other tests.
            await new LogInInfoDB().Database.DeleteAllAsync<LoginInfo>();
            SecureStorage.Default.RemoveAll();
            App.RegisterGuid = null;
            App.LicenceEndDate = default;
        }
    }
}
