/*
 * Drives the setup page: it edits local settings, holds the login credentials and builds a
 * registration request. The constructor seeds the user name and password from `App` state.
 * `LoadRegistreInfos` fills `LastRegisterInfo` from the local registration database, and
 * `SendRegisteryRequest` validates that record, checks it against stored requests, sends it
 * through `IRegisterInterface` and stores it only on an "OK" reply. `LogIn` and `LogOut` call the
 * same handler and write or delete the local `LoginInfo` record, then refresh the shell's licence
 * display. `IsBusy` is shared by the commands, and the send, history, login and logout commands
 * return early while it is set.
 */
using EvriRex.DataSqlLite;
using EvriRex.Models;
using EvriRex.Pages.PopupPages;
using EvriRex.Services;
using EvriRex.Utilities;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Mopups.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Syncfusion.Maui.Toolkit.TextInputLayout;
using System.Text;



namespace EvriRex.PageModels;
public partial class SetupPageModel : ObservableObject
{

    #region ObservableProperties
    [ObservableProperty] private bool isMissingConfirmPassword;
    [ObservableProperty] private bool isMissingPassword;
    [ObservableProperty] private bool isMissingUsername;
    [ObservableProperty] private bool isMissingNickName;
    [ObservableProperty] private bool isMissing;
    [ObservableProperty] private bool isBusy;


    [ObservableProperty] private LocalSetting _localSetting;
    [ObservableProperty] private string _userName;
    [ObservableProperty] private string _passwords;
    [ObservableProperty] private bool isLogOutShow;
    [ObservableProperty] private RegisterInfo _lastRegisterInfo;


    /// <summary>
    /// Records read by `LoadRegistreInfos`; after a successful load this is non-null, and its first
    /// element becomes `LastRegisterInfo`.
    /// </summary>
    private List<RegisterInfo> RegisterInfos { get; set; }

    /// <summary>
    /// Holds the last index the getter computed or the setter received; the getter always
    /// recomputes it from `LastRegisterInfo`, so it is never read back.
    /// </summary>
    private int _workerNumberIndex;

    /// <summary>
    /// Maps the two-digit string `YekaUserType` to a zero-based index, for example "03" gives 2 and
    /// setting 2 writes "03"; a null string converts to 0 and gives -1. The setter writes through
    /// the backing field, so only this property's change is raised, and nothing is persisted until
    /// `SaveYeka` runs.
    /// </summary>
    public int YekaUserTypeIndex
    {
        get { return Convert.ToInt32(_localSetting.YekaUserType) - 1; }
        set
        {
            _localSetting.YekaUserType = (value + 1).ToString("D2");
            OnPropertyChanged(nameof(YekaUserTypeIndex));
        }
    }

    /// <summary>
    /// Buckets the worker count into six picker positions, and the setter writes the upper bound of
    /// each bucket, so values round-trip. For example, 7 workers reads as index 2, setting index 2
    /// stores 10, and 10 reads back as 2. Any index of 5 or more stores 100, which reads back as 5.
    /// </summary>
    public int WorkerNumberIndex
    {
        get
        {
            try
            {
                // When `LastRegisterInfo` or its worker count is missing, the pattern fails and
                // the getter returns index 0.
                if (LastRegisterInfo?.WorkerNumbers is int workerNumbers)
                {
                    _workerNumberIndex = workerNumbers switch
                    {
                        <= 2 => 0,
                        >= 3 and <= 5 => 1,
                        >= 6 and <= 10 => 2,
                        >= 11 and <= 15 => 3,
                        >= 16 and <= 20 => 4,
                        _ => 5
                    };
                    return _workerNumberIndex;
                }
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }

        }
        set
        {
            // Creates an empty record so the picker can be set before any registration data has
            // loaded.
            LastRegisterInfo ??= new RegisterInfo();
            LastRegisterInfo.WorkerNumbers = value switch
            {
                0 => 2,
                1 => 5,
                2 => 10,
                3 => 15,
                4 => 20,
                _ => 100
            };
            _workerNumberIndex = value;
        }
    }


