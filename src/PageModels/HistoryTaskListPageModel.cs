using EvriRex.Data;
using EvriRex.Models;
using EvriRex.PageModels.Popup;
using EvriRex.Pages.PopupPages;
using EvriRex.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Mopups.Services;
using System.Collections.ObjectModel;

namespace EvriRex.PageModels;

/// <summary>
/// Past tasks with the outcome of their submission, newest first, a page at a time; an unexecuted
/// one can be posted late from here.
/// </summary>
public partial class HistoryTaskListPageModel : ObservableObject
{
    private const int PageSize = 20;

    // One page load at a time, so the first load and a scroll cannot fetch the same page twice.
    private readonly SemaphoreSlim loadLock = new(1, 1);
    private bool isAllLoaded;
    private bool isPosting;

    public ObservableCollection<WorkAttendenceRecord> WorkRecordHis { get; } = [];

    public ScheduleGeneratorService ScheduleGeneratorService { get; }
    public BackgroundService BackgroundService { get; }
    public ILogger<HistoryTaskListPageModel> Logger { get; }

    public HistoryTaskListPageModel(ScheduleGeneratorService scheduleGeneratorService, BackgroundService backgroundService, ILogger<HistoryTaskListPageModel> logger)
    {
        ScheduleGeneratorService = scheduleGeneratorService;
        BackgroundService = backgroundService;
        Logger = logger;

        // The page has no appearing hook and the list only asks for more once it holds items,
        // so the first page is loaded here.
        _ = LoadMoreData();
    }

    /// <summary>
    /// Appends the next page of past tasks; nothing more is read once a page comes back short.
    /// </summary>
    public async Task LoadMoreData()
    {
        await loadLock.WaitAsync();
        try
        {
            if (isAllLoaded)
                return;

            var records = await ScheduleGeneratorService.GetHistoryTasks(WorkRecordHis.Count, PageSize) ?? [];
            foreach (var record in records)
                WorkRecordHis.Add(record);

            if (records.Count < PageSize)
                isAllLoaded = true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to load history tasks");
        }
        finally
        {
            loadLock.Release();
        }
    }

    /// <summary>
    /// Posts an unexecuted past task now and shows the outcome; on success the listed record is
    /// replaced by one showing it executed.
    /// </summary>
    public async Task PostDocument(WorkAttendenceRecord record)
    {
        if (record == null || record.IsExcuted || isPosting)
            return;
        isPosting = true;

        try
        {
            var task = new SchedulingTask
            {
                Id = record.Id,
                Afm = record.Afm,
                Name = record.Name,
                Sirname = record.Sirname,
                ActionType = record.ActionType,
                OnTime = record.OnTime,
                IsCancelled = record.IsCancelled
            };

            // PostDocument catches its own failures and answers them as an unexecuted record.
            var result = await BackgroundService.PostDocument(task);

            await MopupService.Instance.PushAsync(new PostDocumentSuccessPage(new PostDocumentSuccessPageModel
            {
                IsSuccess = result.IsExcuted,
                WorkAttendenceRecord = result
            }));

            var index = WorkRecordHis.IndexOf(record);
            if (result.IsExcuted && index >= 0)
                WorkRecordHis[index] = result;
        }
        finally
        {
            isPosting = false;
        }
    }
}
