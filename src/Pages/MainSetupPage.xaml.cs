/*
 * Builds the setup page in code and binds every control by property path to the shared
 * App.SetupVM. It has three sections: service settings, a registration form with required-field
 * warnings, and login. IsLogOutShow switches the login section between its log-in and log-out
 * controls.
 */
using EvriRex.PageModels;
using EvriRex.Services;
using CommunityToolkit.Maui.Converters;

namespace EvriRex.Pages;

public partial class MainSetupPage : ContentPage
{
    public MainSetupPage()
    {
        InitializeComponent();
        BindingContext = App.SetupVM;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The registration entries bind to LastRegisterInfo, which only this command loads.
        await App.SetupVM.LoadRegistreInfosCommand.ExecuteAsync(null);
    }

    private void InitializeComponent()
    {
        this.SetBinding(IsBusyProperty, nameof(SetupPageModel.IsBusy));

        var layout = new VerticalStackLayout
        {
            Padding = new Thickness(20),
            Spacing = 10
        };

        // Client and registry service settings
        layout.Add(CreateHeader("Client settings"));
        layout.Add(CreateEntry("Client AMF", "LocalSetting.ClientAmf"));
        layout.Add(CreateEntry("Client branch id", "LocalSetting.ClientBranchId", keyboard: Keyboard.Numeric));
        layout.Add(CreateEntry("Service user name", "LocalSetting.YekaUserName"));

        var userTypePicker = new Picker { Title = "User type", ItemsSource = new List<string> { "01", "02" } };
        userTypePicker.SetBinding(Picker.SelectedIndexProperty, nameof(SetupPageModel.YekaUserTypeIndex));
        layout.Add(userTypePicker);

        layout.Add(CreateEntry("Service password", "LocalSetting.YekaPassword", isPassword: true));

        var saveButton = new Button { Text = "Save" };
        saveButton.SetBinding(Button.CommandProperty, nameof(SetupPageModel.SaveYekaCommand));
        layout.Add(saveButton);

        // Registration request
        layout.Add(CreateHeader("Registration"));
        layout.Add(CreateMissingLabel(nameof(SetupPageModel.IsMissingNickName)));
        layout.Add(CreateEntry("Nickname", "LastRegisterInfo.NickName"));
        layout.Add(CreateMissingLabel(nameof(SetupPageModel.IsMissingUsername)));
        layout.Add(CreateEntry("Username", "LastRegisterInfo.Username"));
        layout.Add(CreateMissingLabel(nameof(SetupPageModel.IsMissingPassword)));
        layout.Add(CreateEntry("Password", "LastRegisterInfo.Password", isPassword: true));
        layout.Add(CreateMissingLabel(nameof(SetupPageModel.IsMissingConfirmPassword)));
        layout.Add(CreateEntry("Confirm password", "LastRegisterInfo.ConfirmPassword", isPassword: true));
        layout.Add(CreateEntry("E-invoice id", "LastRegisterInfo.E_InvoiceId", keyboard: Keyboard.Numeric));

        var workerNumberPicker = new Picker { Title = "Number of workers", ItemsSource = new List<string> { "1-2", "3-5", "6-10", "11-15", "16-20", "21+" } };
        workerNumberPicker.SetBinding(Picker.SelectedIndexProperty, nameof(SetupPageModel.WorkerNumberIndex));
        layout.Add(workerNumberPicker);

        layout.Add(CreateEntry("Period", "LastRegisterInfo.Period", keyboard: Keyboard.Numeric));

        var sendRegisteryButton = new Button { Text = "Send request" };
        sendRegisteryButton.SetBinding(Button.CommandProperty, nameof(SetupPageModel.SendRegisteryRequestCommand));
        layout.Add(sendRegisteryButton);

        var registeryHistoryButton = new Button { Text = "Request history" };
        registeryHistoryButton.SetBinding(Button.CommandProperty, nameof(SetupPageModel.ViewRegisteryHistoryCommand));
        layout.Add(registeryHistoryButton);

        // Login
        layout.Add(CreateHeader("Login"));

        var userNameEntry = CreateEntry("User name", nameof(SetupPageModel.UserName));
        userNameEntry.SetBinding(Entry.IsReadOnlyProperty, nameof(SetupPageModel.IsLogOutShow));
        layout.Add(userNameEntry);

        var passwordsEntry = CreateEntry("Password", nameof(SetupPageModel.Passwords), isPassword: true);
        passwordsEntry.SetBinding(IsVisibleProperty, nameof(SetupPageModel.IsLogOutShow), converter: new InvertedBoolConverter());
        layout.Add(passwordsEntry);

        var logInButton = new Button { Text = "Log in" };
        logInButton.SetBinding(IsVisibleProperty, nameof(SetupPageModel.IsLogOutShow), converter: new InvertedBoolConverter());
        logInButton.SetBinding(Button.CommandProperty, nameof(SetupPageModel.LogInCommand));
        layout.Add(logInButton);

        var logOutButton = new Button { Text = "Log out" };
        logOutButton.SetBinding(IsVisibleProperty, nameof(SetupPageModel.IsLogOutShow));
        logOutButton.SetBinding(Button.CommandProperty, nameof(SetupPageModel.LogOutCommand));
        layout.Add(logOutButton);

        Content = new ScrollView { Content = layout };
    }

    private static Label CreateHeader(string text)
    {
        return new Label
        {
            Text = text,
            FontSize = 18,
            FontAttributes = FontAttributes.Bold
        };
    }

    private static Label CreateMissingLabel(string path)
    {
        var label = new Label
        {
            Text = "This field is required",
            TextColor = Colors.Red
        };
        // The warning is shown only while the bound view model flag is true.
        label.SetBinding(IsVisibleProperty, path);
        return label;
    }

    private static Entry CreateEntry(string placeholder, string path, bool isPassword = false, Keyboard? keyboard = null)
    {
        var entry = new Entry
        {
            Placeholder = placeholder,
            IsPassword = isPassword,
            Keyboard = keyboard ?? Keyboard.Default
        };
        // TwoWay binding writes typed text back through nested paths such as
        // LocalSetting.ClientAmf.
        entry.SetBinding(Entry.TextProperty, path, BindingMode.TwoWay);
        return entry;
    }
}
