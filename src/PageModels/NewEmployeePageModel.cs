using EvriRex.DataSqlLite;
using EvriRex.Models;
using EvriRex.Pages;
using EvriRex.Utilities;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;

namespace EvriRex.PageModels;

/// <summary>
/// Adds an employee, or edits the one passed as the "Employee" navigation parameter with its AFM
/// locked (AFM is the table's key).
/// </summary>
public partial class NewEmployeePageModel : ObservableObject, IQueryAttributable
{
    #region ObservableProperties
    [ObservableProperty] private string _name;
    [ObservableProperty] private string _sirname;
    [ObservableProperty] private string _afm;
    [ObservableProperty] private bool isEnabled = true;
    [ObservableProperty] private int _id;
    [ObservableProperty] private int _workingHoursPerWeek;
    [ObservableProperty] private string _workPlan;
    [ObservableProperty] private int _workPlanIndex;
    [ObservableProperty] private bool isTableVisible;
    [ObservableProperty] private string _weekABName = "A";
    [ObservableProperty] private int _weekPlanABIndex;
    [ObservableProperty] private bool isBusy;
    #endregion ObservableProperties

    /// <summary>
    /// The plan text starts with its number, which ScheduleGeneratorService reads: "1 " one fixed
    /// week, "2 " weeks A and B in turn.
    /// </summary>
    public List<string> WorkPlans { get; } =
    [
        "1 " + LocalizationResourceManager.Instance["FixedWeek"].ToString(),
        "2 " + LocalizationResourceManager.Instance["AlternatingWeeks"].ToString()
    ];

    private static readonly string[] WeekNames = ["A", "B"];

    public ILogger<NewEmployeePageModel> Logger { get; }

    public NewEmployeePageModel(ILogger<NewEmployeePageModel> logger)
    {
        Logger = logger;
        WorkPlan = WorkPlans[0];
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.TryGetValue("Employee", out var value) && value is Employee employee)
        {
            Afm = employee.AFM;
            IsEnabled = false;
            Name = employee.Name;
            Sirname = employee.Sirname;
            Id = employee.Id;
            WorkingHoursPerWeek = employee.WorkingHoursPerWeek;
            // A stored plan may be in another language, so only its number is matched.
            WorkPlanIndex = employee.WorkPlan?.StartsWith("2 ") == true ? 1 : 0;
            WeekABName = employee.CurrentScheduleName == "B" ? "B" : "A";
        }
    }

    #region Picker sync
    // The pickers bind both SelectedItem and SelectedIndex, so each pair is kept in step.
    partial void OnWorkPlanIndexChanged(int value)
    {
        if (value >= 0 && value < WorkPlans.Count)
            WorkPlan = WorkPlans[value];
    }

    partial void OnWorkPlanChanged(string value)
    {
        var index = WorkPlans.IndexOf(value);
        if (index >= 0)
            WorkPlanIndex = index;
        IsTableVisible = value?.StartsWith("2 ") == true;
    }

    partial void OnWeekPlanABIndexChanged(int value)
    {
        if (value >= 0 && value < WeekNames.Length)
            WeekABName = WeekNames[value];
    }

    partial void OnWeekABNameChanged(string value)
    {
        var index = Array.IndexOf(WeekNames, value);
        if (index >= 0)
            WeekPlanABIndex = index;
    }
    #endregion Picker sync

    /// <summary>
    /// Fills AFM, surname and name from a work card; a cancel or a text that is no card changes
    /// nothing. The AFM of an employee being edited stays locked.
    /// </summary>
    [RelayCommand]
    public async Task Scan()
    {
        var tcs = new TaskCompletionSource<string>();
        await Shell.Current.Navigation.PushModalAsync(new QRScanPage(tcs));
        var qrCode = await tcs.Task;

        if (qrCode == "Cancelled")
            return;

        var card = Employee.FromCard(qrCode);
        if (card == null)
        {
            await AppShell.DisplaySnackbarAsync(LocalizationResourceManager.Instance["QRRecognitionError"].ToString());
            return;
        }

        if (IsEnabled)
            Afm = card.AFM;
        Sirname = card.Sirname;
        Name = card.Name;
    }

    [RelayCommand]
    public async Task Save()
    {
        if (IsBusy) return;

        if (string.IsNullOrWhiteSpace(Afm) || string.IsNullOrWhiteSpace(Name))
        {
            await AppShell.DisplaySnackbarAsync(LocalizationResourceManager.Instance["AfmAndNameRequired"].ToString());
            return;
        }

        IsBusy = true;
        try
        {
            var employee = new Employee
            {
                AFM = Afm.Trim(),
                Id = Id,
                Name = Name.Trim(),
                Sirname = Sirname?.Trim(),
                WorkingHoursPerWeek = WorkingHoursPerWeek,
                WorkPlan = WorkPlan ?? WorkPlans[0],
                CurrentWeekNumber = DateTimeExtentions.GetWeeNumber(DateTime.Today),
                CurrentScheduleName = string.IsNullOrEmpty(WeekABName) ? "A" : WeekABName,
                LastUpdateDate = DateTime.Today,
            };

            var database = new EmployeesDb();
            await database.SaveItemAsync(employee);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to save employee");
            await AppShell.DisplayToastAsync(LocalizationResourceManager.Instance["Fail"].ToString());
            return;
        }
        finally
        {
            IsBusy = false;
        }

        await Shell.Current.GoToAsync("..");
    }
}
