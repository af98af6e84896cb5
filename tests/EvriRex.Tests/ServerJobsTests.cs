using EvriRex.Data;
using EvriRex.DataSqlLite;
using EvriRex.Models;
using EvriRex.Pages;
using EvriRex.Services;

namespace EvriRex.Tests;

/// <summary>
/// The jobs that talk to the servers, against the stand-in servers started for the test run.
/// </summary>
public class ServerJobsTests(AppFixture app) : AppTest(app)
{
    /// <summary>
    /// The third pipe-separated field is the AFM the tests later look up with TasksOf("111222333").
    /// </summary>
    const string Card = "erg|nm|111222333|DOE|JOHN";

    /// <summary>
    /// Writes the employer AFM, branch and registry credentials into the shared App.LocalSetting.
    /// The defaults let the success tests post. The failure test passes "wrong" as the password or
    /// a five-digit AFM to make the registry refuse.
    /// </summary>
    static void UseRegistry(string password = "demo", string employerAfm = "123456789")
    {
        App.LocalSetting.ClientAmf = employerAfm;
        App.LocalSetting.ClientBranchId = 1;
        App.LocalSetting.YekaUserName = "demo";
        App.LocalSetting.YekaPassword = password;
    }

    static async Task<string> Punches() => await new HttpClient().GetStringAsync(AppFixture.ServersUrl + "/punch/PunchRecords");

    /// <summary>
    /// Tasks from every test stay in the database. Where an AFM is reused, as 111222333 is by both
    /// card tests, callers filter by ActionType before calling Single.
    /// </summary>
    static async Task<List<SchedulingTask>> TasksOf(string afm) =>
        await new ScheduleDb().Database.Table<SchedulingTask>().Where(t => t.Afm == afm).ToListAsync();

    [Fact]
    public async Task Card_reader_clocks_in_stores_the_task_and_its_history_and_reaches_the_punch_server()
    {
        UseRegistry();
        await Do("go main");
        await On("type", "entry \"Please scan a card\"", "hello");
        // The mark limits the check below to log lines written by this one Enter press.
        var mark = Log.Mark;
        await On("enter", "entry \"Please scan a card\"");
        // "hello" is not in card format, so the scanner only shows a snackbar and creates no task.
        Assert.Contains("[snackbar] The QR code was not recognised.", Log.Since(mark));

        await On("type", "entry \"Please scan a card\"", Card);
        // A recognised card opens a choice whose listing includes Cancel, instead of posting at
        // once.
        Assert.Contains("[3] button Cancel", await On("enter", "entry \"Please scan a card\""));
        await On("tap", "button Sign in");
        var popup = await Popup();
        Assert.Contains("Success!", popup);
        // The success popup carries the registry protocol, WRK followed by six digits.
        Assert.Matches(@"WRK-\d{6}", popup);

        // ActionType 0 is the sign-in task; the sign-out test looks for ActionType 1.
        var task = (await TasksOf("111222333")).Single(t => t.ActionType == 0);
        Assert.True(task.IsExcuted);
        Assert.StartsWith("WRK-", (await Service<ScheduleGeneratorService>().GetWorkRecordHisAsync(task.Id)).Protocol);
        Assert.Contains("\"ActionType\":0", await Punches());
        await Home();
    }

    [Fact]
    public async Task Camera_clocks_out_a_scanned_card_and_cancel_posts_nothing()
    {
        UseRegistry();
        await Do("go main");
        // The count is taken before the camera is cancelled, to prove that cancelling stores no
        // task.
        var before = (await TasksOf("111222333")).Count;
        Assert.Contains("camera: scan <text>", await On("tap", "button Sign out"));
        await On("tap", "button Cancel");
        Assert.Equal(before, (await TasksOf("111222333")).Count);

        await On("tap", "button Sign out");
        // The "scan" command hands the card text to the camera prompt opened by Sign out.
        await Do("scan " + Card);
        var popup = await Popup();
        Assert.Contains("Success!", popup);
        Assert.True((await TasksOf("111222333")).Single(t => t.ActionType == 1).IsExcuted);
        await Home();
    }

    [Fact]
    public async Task Registration_request_is_sent_and_the_refusal_shown()
    {
        await Do("go setup");
        await On("type", "entry \"Nickname\"", "shop");
        await On("type", "entry \"Username\"", "owner" + Guid.NewGuid());
        await On("type", "entry \"Password\"", "secret");
        await On("type", "entry \"Confirm password\"", "secret");
        await On("pick", "picker Number of workers", "2");
        var mark = Log.Mark;
        await On("tap", "button Send request");
        // WaitFor polls the log until the toast appears, because the request is answered
        // asynchronously.
        await WaitFor(() => Log.Since(mark).Contains("[toast] Registration request: Failed"), "the answer");
        Assert.Contains("POST /register/Register/SendRegisterRequest -> 403", Log.Since(mark));
        // Picking the "2" entry stores 10 in WorkerNumbers, so the picker's labels and stored
        // values differ.
        Assert.Equal(10, App.SetupVM.LastRegisterInfo.WorkerNumbers);
        await Home();
    }