    #endregion ObservableProperties
    public ILogger<SetupPageModel> Logger { get; }
    public ModalErrorHandler ErrorHandler { get; }
    public IRegisterInterface RegisterHandler { get; }

    public SetupPageModel(ILogger<SetupPageModel> logger, ModalErrorHandler errorHandler, IRegisterInterface registerHandler)
    {
        Logger = logger;
        ErrorHandler = errorHandler;
        RegisterHandler = registerHandler;

        // Load settings and user information
        _localSetting = App.LocalSetting ?? new LocalSetting();
        // `App.Password` is read as Base64 of UTF-8 bytes, the same form `LogIn` writes. For
        // example "YWJj" decodes to "abc".
        UserName = App.UserName ?? string.Empty;

        // Decode Base64-encoded password if valid; otherwise, assign as-is
        try
        {
            Passwords = string.IsNullOrEmpty(App.Password)
                ? string.Empty
                : Encoding.UTF8.GetString(Convert.FromBase64String(App.Password));
        }
        catch (Exception)
        {
            // Invalid Base64 makes `Convert.FromBase64String` throw, so the stored value is shown
            // unchanged.
            Passwords = App.Password;
        }

        // Control visibility of logout option based on registration status
        if (!string.IsNullOrEmpty(App.RegisterGuid))
        {
            // A stored registration GUID means a login has happened, so the logout option is
            // offered.
            IsLogOutShow = true;
        }
    }

