/*
 * Works the free sections from start to finish through the host's typed commands. Each test starts
 * on the card scanner, because AppTest runs Home first, then acts with Do and On. It checks the
 * screen text those calls return, the console output the fixture captures, or what the app stored.
 * All tests share one running app and one data folder, so a test that changes the language, the
 * theme, the settings or the log files either sets them back or leaves a state the next test
 * accepts. To imitate the next start, two tests build a new App on the UI thread and then restore
 * the running Application as current.
 */
using EvriRex.DataSqlLite;
using EvriRex.Models;
using Microsoft.Extensions.Logging;
using Plugin.LocalNotification;

namespace EvriRex.Tests;

/// <summary>
/// The free jobs, worked from the app's start as a user works them on the host stand-in.
/// </summary>
public class AppJobsTests(AppFixture app) : AppTest(app)
{
    [Fact]
    public async Task Start_shows_card_scanner_not_registered_and_no_paid_sections()
    {
        var flyout = await Do("flyout");
        var screen = await Do("go main");

        Assert.Contains("Card scanner", screen);
        Assert.Contains("button Sign in", screen);
        Assert.Contains("Not registered", flyout);
        // The paid sections must be absent from the flyout, not merely disabled, while nothing is
        // registered.
        Assert.DoesNotContain("Schedule", flyout);
        Assert.DoesNotContain("Tasks", flyout);
        Assert.DoesNotContain("Accounting", flyout);
        // Going to a paid section by name must be refused too; the host's reply then begins with
        // "no visible section".
        Assert.StartsWith("no visible section", await Do("go schedule"));
    }

    [Fact]
    public async Task Language_switch_translates_and_is_restored_at_the_next_start()
    {
        await Do("go main");
        // The language control's line is found by "segments: 2" while English (segment 2) is
        // chosen; after picking 0 (Greek) the same line reads "segments: 0", which is why the
        // switch back below searches for that text.
        var greek = await On("pick", "segments: 2", "0", flyout: true);
        Assert.Contains("button Είσοδος", greek);
        Assert.Equal("el", (await (await LocalSettingDB.Instance).GetLocalSetting()).DefaultLanguage);

        // The next start reads the stored language again and selects its segment.
        var languageIndex = await Ui(() =>
        {
            // A new App stands in for the next start, and the running Application is saved and
            // restored because the test suite must keep using the live app afterwards.
            var running = Application.Current;
            // Clearing the in-memory setting means the "el" checked below can only come from what
            // the new App reads from the database at start.
            App.LocalSetting = null;
            new App(Service<ILogger<App>>());
            var shell = new AppShell();
            Application.Current = running;
            return ((Syncfusion.Maui.Toolkit.SegmentedControl.SfSegmentedControl)shell.FindByName("LanguageControl")).SelectedIndex;
        });
        Assert.Equal("el", App.LocalSetting.DefaultLanguage);
        Assert.Equal(0, languageIndex);

        // Picking segment 2 restores English, which the other tests match their screen texts
        // against.
        Assert.Contains("button Sign in", await On("pick", "segments: 0", "2", flyout: true));
        Assert.Equal("en", (await (await LocalSettingDB.Instance).GetLocalSetting()).DefaultLanguage);
    }

    [Fact]
    public async Task Theme_switch_changes_the_app_theme()
    {
        // The theme control's line holds "(0 icon | 1 icon)"; segment 1 gives Dark and segment 0
        // Light, and the test ends on Light.
        await On("pick", "(0 icon | 1 icon)", "1", flyout: true);
        Assert.Equal(AppTheme.Dark, await Ui(() => Application.Current.UserAppTheme));
        await On("pick", "(0 icon | 1 icon)", "0", flyout: true);
        Assert.Equal(AppTheme.Light, await Ui(() => Application.Current.UserAppTheme));
    }

    [Fact]
    public async Task Enable_notifications_asks_permission_and_shows_one()
    {
        await Do("go main");
        // Only the output written after this mark is searched, so earlier notifications in the
        // shared log cannot satisfy the wait.
        var mark = Log.Mark;
        await On("tap", "button Enable notifications");
        // The notification appears asynchronously; WaitFor polls the log 100 times, 100 ms apart,
        // so it fails after about ten seconds.
        await WaitFor(() => Log.Since(mark).Contains("[notification] Enable notifications"), "the notification");
        Assert.True(await Service<INotificationService>().AreNotificationsEnabled());
    }