    [Fact]
    public async Task Registration_history_lists_newest_first_shows_details_and_asks_the_server_to_delete()
    {
        var history = new RegisterInfoDB();
        await history.SaveItemAsync(new RegisterInfo { RequestGuid = "older-request", NickName = "old", Username = "u1" });
        // The pause separates the two saves in time, so newest-first order is well defined.
        await Task.Delay(20);
        await history.SaveItemAsync(new RegisterInfo { RequestGuid = "newer-request", NickName = "new", Username = "u2", Period = 1 });

        await Do("go setup");
        var list = await On("tap", "button Request history");
        Assert.True(list.IndexOf("newer-request") < list.IndexOf("older-request"), list);

        // "tap:" taps the first tappable item, which the check above shows is the newer request
        // with Period 1.
        var details = await On("tap", "tap:");
        // A stored Period of 1 is shown as "2 Year".
        Assert.Contains("Licence period:\n2 Year", details);
        var answer = await On("tap", "button Delete");
        Assert.Contains("Refused", answer);
        // The server's refusal leaves both local records in place.
        Assert.Equal(2, (await history.GetRegisterInfo()).Count);
        await Home();
        // The records are removed here because the database outlives the test.
        foreach (var guid in new[] { "older-request", "newer-request" })
            await history.DeleteItemAsync(guid);
    }

    [Fact]
    public async Task Licence_log_in_is_refused_and_log_out_clears_a_stored_login()
    {
        await Do("go setup");
        await On("type", "entry \"User name\"", "owner");
        await On("type", "entry \"Password\"", "secret", after: "Login");
        var popup = await On("tap", "button Log in");
        Assert.Contains("Refused: this licence server stand-in grants no licence (LogIn).", popup);
        await Do("back");
        // With no licence granted, the flyout offers no Schedule entry.
        Assert.DoesNotContain("Schedule", await Do("flyout"));

        // A login stored earlier, whose licence the server no longer confirms.
        await new LogInInfoDB().Database.InsertAsync(new LoginInfo { RegisterGuid = "stored-login", UserName = "owner" });
        // These two lines set up the state of an earlier login, which is what makes the Log out
        // button visible.
        App.RegisterGuid = "stored-login";
        App.SetupVM.IsLogOutShow = true;
        var mark = Log.Mark;
        popup = await On("tap", "button Log out");
        Assert.Contains("Refused", popup);
        // Even though the server refuses, the stored login and App.RegisterGuid are cleared
        // locally.
        Assert.Contains("[snackbar] owner logged out successfully.", Log.Since(mark));
        Assert.Null(await new LogInInfoDB().GetLoginInfo());
        Assert.Null(App.RegisterGuid);
        await Home();
    }

    [Fact]
    public async Task Scheduled_task_is_posted_when_its_alarm_fires()
    {
        UseRegistry();
        // The Id is the AFM followed by the minute stamp yyMMddHHmm.
        var task = new SchedulingTask { Id = $"600000001{DateTime.Now:yyMMddHHmm}", Afm = "600000001", Name = "ANNA", Sirname = "KOU", OnTime = DateTime.Now };
        var generator = Service<ScheduleGeneratorService>();
        await generator.AddSchedulingTaskAsync(task);
        // The alarm id adds the AFM to the Id's last six digits (ddHHmm). For an Id ending 151430,
        // that is 600000001 + 151430 = 600151431. The alarm fires one second later.
        Service<IAlarmService>().SetAlarm(DateTime.Now.AddSeconds(1), int.Parse(task.Afm) + int.Parse(task.Id[^6..]));

        // Polls up to 100 times at 100 ms, about ten seconds, for the alarm to post the task.
        for (int i = 0; i < 100 && !(await TasksOf(task.Afm)).Single().IsExcuted; i++)
            await Task.Delay(100);
        Assert.True((await TasksOf(task.Afm)).Single().IsExcuted);
        Assert.StartsWith("WRK-", (await generator.GetWorkRecordHisAsync(task.Id)).Protocol);
    }

