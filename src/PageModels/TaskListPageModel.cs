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
    public async Task CancelOrRestoreTask(SchedulingTask task)
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            task.IsCancelled = await ScheduleGenerator.CancelOrRestoreTask(task.Id, task.Afm, task.OnTime);
            await ScheduleGenerator.CheckAlarm([task]);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to cancel or restore task");
            await AppShell.DisplayToastAsync(LocalizationResourceManager.Instance["Fail"].ToString());
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    public async Task GenerateTodayTasks()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            var count = await ScheduleGenerator.GenerateTodayTasks(DateTime.Today);
            await LoadData();
            await AppShell.DisplayToastAsync(string.Format(LocalizationResourceManager.Instance["TasksGenerated"].ToString() ?? "{0}", count));
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to generate today's tasks");
            await AppShell.DisplayToastAsync(LocalizationResourceManager.Instance["Fail"].ToString());
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// The background service generates today's tasks and sets the daily alarm; its notification
    /// tells the outcome.
    /// </summary>
    [RelayCommand]
    public async Task SetRepeatAlarm()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            await BackgroundService.SetRepeatAlarm();
            await LoadData();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to set the daily alarm");
            await AppShell.DisplayToastAsync(LocalizationResourceManager.Instance["Fail"].ToString());
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Only future tasks are deleted; past ones stay for the history.
    /// </summary>
    [RelayCommand]
    public async Task DeleteTasks()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            await ScheduleGenerator.DeleteSchedulingTask();
            await LoadData();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to delete tasks");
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
