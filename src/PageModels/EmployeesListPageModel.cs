using EvriRex.DataSqlLite;
using EvriRex.Models;
using EvriRex.Pages;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;

namespace EvriRex.PageModels;

/// <summary>
/// The Schedule section: the employees by name, with add, edit, delete and the way to each one's
/// weekly schedule.
/// </summary>
public partial class EmployeesListPageModel : ObservableObject
{
    [ObservableProperty] private ObservableCollection<Employee> _employees = [];
    [ObservableProperty] private bool isBusy;

    public ILogger<EmployeesListPageModel> Logger { get; }

    public EmployeesListPageModel(ILogger<EmployeesListPageModel> logger)
    {
        Logger = logger;
    }

    public async Task Appearing()
    {
        IsBusy = true;
        try
        {
            var database = new EmployeesDb();
            // GetEmployeesList gives null when there are no employees.
            var employees = await database.GetEmployeesList();
            Employees = new ObservableCollection<Employee>(employees ?? []);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to load employees");
            Employees = [];
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    public async Task AddEmployee()
    {
        await Shell.Current.GoToAsync(nameof(NewEmployeePage));
    }

    /// <summary>
    /// NewEmployeePageModel receives the employee and locks its AFM.
    /// </summary>
    public async Task EditEmployee(Employee e)
    {
        await Shell.Current.GoToAsync(nameof(NewEmployeePage), new Dictionary<string, object> { ["Employee"] = e });
    }

    public async Task EditSchedule(Employee e)
    {
        await Shell.Current.GoToAsync(nameof(SchedulePage), new Dictionary<string, object> { ["Employee"] = e });
    }

    /// <summary>
    /// Deletes the employee and its week rows AFM and AFM_B. The rows are deleted one by one,
    /// because ScheduleDb's delete by Afm matches by prefix and would take other employees' rows.
    /// </summary>
    public async Task Delete(Employee e)
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            var employeesDb = new EmployeesDb();
            await employeesDb.DeleteItemAsync(e);

            var scheduleDb = new ScheduleDb();
            var rows = await scheduleDb.GetScheduleWeekByAfm(e.AFM);
            foreach (var row in rows.Where(r => r.Afm == e.AFM || r.Afm == e.AFM + "_B"))
            {
                await scheduleDb.DeleteScheduleWeekAsync(row);
            }

            Employees.Remove(e);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to delete employee");
            await AppShell.DisplayToastAsync(LocalizationResourceManager.Instance["Fail"].ToString());
        }
        finally
        {
            IsBusy = false;
        }
    }
}
