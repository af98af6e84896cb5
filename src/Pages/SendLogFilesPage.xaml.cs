/*
 * Collects the app's log text files from its data directory and lets the user send them. The first
 * button tries to compose an email with the files attached and falls back to the platform share
 * sheet if that throws, while the second button goes straight to the share sheet. Each click
 * rebuilds the file list from the directory, so no state is kept between clicks.
 */
namespace EvriRex.Pages;

public partial class SendLogFilesPage : ContentPage
{
    public SendLogFilesPage()
    {
        InitializeComponent();
    }

    private async void Button_Clicked(object sender, EventArgs e)
    {
        // Determine log files directory
        var appDataDir = FileSystem.Current.AppDataDirectory;
        // Only the top level of the directory is searched, matching names that start with "log"
        // and end with ".txt", such as log1.txt.
        var logFiles = Directory.GetFiles(appDataDir, "log*.txt");

        // Stopping here with an alert avoids opening an email or share sheet with nothing
        // attached.
        if (logFiles.Length == 0)
        {
            await Application.Current.MainPage.DisplayAlert("No Logs", "No log files found to share.", "OK");
            return;
        }

        var recipients = new List<string> { "admin@company.example" };
        var subject = $"App Log Files {App.UserName}";
        var body = "Please find attached the log files.";
        var attachments = logFiles.Select(filepath => new EmailAttachment(filepath)).ToList();

        // Any exception from composing, such as email not being available on the device, sends the
        // same files to the share sheet instead.
        try
        {
            // Try to use MAUI Email API first
            await Email.ComposeAsync(new EmailMessage
            {
                Subject = subject,
                Body = body,
                To = recipients,
                Attachments = attachments
            });
        }
        catch
        {
            // Fallback: use native share functionality
            await ShareLogsAsync(logFiles);
        }
    }

    private async Task ShareLogsAsync(IEnumerable<string> files)
    {
        // Share failures end in an alert, so neither button handler receives an exception from
        // this method.
        try
        {
            var fileObjects = files.Select(file => new ShareFile(file)).ToList();
            
            await Share.Default.RequestAsync(new ShareMultipleFilesRequest
            {
                Title = "Share Log Files",
                Files = fileObjects
            });
        }
        catch (Exception ex)
        {
            await Application.Current.MainPage.DisplayAlert("Error", "Unable to share log files.", "OK");
        }
    }

    private async void btn_Share_Clicked(object sender, EventArgs e)
    {
        var appDataDir = FileSystem.Current.AppDataDirectory;
        // Unlike the email path, this path does not check for an empty list before requesting the
        // share.
        var logFiles = Directory.GetFiles(appDataDir, "log*.txt");
        await ShareLogsAsync(logFiles);
    }
}