    [Fact]
    public async Task Task_history_lists_past_tasks_and_posts_an_unexecuted_one_late()
    {
        UseRegistry();
        var late = DateTime.Now.AddHours(-2);
        // OnTime two hours in the past makes this a late task in the history.
        var task = new SchedulingTask { Id = $"700000001{late:yyMMddHHmm}", Afm = "700000001", Name = "ELENI", Sirname = "RI", OnTime = late };
        await Service<ScheduleGeneratorService>().AddSchedulingTaskAsync(task);

        var history = (await Open(Service<HistoryTaskListPage>())).Split('\n');
        // Takes the lines above the task's Id and uses the last one holding "tap:", the handle of
        // that item. A line such as "[7] tap: ..." yields "[7] tap: ...", and the next line cuts
        // out "7".
        var item = history.Take(Array.FindIndex(history, l => l.Contains(task.Id))).Last(l => l.Contains("tap:")).Trim();
        await Do("tap " + item[1..item.IndexOf(']')]);
        var popup = await Popup();
        Assert.Contains("Success!", popup);
        Assert.True((await TasksOf(task.Afm)).Single().IsExcuted);
        // Because the task is posted after its time, the work record carries the delay reason
        // "001".
        Assert.Equal("001", (await Service<ScheduleGeneratorService>().GetWorkRecordHisAsync(task.Id)).DelayReason);
        await Home();
    }

    [Fact]
    public async Task Accounting_connection_shows_the_server_answer_and_shares_the_page()
    {
        UseRegistry();
        var screen = await Open(Service<AccountingConnectionPage>());
        Assert.Contains("123456789", screen);
        Assert.Contains("demo", screen);
        Assert.Contains("QR code: Refused: this licence server stand-in grants no licence (AccountingConnection).", screen);
        // Without a granted licence, the screen shows no Test connection button.
        Assert.DoesNotContain("Test connection", screen);

        var mark = Log.Mark;
        await On("tap", "button Share");
        Assert.Matches(@"\[share\] .*PageScreenshot\.png", Log.Since(mark));
        await Home();
    }

    [Fact]
    public async Task Registry_failures_give_a_failed_record_and_leave_the_task_unexecuted()
    {
        // A device that has not logged in yet, with the wrong registry password.
        UseRegistry(password: "wrong");
        var generator = Service<ScheduleGeneratorService>();
        // Combines the registered services with a new ErganiService, and posts through it directly
        // instead of through the UI.
        var background = new BackgroundService(generator, new ErganiService(), Service<IPunchRecorderInterface>(),
            Service<IHeartbeatInterface>(), Service<Microsoft.Extensions.Logging.ILogger<BackgroundService>>());
        var task = new SchedulingTask { Id = $"800000001{DateTime.Now:yyMMddHHmm}", Afm = "800000001", Name = "ONE", Sirname = "FAIL", OnTime = DateTime.Now };
        await generator.AddSchedulingTaskAsync(task);
        var record = await background.PostDocument(task);
        Assert.False(record.IsExcuted);
        Assert.Equal("The user name or password is wrong.", record.Protocol);

        // A card the registry rejects, posted from the card scanner.
        UseRegistry(employerAfm: "12345");
        await On("type", "entry \"Please scan a card\"", "erg|nm|800000002|FAIL|TWO");
        await On("enter", "entry \"Please scan a card\"");
        await On("tap", "button Sign in");
        var popup = await Popup();
        Assert.Contains("Failed", popup);
        Assert.Contains("f_afm_ergodoti '12345' is not 9 digits.", popup);
        // Neither the earlier task nor the scanned card is marked executed after a refusal.
        Assert.False((await TasksOf("800000001")).Single().IsExcuted);
        Assert.False((await TasksOf("800000002")).Single().IsExcuted);
        await Home();
    }

    [Fact]
    public async Task Expired_token_is_refreshed_once_and_the_card_posted()
    {
        UseRegistry();
        var ergani = Service<IErganiClientInterface>();
        Assert.NotNull(await ergani.Login());
        // The wait lets the token expire, which the 401 checked below confirms.
        await Task.Delay(2500);
        var mark = Log.Mark;
        var card = new EvriRex.Models.ErganiObjects.PostDocument("123456789", 1, "", new EvriRex.Models.ErganiObjects.CardDetails
            { Afm = "900000001", Surname = "A", Name = "B", Type = 0, ReferenceDate = $"{DateTime.Now:yyyy-MM-dd}", Date = $"{DateTime.Now:yyyy-MM-ddTHH:mm:ss}" });
        Assert.Contains("WRK-", await ergani.PostDocument(card, null, "refresh-test"));
        var calls = Log.Since(mark);
        Assert.Contains("WRKCardSE?recordId=refresh-test -> 401", calls);
        // After the first post gets a 401, exactly one refresh is made and the repeated post then
        // succeeds.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(calls, "Authentication/Refresh -> 200"));
    }
}
