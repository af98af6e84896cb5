using EvriRex.Data;
using EvriRex.Models;
using EvriRex.Pages;
using EvriRex.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;

namespace EvriRex.PageModels;

/// <summary>
/// The Task section: upcoming tasks page by page with their alarm and cancelled state, and the
/// buttons that generate, schedule daily and delete them.
/// </summary>
public partial class TaskListPageModel : ObservableObject
{
    private const int PageSize = 20;

    [ObservableProperty] private ObservableCollection<SchedulingTask> _schedulingTasks = [];
    [ObservableProperty] private bool isBusy;

    public ILogger<TaskListPageModel> Logger { get; }
    public ScheduleGeneratorService ScheduleGenerator { get; }
    public IBackgroundService BackgroundService { get; }

    public TaskListPageModel(ILogger<TaskListPageModel> logger, ScheduleGeneratorService scheduleGenerator, IBackgroundService backgroundService)
    {
        Logger = logger;
        ScheduleGenerator = scheduleGenerator;
        BackgroundService = backgroundService;
    }

    /// <summary>
    /// Reloads the first page.
    /// </summary>
    public async Task LoadData()
    {
        // GetAllSchedulingTasks gives null on error.
        var tasks = await ScheduleGenerator.GetAllSchedulingTasks(0, PageSize) ?? [];
        var list = new ObservableCollection<SchedulingTask>(tasks);
        await ScheduleGenerator.CheckAlarm(list);
        SchedulingTasks = list;
    }

    public async Task LoadMoreData()
    {
        var tasks = await ScheduleGenerator.GetAllSchedulingTasks(SchedulingTasks.Count, PageSize);
        if (tasks == null || tasks.Count == 0) return;
        var more = new ObservableCollection<SchedulingTask>(tasks);
        await ScheduleGenerator.CheckAlarm(more);
        foreach (var task in more)
            SchedulingTasks.Add(task);
    }

    /// <summary>
    /// A cancelled task loses its alarm, a restored one gets it again.
    /// </summary>
    public Task CancelOrRestoreTask(SchedulingTask task) => Busy("cancel or restore a task", async () =>
    {
        task.IsCancelled = await ScheduleGenerator.CancelOrRestoreTask(task.Id, task.Afm, task.OnTime);
        await ScheduleGenerator.CheckAlarm([task]);
    });

    [RelayCommand]
    public Task GenerateTodayTasks() => Busy("generate today's tasks", async () =>
    {
        var count = await ScheduleGenerator.GenerateTodayTasks(DateTime.Today);
        await LoadData();
        await AppShell.DisplayToastAsync(string.Format(LocalizationResourceManager.Instance["TasksGenerated"].ToString() ?? "{0}", count));
    });

    /// <summary>
    /// The background service generates today's tasks and sets the daily alarm; its notification
    /// tells the outcome.
    /// </summary>
    [RelayCommand]
    public Task SetRepeatAlarm() => Busy("set the daily alarm", async () =>
    {
        await BackgroundService.SetRepeatAlarm();
        await LoadData();
    });

    /// <summary>
    /// Only future tasks are deleted; past ones stay for the history.
    /// </summary>
    [RelayCommand]
    public Task DeleteTasks() => Busy("delete future tasks", async () =>
    {
        await ScheduleGenerator.DeleteSchedulingTask();
        await LoadData();
    });

    /// <summary>
    /// One action at a time; a failure is logged and shown as a toast.
    /// </summary>
    private async Task Busy(string action, Func<Task> work)
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            await work();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to {Action}", action);
            await AppShell.DisplayToastAsync(LocalizationResourceManager.Instance["Fail"].ToString());
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    public async Task History()
    {
        await Shell.Current.GoToAsync(nameof(HistoryTaskListPage));
    }
}