    //Setting Page
    [RelayCommand]
    public async Task LoadRegistreInfos()
    {
        // This command sets `IsBusy` but does not check it first, so it can run alongside other
        // commands.
        IsBusy = true;
        try
        {
            using var database = new RegisterInfoDB();
            var registreInfos = await database.GetRegisterInfo();
            // Ensure RegisterInfos is never null
            RegisterInfos = registreInfos ?? [];
            // An empty list gives a new blank record, so bindings and `WorkerNumberIndex` always
            // have an object to read.
            LastRegisterInfo = RegisterInfos.FirstOrDefault() ?? new RegisterInfo();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to Load RegistreInfos");
            await AppShell.DisplayToastAsync("Failed to Load RegistreInfos");
            // On a database failure a blank record is still assigned, so the form stays editable.
            LastRegisterInfo = new RegisterInfo();
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Persists `_localSetting`, including any change made through `YekaUserTypeIndex`. No try
    /// block here, so an error from `Save` propagates to the command.
    /// </summary>
    [RelayCommand]
    public async Task SaveYeka()
    {
        // Save settings and display a toast notification
        _localSetting.Save();
        await AppShell.DisplayToastAsync(LocalizationResourceManager.Instance["Success"].ToString());
    }


    [RelayCommand]
    public async Task SendRegisteryRequest()
    {
        // Prevent duplicate operations if already busy
        if (IsBusy)
            return;

        // Set busy state to indicate loading
        IsBusy = true;

        // The method runs in three separately guarded phases; only the last has a `finally`, so
        // every earlier exit clears `IsBusy` by hand.
        try
        {
            // Reset validation indicators
            IsMissingNickName = string.IsNullOrWhiteSpace(LastRegisterInfo?.NickName);
            // Every flag is recomputed on each call, so a field filled in since the last attempt
            // loses its warning.
            IsMissingUsername = string.IsNullOrWhiteSpace(LastRegisterInfo?.Username);
            IsMissingPassword = string.IsNullOrWhiteSpace(LastRegisterInfo?.Password);
            IsMissingConfirmPassword = string.IsNullOrWhiteSpace(LastRegisterInfo?.ConfirmPassword);

            // Check for missing fields and perform early exit if needed
            if (IsMissingNickName || IsMissingUsername || IsMissingPassword || IsMissingConfirmPassword)
            {
                IsBusy = false;
                return;
            }

            // Mismatched passwords reuse the missing-field flags to mark both inputs.
            if (LastRegisterInfo?.Password != LastRegisterInfo?.ConfirmPassword)
            {
                IsMissingPassword = true;
                IsMissingConfirmPassword = true;
                IsBusy = false;
                return;
            }
        }
        catch (Exception ex)
        {
            await AppShell.DisplayToastAsync(ex.Message);
            IsBusy = false;
            return;
        }

        try
        {
            using var database = new RegisterInfoDB();
            var registreInfos = await database.GetRegisterInfo();
            // A stored request with the same user name needs confirmation; cancelling stops the
            // send, while continuing sends a second request.
            if (registreInfos != null && registreInfos
                .Any(i => i.Username.Equals(LastRegisterInfo?.Username)))
            {
                if (!await Shell.Current.DisplayAlert("", LocalizationResourceManager.Instance["SameRegisterRequest"].ToString(), LocalizationResourceManager.Instance["Continue"].ToString(), LocalizationResourceManager.Instance["Cancel"].ToString()))
                {
                    IsBusy = false;
                    return;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to validate existing registration requests");
            await AppShell.DisplayToastAsync("Failed to validate existing registration requests");
            IsBusy = false;
            return;
        }

        // Send the registration request
        try
        {
            // Create a new GUID for this request and set it as a property
            LastRegisterInfo.RequestGuid = Guid.NewGuid().ToString();
            // Branch and VAT number come from the current local settings, not from the form.
            LastRegisterInfo.BranchId = LocalSetting.ClientBranchId;
            LastRegisterInfo.VatNumber = LocalSetting.ClientAmf;

            // Call the API to send the registration request
            var response = await RegisterHandler.SendRegisterRequest(LastRegisterInfo);

            // Only replies starting with "OK" are saved locally, so the stored history holds
            // accepted requests only.
            if (response.StartsWith("OK"))
            {
                using var database = new RegisterInfoDB();
                await database.SaveItemAsync(LastRegisterInfo);
                await AppShell.DisplayToastAsync($"{LocalizationResourceManager.Instance["SendRegisterRequest"].ToString()}{LocalizationResourceManager.Instance["Success"].ToString()}");
            }
            else
            {
                await AppShell.DisplayToastAsync($"{LocalizationResourceManager.Instance["SendRegisterRequest"].ToString()}{LocalizationResourceManager.Instance["Fail"].ToString()}");
            }

        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to send registration request");
            await AppShell.DisplayToastAsync($"{LocalizationResourceManager.Instance["SendRegisterRequest"].ToString()}{LocalizationResourceManager.Instance["Fail"].ToString()}");
        }
        finally
        {
            IsBusy = false;
        }

    }

    [RelayCommand]
    public async Task ViewRegisteryHistory()
    {
        // Navigates by the route registered under the history page's type name.
        if (IsBusy) return;
        await Shell.Current.GoToAsync(nameof(Pages.RegisteryHistoryPage));
    }

    [RelayCommand]
    public async Task LogIn()
    {
        if (IsBusy) return;
        IsBusy = true;

        try
        {

            // The AMF from local settings, the user name and the plain-text password are sent.
            var response = await RegisterHandler.LogIn(LocalSetting.ClientAmf, UserName, Passwords);

            // An empty reply ends the command with no message.
            if (!string.IsNullOrEmpty(response))
            {
                // A reply that is not Base64 is treated as a server message and shown in a popup.
                // The `return` still passes through `finally`, which clears `IsBusy`.
                if (!Base64Checker.IsBase64String(response))
                {
                    var popupPage = new PopupDialoguePage(response);
                    await MopupService.Instance.PushAsync(popupPage);
                    return;
                }

                var result = response.Decode();

                // The second element of the decoded array carries the status text that is checked
                // here.
                if (result[1].StartsWith("OK"))
                {
                    // After the leading "OK", the payload is split on '|' into the registration
                    // GUID, the end date as yyyy-MM-dd, the worker count and the session token, in
                    // that order.
                    var values = result[1][2..].Split('|', StringSplitOptions.RemoveEmptyEntries);

                    try
                    {
                        // All three checks must pass. A malformed GUID or date, or an end date
                        // before today, skips the block with no message, while too few fields
                        // throws into the inner catch below.
                        if (Guid.TryParse(values[0], out Guid guid) &&
                            DateTime.TryParseExact(values[1], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime Enddate) &&
                            Enddate >= DateTime.Today)
                        {
                            // The Base64 password is both the stored credential and the key passed
                            // to `Encode` for the end date and worker count.
                            string encodePassword = Convert.ToBase64String(Encoding.UTF8.GetBytes(Passwords));
                            using var database = new LogInInfoDB();
                            LoginInfo loginInfo = new()
                            {
                                RegisterGuid = guid.ToString(),
                                UserName = UserName,
                                Password = encodePassword,
                                EndDate = Enddate.ToString("yyyy-MM-dd").Encode(encodePassword),
                                WorkersCount = values[2].Encode(encodePassword),
                                SessionToken = values[3],
                            };
                            App.LicenceEndDate = Enddate;
                            await database.SaveItemAsync(loginInfo);
                            // End date and worker count are also kept unencoded in secure storage.
                            await SecureStorage.Default.SetAsync("EndDate", Enddate.ToString("yyyy-MM-dd"));
                            await SecureStorage.Default.SetAsync("WorkersCount", values[2]);
                            // A non-numeric count throws here into the inner catch, after the
                            // login record has already been saved.
                            App.WorkerCount = int.Parse(values[2]);
                            // The licence display is refreshed only when the current shell is an
                            // `AppShell`.
                            if (Shell.Current is AppShell appShell)
                            {
                                await appShell.UpdateLicenceEndDate();
                            }
                            await AppShell.DisplaySnackbarAsync(string.Format(LocalizationResourceManager.Instance["LoginSucessful"].ToString() ?? "", UserName) + Environment.NewLine + LocalizationResourceManager.Instance["LicenceEnddate"].ToString() + ":" + Enddate.ToString("yyyy-MM-dd"));
                            IsLogOutShow = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        await AppShell.DisplayToastAsync("Login Failed:" + ex.Message);
                    }

                }
                else
                {
                    // Shows the decoded status text as the failure reason.
                    await AppShell.DisplayToastAsync("Login Failed:" + result[1]);
                }
            }


        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to Login");
            await AppShell.DisplayToastAsync("Failed to Login" + ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    public async Task LogOut()
    {

        if (IsBusy) return;
        IsBusy = true;

        try
        {

            using var databaseLogIn = new LogInInfoDB();
            var itemLogin = await databaseLogIn.GetLoginInfo();
            // Logout proceeds only when the stored login belongs to the current
            // `App.RegisterGuid`; with no stored login nothing happens.
            if (itemLogin != null && itemLogin.RegisterGuid.Equals(App.RegisterGuid))
            {
                var response = await RegisterHandler.LogOut(LocalSetting.ClientAmf, UserName, Passwords);

                if (!string.IsNullOrEmpty(response))
                {
                    // Any non-empty reply deletes the local login, whether or not the server
                    // answered "OK".
                    if (await databaseLogIn.DeleteItemAsync() > 0)
                    {
                        IsLogOutShow = false;
                        if (Shell.Current is AppShell appShell)
                        {
                            await appShell.UpdateLicenceEndDate();
                        }
                        await AppShell.DisplaySnackbarAsync(string.Format(LocalizationResourceManager.Instance["LogoutSuccessful"].ToString() ?? "", UserName));

                    }
                    // A reply that is not "OK" is shown in a popup after the local record has been
                    // removed.
                    if (!response.StartsWith("OK"))
                    {
                        var popupPage = new PopupDialoguePage(response);
                        await MopupService.Instance.PushAsync(popupPage);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to Log out");
            await AppShell.DisplayToastAsync("Failed to Log out" + ex.Message);
        }
        finally
        {
            IsBusy = false;
        }


    }

}
