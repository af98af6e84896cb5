/*
 * Shell passes an Employee through ApplyQueryAttributes, which starts LoadData. LoadData reads the
 * employee's schedule rows into rowA and rowB, creating empty ones when a row is missing, and
 * turns each row into seven DailyTime items bound as WeekA and WeekB. Save writes the edited items
 * back into those same row objects and stores them, writing week B only when it is shown, then
 * shows a toast and navigates back. rowA and rowB are shared between loading and saving, so Save
 * depends on LoadData having run for the current employee.
 */
using EvriRex.DataSqlLite;
using EvriRex.Models;
using EvriRex.Services;
using EvriRex.Utilities;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Globalization;

namespace EvriRex.PageModels;

/// <summary>
/// One employee's weekly schedule: week A in the row with Afm AFM and, for a "2 " plan, week B
/// in the row with Afm AFM_B, one DailyTime per day Monday to Sunday.
/// </summary>
public partial class SchedulePageModel : ObservableObject, IQueryAttributable
{
    [ObservableProperty] private Employee _employee;
    [ObservableProperty] private ObservableCollection<DailyTime> _weekA = [];
    [ObservableProperty] private ObservableCollection<DailyTime> _weekB = [];
    /// <summary>
    /// Decides both whether week B is shown and whether Save writes rowB.
    /// </summary>
    [ObservableProperty] private bool isWeekBVisible;
    [ObservableProperty] private bool isBusy;

    /// <summary>
    /// Kept from LoadData to Save, so the object that is saved is the one that was loaded, with its
    /// Id.
    /// </summary>
    private ScheduleWeek rowA;
    private ScheduleWeek rowB;

    public ILogger<SchedulePageModel> Logger { get; }
    public ModalErrorHandler ErrorHandler { get; }

    public SchedulePageModel(ILogger<SchedulePageModel> logger, ModalErrorHandler errorHandler)
    {
        Logger = logger;
        ErrorHandler = errorHandler;
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.TryGetValue("Employee", out var value) && value is Employee employee)
        {
            Employee = employee;
            // ApplyQueryAttributes cannot await, so the load runs unobserved and its errors go to
            // ErrorHandler.
            LoadData().FireAndForgetSafeAsync(ErrorHandler);
        }
    }

    public async Task LoadData()
    {
        if (Employee == null) return;
        IsBusy = true;
        try
        {
            var afm = Employee.AFM;
            var database = new ScheduleDb();
            // The lookup matches by prefix, so only the employee's own two rows are kept.
            var rows = await database.GetScheduleWeekByAfm(afm);
            // A missing row becomes a new ScheduleWeek with only Afm set. For example, AFM "123"
            // looks for rows "123" and "123_B".
            rowA = rows.FirstOrDefault(r => r.Afm == afm) ?? new ScheduleWeek { Afm = afm };
            rowB = rows.FirstOrDefault(r => r.Afm == afm + "_B") ?? new ScheduleWeek { Afm = afm + "_B" };

            // Only a WorkPlan that starts with "2" followed by a space shows week B. A null
            // WorkPlan gives false.
            IsWeekBVisible = Employee.WorkPlan?.StartsWith("2 ") == true;
            WeekA = ToDailyTimes(rowA);
            WeekB = ToDailyTimes(rowB);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    public async Task Save()
    {
        // LoadData also sets IsBusy, so a save pressed while a load is running is ignored.
        if (IsBusy || Employee == null) return;
        IsBusy = true;
        try
        {
            var database = new ScheduleDb();
            // The rows keep their Id, so a loaded row is updated and a new one inserted.
            ToRow(WeekA, rowA);
            await database.SaveItemAsync(rowA);
            if (IsWeekBVisible)
            {
                ToRow(WeekB, rowB);
                await database.SaveItemAsync(rowB);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to save schedule");
            await AppShell.DisplayToastAsync(LocalizationResourceManager.Instance["Fail"].ToString());
            // The return skips the success toast and the navigation, and the finally block still
            // clears IsBusy.
            return;
        }
        finally
        {
            IsBusy = false;
        }

        await AppShell.DisplayToastAsync(LocalizationResourceManager.Instance["Success"].ToString());
        // The page goes back to the previous one only after a successful save.
        await Shell.Current.GoToAsync("..");
    }

    /// <summary>
    /// Day titles in the app's language, as DayOfWeekConverter names days.
    /// </summary>
    private static ObservableCollection<DailyTime> ToDailyTimes(ScheduleWeek row)
    {
        // Uses "en" when there is no local setting or no stored language.
        var format = CultureInfo.GetCultureInfo(App.LocalSetting?.DefaultLanguage ?? "en").DateTimeFormat;
        return
        [
            new DailyTime(format.GetDayName(DayOfWeek.Monday), row.Monday),
            new DailyTime(format.GetDayName(DayOfWeek.Tuesday), row.Tuesday),
            new DailyTime(format.GetDayName(DayOfWeek.Wednesday), row.Wednesday),
            new DailyTime(format.GetDayName(DayOfWeek.Thursday), row.Thursday),
            new DailyTime(format.GetDayName(DayOfWeek.Friday), row.Friday),
            new DailyTime(format.GetDayName(DayOfWeek.Saturday), row.Saturday),
            new DailyTime(format.GetDayName(DayOfWeek.Sunday), row.Sunday),
        ];
    }

    /// <summary>
    /// Index 0 is Monday and index 6 is Sunday, the same order ToDailyTimes builds. A list with
    /// fewer than seven items throws.
    /// </summary>
    private static void ToRow(IList<DailyTime> days, ScheduleWeek row)
    {
        row.Monday = days[0].ToText();
        row.Tuesday = days[1].ToText();
        row.Wednesday = days[2].ToText();
        row.Thursday = days[3].ToText();
        row.Friday = days[4].ToText();
        row.Saturday = days[5].ToText();
        row.Sunday = days[6].ToText();
    }
}
