/*
 * Starts the application. The constructor blocks until the saved local setting has set the UI
 * culture. It then blocks until the stored registration, session, credential, licence-end and
 * worker-count values have been read into static properties, and only then logs the start. Other
 * code reads these values through App's static properties, and SetupVM is resolved from the
 * service container on first access.
 */
using System.Globalization;
using EvriRex.DataSqlLite;
using EvriRex.Models;
using EvriRex.PageModels;
using EvriRex.Utilities;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;

namespace EvriRex;
public partial class App : Application
{
    public App(ILogger<App> logger)
	{
		InitializeComponent();
        // Each call runs on a pool thread and is waited on, so getLang finishes before
        // ReadSecureStorage starts, and both finish before the constructor returns.
        Task.Run(getLang).Wait();
        Task.Run(ReadSecureStorage).Wait();
        Logger = logger;
        Logger.LogInformation("Application Started");
    }

    private async Task ReadSecureStorage()
    {
        RegisterGuid = await SecureStorage.Default.GetAsync("RegisterGuid");
        SessionToken = await SecureStorage.Default.GetAsync("SessionToken");
        UserName = await SecureStorage.Default.GetAsync("UserName");
        Password = await SecureStorage.Default.GetAsync("Password");
        var endDate = await SecureStorage.Default.GetAsync("EndDate");
        if (!string.IsNullOrWhiteSpace(endDate))
        {
            try
            {
                // Only an exact four-digit year, two-digit month, two-digit day form is accepted;
                // any other text leaves LicenceEndDate at its default.
                if (DateTime.TryParseExact(endDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate))
                {
                    LicenceEndDate = parsedDate;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        var workerCount = await SecureStorage.Default.GetAsync("WorkersCount");
        if (!string.IsNullOrWhiteSpace(workerCount))
        {
            try
            {
                // Text that is not a whole number in Int32 range throws here, and the count
                // becomes 0.
                WorkerCount = Convert.ToInt32(workerCount);
            }
            catch (Exception)
            {
                WorkerCount = 0;
            }

        }
        if (!string.IsNullOrWhiteSpace(RegisterGuid))
        {


            // A zero count, whether stored or from failed parsing, is refilled from the saved
            // login info; when no count was stored, WorkerCount stays null and this branch is
            // skipped.
            if (WorkerCount == 0)
            {
                try
                {
                    using var database = new LogInInfoDB();
                    var loginInfo = await database.GetLoginInfo();

                    if (loginInfo != null)
                    {
                        // Takes the second element of the value decoded with the stored password
                        // and writes it back, so later starts read it from storage; any failure is
                        // only printed.
                        WorkerCount = Convert.ToInt32(loginInfo.WorkersCount.Decode(Password)[1]);
                        await SecureStorage.Default.SetAsync("WorkersCount", $"{WorkerCount}");
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }
    }

    private static SetupPageModel setupVM;
    /// <summary>
    /// Made on first use, so after the settings above have been read.
    /// </summary>
    public static SetupPageModel SetupVM => setupVM ??= IPlatformApplication.Current.Services.GetRequiredService<SetupPageModel>();
    public static LocalSetting LocalSetting { get; set; }
    public static string RegisterGuid { get; set; }
    public static string SessionToken { get; set; }
    public static string UserName { get; set; }
    public static string Password { get; set; }
    public static int? WorkerCount { get; set; }
    public static DateTime LicenceEndDate { get; set; }
    public ILogger<App> Logger { get; }
    protected override Window CreateWindow(IActivationState activationState)
    {
        return new Window(new AppShell());
    }
    async Task getLang()
    {
        try
        {
            using (var database = await LocalSettingDB.Instance)
            {
                LocalSetting = await database.GetLocalSetting();
            }
            // An empty settings store falls back to a new LocalSetting, whose DefaultLanguage then
            // sets the culture.
            if (LocalSetting == null)
            {
                LocalSetting = new LocalSetting();
            }

            LocalizationResourceManager.Instance.SetCulture(new CultureInfo(LocalSetting.DefaultLanguage));
        }
        catch (Exception)
        {
            // Any failure, including a culture name CultureInfo rejects, leaves a fresh
            // LocalSetting and the culture unchanged.
            LocalSetting = new LocalSetting();
        }
    }
    protected override void OnStart()
    {
        base.OnStart();
    }

    public override void CloseWindow(Window window)
    {
        base.CloseWindow(window);
    }
}
