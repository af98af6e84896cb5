using EvriRex.DataSqlLite;
using EvriRex.Models;
using EvriRex.Pages.PopupPages;
using EvriRex.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Mopups.Services;
using System.Collections.ObjectModel;

namespace EvriRex.PageModels;

/// <summary>
/// The registration requests stored on the device, newest first; a request can be deleted once the
/// registration server agrees.
/// </summary>
public partial class RegisteryHistoryPageModel : ObservableObject
{
    [ObservableProperty] private ObservableCollection<RegisterInfo> _registerInfos = [];
    [ObservableProperty] private RegisterInfo _selectedRegisterInfo;

    public IRegisterInterface RegisterHandler { get; }
    public ILogger<RegisteryHistoryPageModel> Logger { get; }

    public RegisteryHistoryPageModel(IRegisterInterface registerHandler, ILogger<RegisteryHistoryPageModel> logger)
    {
        RegisterHandler = registerHandler;
        Logger = logger;
    }

    public async Task LoadData()
    {
        try
        {
            var database = new RegisterInfoDB();
            // GetRegisterInfo gives the newest first, and null when there are none.
            var registerInfos = await database.GetRegisterInfo();
            RegisterInfos = new ObservableCollection<RegisterInfo>(registerInfos ?? []);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to load register infos");
            RegisterInfos = [];
        }
    }

    /// <summary>
    /// Asks the server to delete the request; an "OK" answer deletes the stored row, any other answer
    /// is shown.
    /// </summary>
    [RelayCommand]
    public async Task Delete(RegisterInfo info)
    {
        if (info == null)
            return;

        try
        {
            var response = await RegisterHandler.DeleteRegisterRequest(info.RequestGuid);

            if (response?.StartsWith("OK") == true)
            {
                var database = new RegisterInfoDB();
                await database.DeleteItemAsync(info.RequestGuid);
                SelectedRegisterInfo = null;
                await LoadData();
            }
            else
            {
                var popupPage = new PopupDialoguePage(response ?? string.Empty);
                await MopupService.Instance.PushAsync(popupPage);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to delete register request");
            await AppShell.DisplayToastAsync($"{LocalizationResourceManager.Instance["Delete"].ToString()}{LocalizationResourceManager.Instance["Fail"].ToString()}");
        }
    }
}
