using EvriRex.PageModels;
using EvriRex.Pages.PopupPages;
#if ANDROID
using EvriRex.Platforms.Android;
#endif
using CommunityToolkit.Maui.Alerts;
using Plugin.LocalNotification;

namespace EvriRex.Pages;

public partial class MainPage : ContentPage
{
    System.Timers.Timer timer { get; set; }

    readonly MainPageModel model;
    readonly INotificationService notificationService;
    public MainPage(MainPageModel model)
    {
        InitializeComponent();
        BindingContext = model;
        this.model = model;
        this.notificationService = IPlatformApplication.Current.Services.GetService<INotificationService>();
        this.btn_StartService.IsVisible = true;
    }

    private void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            lbl_Time.Text = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
        });
    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();

        timer = new System.Timers.Timer(1000);
        timer.Elapsed += (s, e) =>
        {
            Timer_Elapsed(s, e);
        };
        timer.Start();

        MainThread.BeginInvokeOnMainThread(() =>
        {
            Task.Delay(1000).ContinueWith(_ =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    txt_QRCode.Focus();
                });
            });
        });

        if (String.IsNullOrEmpty(App.RegisterGuid))
            await Shell.Current.DisplaySnackbar(LocalizationResourceManager.Instance["NotRegistered"].ToString());
        else if (Math.Round((App.LicenceEndDate - DateTime.Now).TotalDays, 0) < 30)
            await Shell.Current.DisplaySnackbar(string.Format(LocalizationResourceManager.Instance["LicenceDaysLeft"].ToString(), Math.Round((App.LicenceEndDate - DateTime.Now).TotalDays, 0)));
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        if (timer != null)
        {
            timer.Stop();
            timer.Elapsed -= (s, e) =>
            {
                Timer_Elapsed(s, e);
            };
            timer.Dispose();
        }
    }
    private async void Button_Clicked(object sender, EventArgs e)
    {
#if ANDROID
        AndriodServcieManager.StartMyService();
#endif
        var request = new NotificationRequest
        {
            NotificationId = 111,
            Title = LocalizationResourceManager.Instance["EnableNotification"].ToString(),
            Description =
            LocalizationResourceManager.Instance["EnableNotification"].ToString()
            + LocalizationResourceManager.Instance["Success"].ToString(),
            BadgeNumber = 1,
            CategoryType = NotificationCategoryType.Alarm,

            Android =
            {
                IconSmallName = { ResourceName = "notificationicon" },
                IconLargeName = { ResourceName = "ergani_logo_h" },
                Color = { ResourceName = "colorPrimary" },
                Priority = Plugin.LocalNotification.AndroidOption.AndroidPriority.High
            }
        };

        if (!await notificationService.AreNotificationsEnabled())
        {
            await notificationService.RequestNotificationPermission();
        }
        await notificationService.Show(request);
    }

    private void btn_StopService_Clicked(object sender, EventArgs e)
    {
#if ANDROID
        if (AndriodServcieManager.IsRunning)
        {
            AndriodServcieManager.StopMyServcie();
        }
#endif
    }

    private async void txt_QRCode_Completed(object sender, EventArgs e)
    {
        if (txt_QRCode.Text?.StartsWith("erg|nm") != true)
        {
            txt_QRCode.Text = String.Empty;
            await Shell.Current.CurrentPage.DisplaySnackbar(LocalizationResourceManager.Instance["QRRecognitionError"].ToString());
            return;
        }
        var qrCode = txt_QRCode.Text;
        txt_QRCode.Text = String.Empty;
        SelectActionTypePage popup = new SelectActionTypePage();
        await Mopups.Services.MopupService.Instance.PushAsync(popup);
        var action = await popup.PopupDismissedTask;
        await model.PostDocument(qrCode, action);
    }
}
