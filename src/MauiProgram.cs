/*
 * Builds the MAUI app by registering the app class and local notifications, sending logging to
 * daily rolling files, filling the service container and registering shell routes. Services and
 * SetupPageModel are singletons shared for the app's lifetime. The other page models and every
 * page are transient, so each resolution gets a fresh instance with fresh state. Pages reached by
 * GoToAsync with a route name must be among the routes registered at the end.
 */
using EvriRex.Data;
using EvriRex.PageModels;
using EvriRex.PageModels.Popup;
using EvriRex.Pages;
using EvriRex.Services;
using Microsoft.Extensions.Logging;
using Plugin.LocalNotification;
using Serilog;

namespace EvriRex;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseLocalNotification();

        // Daily files log<date>.txt in the app data folder, the files that Send log files mails.
        var logger = new LoggerConfiguration()
            .WriteTo.File(Path.Combine(FileSystem.AppDataDirectory, "log.txt"), rollingInterval: RollingInterval.Day)
            .CreateLogger();
        // With dispose set to true, the logging provider disposes the Serilog logger when it is
        // disposed, which flushes the file sink.
        builder.Logging.AddSerilog(logger, dispose: true);

        builder.Services.AddSingleton<ModalErrorHandler>();
        builder.Services.AddSingleton<IRegisterInterface, RegisterService>();
        builder.Services.AddSingleton<IErganiClientInterface, ErganiService>();
        builder.Services.AddSingleton<IHeartbeatInterface, HeartbeatService>();
        builder.Services.AddSingleton<IPunchRecorderInterface, PunchRecordService>();
        builder.Services.AddSingleton<IAlarmService, AlarmService>();
        builder.Services.AddSingleton<ScheduleGeneratorService>();
        // BackgroundService is registered once as itself. IBackgroundService then resolves to that
        // same instance, so page models injecting the concrete class and code asking for the
        // interface share one object. Registering both types separately would create two.
        builder.Services.AddSingleton<BackgroundService>();
        builder.Services.AddSingleton<IBackgroundService>(sp => sp.GetRequiredService<BackgroundService>());

        // SetupPageModel is the only page model kept as a singleton, so its state lives as long as
        // the app.
        builder.Services.AddSingleton<SetupPageModel>();
        builder.Services.AddTransient<MainPageModel>();
        builder.Services.AddTransient<EmployeesListPageModel>();
        builder.Services.AddTransient<NewEmployeePageModel>();
        builder.Services.AddTransient<SchedulePageModel>();
        builder.Services.AddTransient<TaskListPageModel>();
        builder.Services.AddTransient<HistoryTaskListPageModel>();
        builder.Services.AddTransient<RegisteryHistoryPageModel>();
        builder.Services.AddTransient<AccountingConnectionPageMode>();
        builder.Services.AddTransient<PostDocumentSuccessPageModel>();
        builder.Services.AddTransient<TaskProcessingPageModel>();

        builder.Services.AddTransient<MainPage>();
        builder.Services.AddTransient<MainSetupPage>();
        builder.Services.AddTransient<EmployeesListPage>();
        builder.Services.AddTransient<NewEmployeePage>();
        builder.Services.AddTransient<SchedulePage>();
        builder.Services.AddTransient<TaskListPage>();
        builder.Services.AddTransient<HistoryTaskListPage>();
        builder.Services.AddTransient<RegisteryHistoryPage>();
        builder.Services.AddTransient<AccountingConnectionPage>();
        builder.Services.AddTransient<VacationEmployeeListPage>();
        builder.Services.AddTransient<SendLogFilesPage>();

        // GoToAsync with a page name needs a registered route, as EmployeesListPageModel's moves
        // to NewEmployeePage and SchedulePage do.
        Routing.RegisterRoute(nameof(RegisteryHistoryPage), typeof(RegisteryHistoryPage));
        Routing.RegisterRoute(nameof(NewEmployeePage), typeof(NewEmployeePage));
        Routing.RegisterRoute(nameof(SchedulePage), typeof(SchedulePage));
        Routing.RegisterRoute(nameof(HistoryTaskListPage), typeof(HistoryTaskListPage));

        return builder.Build();
    }
}
