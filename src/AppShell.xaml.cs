/*
 * Reads the saved language and licence state at startup and applies them to the shell's theme and
 * language selectors, licence labels and the visibility of three shell tabs. The constructor fills
 * both segmented controls, setting the language index while a guard flag is raised, then blocks
 * until the licence check has finished. Both selection handlers later write user choices back to
 * the app theme, the culture and the saved settings. The static snackbar and toast helpers show
 * transient messages.
 */
using EvriRex.DataSqlLite;
using EvriRex.Models;
using EvriRex.Pages;
using EvriRex.Utilities;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Syncfusion.Maui.Toolkit.SegmentedControl;
using System.ComponentModel;
using System.Globalization;

namespace EvriRex;

public partial class AppShell : Shell, INotifyPropertyChanged
{
    /// <summary>
    /// Raised only while the constructor sets the language index, so the selection handler does not
    /// reset the culture or save settings at startup.
    /// </summary>
    private bool isAuto;

    /// <summary>
    /// The order must match both index mappings: 0 is Greek "el", 1 is Chinese "zh" and 2 is
    /// English "en". The names are resolved once, in the culture active when the shell is built.
    /// </summary>
    public List<string> Languages { get; } =
    new List<string> {
        LocalizationResourceManager.Instance["Greek"].ToString(),
        LocalizationResourceManager.Instance["Chinese"].ToString(),
        LocalizationResourceManager.Instance["English"].ToString()
    };

    public AppShell()
    {
        try
        {
            InitializeComponent();

            // Set the appropriate theme on SegmentedControl
            var currentTheme = Application.Current.RequestedTheme;
            // Only Light maps to index 0; Dark and Unspecified both select index 1.
            ThemeSegmentedControl.SelectedIndex = currentTheme == AppTheme.Light ? 0 : 1;

            LanguageControl.ItemsSource = Languages;
            isAuto = true;
            // A missing setting or an unknown code falls to index 2, English; for example "zh"
            // gives 1.
            LanguageControl.SelectedIndex = (App.LocalSetting?.DefaultLanguage) switch
            {
                "el" => 0,
                "zh" => 1,
                _ => 2,
            };
            isAuto = false;
            // Blocks the constructor until the licence labels and tab visibility have been set.
            Task.Run(async () => await UpdateLicenceEndDate()).Wait();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"AppShell constructor failed: {ex}");
            // Rethrows after logging, so shell creation still fails.
            throw;
        }
    }

    #region Method
    public static async Task DisplaySnackbarAsync(string message)
    {
        // This token is never cancelled, so the snackbar stays for its default duration.
        var cancellationTokenSource = new CancellationTokenSource();
        var snackbarOptions = new SnackbarOptions
        {
            BackgroundColor = Color.FromArgb("#FF3300"),
            TextColor = Colors.White,
            ActionButtonTextColor = Colors.Yellow,
            CornerRadius = new CornerRadius(0),
            Font = Microsoft.Maui.Font.SystemFontOfSize(18),
            ActionButtonFont = Microsoft.Maui.Font.SystemFontOfSize(14),

        };

        var snackbar = Snackbar.Make(message, visualOptions: snackbarOptions);

        await snackbar.Show(cancellationTokenSource.Token);

    }
    public static async Task DisplayToastAsync(string message)
    {
        // On Windows no toast is shown, and the method returns at once.
        if (OperatingSystem.IsWindows())return;

        var toast = Toast.Make(message, CommunityToolkit.Maui.Core.ToastDuration.Short,18);

        // Cancels showing the toast if it has not finished within five seconds.
        var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));

        await toast.Show(cancellationTokenSource.Token);
    }
    #endregion

    #region Event
    private void SfSegmentedControl_SelectionChanged(object sender, Syncfusion.Maui.Toolkit.SegmentedControl.SelectionChangedEventArgs e)
    {

        // Index 0 sets Light and any other index sets Dark, overriding the system theme.
        Application.Current.UserAppTheme = e.NewIndex == 0 ? AppTheme.Light : AppTheme.Dark;
    }
    #endregion

    #region LanguageControl
    private void LanguageControl_SelectionChanged(object sender, Syncfusion.Maui.Toolkit.SegmentedControl.SelectionChangedEventArgs e)
    {
        if (isAuto)
            return;
        var language = "en";
        // A null index keeps the default "en".
        if (e.NewIndex is int idx)
            language = idx switch
            {
                0 => "el",
                1 => "zh",
                _ => "en",
            };
        try
        {
            // The culture is applied before the setting is saved, so if creating it throws,
            // nothing is persisted and the error is only written to the console.
            LocalizationResourceManager.Instance.SetCulture(new System.Globalization.CultureInfo(language));
            App.LocalSetting.DefaultLanguage = language;
            App.LocalSetting?.Save();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    #endregion

    public async Task UpdateLicenceEndDate()
    {
        // No cached end date but a guid exists: the stored end date is decoded with App.Password,
        // or the stored password when that is null. Element 1 is parsed as an invariant date. A
        // missing record or a past date shows NotRegistered and leaves tab visibility unchanged.
        if (App.LicenceEndDate == default && !string.IsNullOrEmpty(App.RegisterGuid))
        {
        using var database = new LogInInfoDB();
            var loginInfo = await database.GetLoginInfo();
            if (loginInfo != null)
            {
                if (DateTime.Parse(RegisteryResultExtentions.Decode(loginInfo.EndDate, App.Password?? loginInfo.Password)[1], CultureInfo.InvariantCulture) is DateTime enddate && enddate >= DateTime.Today)
                {
                    App.LicenceEndDate = enddate;
                    lbl_LicenceEnddate.Text = LocalizationResourceManager.Instance["LicenceEnddate"].ToString() + ":" + App.LicenceEndDate.ToString("yyyy-MM-dd");
                    lbl_guid.Text = App.RegisterGuid;
                    ShellContent_Schedule.IsVisible = true;
                    ShellContent_Task.IsVisible = true;
                    ShellContent_Connection.IsVisible = true;
                    return;
                }
            }
            lbl_LicenceEnddate.Text = LocalizationResourceManager.Instance["NotRegistered"].ToString();
        }
        else
        {
            // Either an end date is cached or there is no guid. The stored record must match the
            // current guid and the date must not be past; otherwise the guid and date are cleared
            // and the tabs are hidden.
            using var database = new LogInInfoDB();
            var savedLicenseData = await database.GetLoginInfo();
            if (savedLicenseData != null && savedLicenseData.RegisterGuid.Equals( App.RegisterGuid)
                && App.LicenceEndDate >= DateTime.Today
                )
            { 
                ShellContent_Schedule.IsVisible = true;
                ShellContent_Task.IsVisible =true; 
                ShellContent_Connection.IsVisible = true; 
                lbl_LicenceEnddate.Text = LocalizationResourceManager.Instance["LicenceEnddate"].ToString() + ":" + App.LicenceEndDate.ToString("yyyy-MM-dd");
                lbl_guid.Text = App.RegisterGuid;
                return;
            }
            App.RegisterGuid = null;
            App.LicenceEndDate = default;

            lbl_LicenceEnddate.Text = LocalizationResourceManager.Instance["NotRegistered"].ToString();
            lbl_guid.Text =  "";
            ShellContent_Schedule.IsVisible = false;
            ShellContent_Task.IsVisible = false;
            ShellContent_Connection.IsVisible = false;
        }
    }
}
