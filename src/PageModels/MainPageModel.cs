using EvriRex.Data;
using EvriRex.Models;
using EvriRex.PageModels.Popup;
using EvriRex.Pages;
using EvriRex.Pages.PopupPages;
using EvriRex.Services;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Mopups.Services;

namespace EvriRex.PageModels;

/// <summary>
/// The card scanner: a work card read by the camera or typed by a card reader is posted to the
/// labour registry as a clock-in (0) or clock-out (1) at the present time.
/// </summary>
public partial class MainPageModel : ObservableObject
{
    public ScheduleGeneratorService ScheduleGeneratorService { get; }
    public BackgroundService BackgroundService { get; }
    public ILogger<MainPageModel> Logger { get; }

    public MainPageModel(ScheduleGeneratorService scheduleGeneratorService, BackgroundService backgroundService, ILogger<MainPageModel> logger)
    {
        ScheduleGeneratorService = scheduleGeneratorService;
        BackgroundService = backgroundService;
        Logger = logger;
    }

    [RelayCommand]
    public async Task SignIn()
    {
        await ScanAndPost(0);
    }

    [RelayCommand]
    public async Task SignOut()
    {
        await ScanAndPost(1);
    }

    /// <summary>
    /// Opens the camera scan page and posts the scanned card; a cancel posts nothing and a text that
    /// is no work card gets the recognition snackbar.
    /// </summary>
    private async Task ScanAndPost(int action)
    {
        // The result is handed on after the scan page has gone on with its own pop.
        var taskCompletionSource = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        await Shell.Current.Navigation.PushModalAsync(new QRScanPage(taskCompletionSource));
        var qrCode = await taskCompletionSource.Task;

        if (qrCode == "Cancelled")
            return;

        await PostDocument(qrCode, action);
    }

    /// <summary>
    /// Stores a task for now from the card and posts it; action -1 (cancel) does nothing.
    /// </summary>
    public async Task PostDocument(string qrCode, int action)
    {
        if (action == -1)
            return;

        var employee = Employee.FromCard(qrCode);
        if (employee == null)
        {
            await Shell.Current.CurrentPage.DisplaySnackbar(LocalizationResourceManager.Instance["QRRecognitionError"].ToString());
            return;
        }

        var now = DateTime.Now;
        var task = new SchedulingTask
        {
            Id = $"{employee.AFM}{now:yyMMddHHmm}",
            Afm = employee.AFM,
            Name = employee.Name,
            Sirname = employee.Sirname,
            ActionType = action,
            OnTime = now
        };

        WorkAttendenceRecord record;
        try
        {
            await ScheduleGeneratorService.AddSchedulingTaskAsync(task);
            record = await BackgroundService.PostDocument(task);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to post document {Id}", task.Id);
            record = new WorkAttendenceRecord(task) { Protocol = ex.Message };
        }

        await MopupService.Instance.PushAsync(new PostDocumentSuccessPage(new PostDocumentSuccessPageModel
        {
            IsSuccess = record.IsExcuted,
            WorkAttendenceRecord = record
        }));
    }
}