    [Fact]
    public async Task Card_scanner_clock_ticks_and_licence_notice_shows()
    {
        await Do("go setup");
        var mark = Log.Mark;
        // The clock line is taken to be the first line holding both ':' and '/', as a date with a
        // time does.
        var time = (string screen) => screen.Split('\n').FirstOrDefault(l => l.Contains(':') && l.Contains('/'));
        var first = time(await Do("go main"));
        // Arriving on the card scanner from setup shows the "Not registered" snackbar.
        Assert.Contains("[snackbar] Not registered", Log.Since(mark));
        // The `is string` test keeps a missing clock line from counting as a tick; any change of
        // the text after the first reading passes.
        await WaitFor(() => time(ScreenNow()) is string now && now != first, "the clock to tick");
    }

    [Fact]
    public async Task Registry_settings_are_saved_and_read_at_the_next_start()
    {
        await Do("go setup");
        await On("type", "entry \"Client AMF\"", "999888777");
        await On("type", "entry \"Client branch id\"", "3");
        await On("type", "entry \"Service user name\"", "demo");
        // User type index 1 is stored as "02", as the assertion below expects.
        await On("pick", "picker User type", "1");
        await On("type", "entry \"Service password\"", "demo");
        var mark = Log.Mark;
        await On("tap", "button Save");
        Assert.Contains("[toast] Success", Log.Since(mark));

        // The new App reads the saved settings into App.LocalSetting at start, so the values
        // compared come back from storage, not from the form.
        var stored = await Ui(() =>
        {
            var running = Application.Current;
            new App(Service<ILogger<App>>());
            Application.Current = running;
            return App.LocalSetting;
        });
        Assert.Equal(("999888777", 3, "demo", "02", "demo"),
            (stored.ClientAmf, stored.ClientBranchId, stored.YekaUserName, stored.YekaUserType, stored.YekaPassword));
        App.SetupVM.LocalSetting = stored;
        await Home();
    }

    [Fact]
    public async Task Registration_request_with_empty_or_unequal_fields_is_flagged_and_not_sent()
    {
        await Do("go setup");
        // A "type" without a value clears the field, since On trims the trailing space from the
        // command.
        foreach (var field in new[] { "Nickname", "Username", "Password", "Confirm password" })
            await On("type", $"entry \"{field}\"");
        var screen = await On("tap", "button Send request");
        // Each of the four cleared fields gets its own "required" line.
        Assert.Equal(4, screen.Split('\n').Count(l => l.Contains("This field is required")));

        await On("type", "entry \"Nickname\"", "shop");
        await On("type", "entry \"Username\"", "owner");
        await On("type", "entry \"Password\"", "one");
        // All fields are filled but the passwords differ, and two lines are still flagged.
        await On("type", "entry \"Confirm password\"", "two");
        var mark = Log.Mark;
        screen = await On("tap", "button Send request");
        Assert.Equal(2, screen.Split('\n').Count(l => l.Contains("This field is required")));
        // A refused request must neither be logged as sent nor be stored as register info.
        Assert.DoesNotContain("Registration request", Log.Since(mark));
        Assert.Null(await new RegisterInfoDB().GetRegisterInfo());
        await Home();
    }

    [Fact]
    public async Task Send_log_files_mails_the_logs_shares_them_and_alerts_without_logs()
    {
        await Do("go SendLogFile");
        var mark = Log.Mark;
        await On("tap", "button Send log files");
        // The e-mail must name its recipient and subject and attach at least one file named "log",
        // eight digits and ".txt".
        Assert.Matches(@"\[email\] to admin@company.example: App Log Files .*log\d{8}\.txt", Log.Since(mark));
        await On("tap", "button Share");
        Assert.Contains("[share] Share Log Files:", Log.Since(mark));

        var folder = FileSystem.AppDataDirectory;
        // The log files are moved out of the app data folder so the app finds none; the finally
        // block moves them back even if an assertion fails, because later tests share this folder.
        var away = Directory.CreateTempSubdirectory().FullName;
        foreach (var file in Directory.GetFiles(folder, "log*.txt"))
            File.Move(file, Path.Combine(away, Path.GetFileName(file)));
        try
        {
            var screen = await On("tap", "button Send log files");
            Assert.Contains("[alert] No Logs: No log files found to share. [OK]", screen);
            // The alert is answered here so that the files are restored only after it is closed.
            await Do("answer OK");
        }
        finally
        {
            foreach (var file in Directory.GetFiles(away))
                File.Move(file, Path.Combine(folder, Path.GetFileName(file)));
        }
        await Home();
    }
}
