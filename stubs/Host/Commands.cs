// Stand-in for the phone's touch screen and camera: one command a line acts on what the screen numbered.
using System.Reflection;
using Mopups.Services;
using Syncfusion.Maui.Toolkit.Picker;
using Syncfusion.Maui.Toolkit.SegmentedControl;
using ZXing.Net.Maui.Controls;

namespace Host;

public sealed class Commands(HostPlatform host)
{
    public const string Help = "commands: flyout | go <route> | tap <n> | type <n> <text> | enter <n> | pick <n> <index> | time <n> <HH:mm> | scan <text> | answer <button> | back | quit";

    Screen screen;

    /// <summary>
    /// Runs one command on the UI thread, waits for the app to settle and gives the screen as text.
    /// </summary>
    public async Task<string> RunAsync(string line)
    {
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return "";
        string error = await host.Ui.InvokeAsync(() => Act(words));
        if (error != null)
            return error + Environment.NewLine;
        if (words[0] == "flyout")
            return screen.ToString();
        await host.Ui.InvokeAsync(host.Show);
        await host.Ui.Settle();
        return await host.Ui.InvokeAsync(Show);
    }

    /// <summary>
    /// The current screen, and the alerts waiting for an answer.
    /// </summary>
    public string Show()
    {
        host.Show();
        screen = Screen.Of(host.CurrentPage);
        return screen + string.Concat(host.Alerts.Select(a => $"[alert] {a}{Environment.NewLine}"));
    }

    async Task<string> Act(string[] words)
    {
        var shell = host.Shell;
        var rest = words.Length > 1 ? string.Join(' ', words[1..]) : "";
        switch (words[0])
        {
            case "flyout":
                screen = Screen.Flyout(shell);
                return null;
            case "go":
                // Only a visible section opens, as in the flyout.
                if (!Screen.Sections(shell).Any(c => c.IsVisible && c.Route == rest))
                    return $"no visible section {rest}";
                await shell.GoToAsync("//" + rest);
                return null;
            case "scan":
                var camera = Find<CameraBarcodeReaderView>(host.CurrentPage);
                if (camera == null)
                    return "no camera open";
                // The text is raised as a detected barcode on the reader view and no camera frame
                // is read, unlike the real reader, which decodes images from the camera.
                camera.SendBarcodeDetected(rest);
                return null;
            case "answer":
                return host.AnswerAlert(rest) ? null : $"no alert with the button {rest}";
            case "back":
                return await Back();
        }

        if (words.Length < 2 || !int.TryParse(words[1], out var number) || screen == null || number < 1 || number > screen.Actions.Count)
            return $"unknown command or number: {string.Join(' ', words)}{Environment.NewLine}{Help}";
        var element = screen.Actions[number - 1];
        var value = words.Length > 2 ? words[2] : "";
        switch (words[0], element)
        {
            case ("tap", Button button):
                button.SendClicked();
                break;
            case ("tap", ToolbarItem item):
                ((IMenuItemController)item).Activate();
                break;
            case ("tap", View view) when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                // Every tap recognizer on the view fires once, whatever its NumberOfTapsRequired,
                // where one touch on a phone fires only those that need a single tap.
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!
                        .Invoke(tap, [view, null]);
                break;
            case ("type", Entry entry):
                entry.Text = value;
                break;
            case ("enter", Entry entry):
                entry.SendCompleted();
                break;
            case ("pick", Picker picker) when int.TryParse(value, out var index):
                picker.SelectedIndex = index;
                break;
            case ("pick", SfSegmentedControl segments) when int.TryParse(value, out var index):
                segments.SelectedIndex = index;
                break;
            case ("time", SfTimePicker time) when TimeSpan.TryParse(value, out var selected):
                time.SelectedTime = selected;
                time.SendOkButtonClicked();
                break;
            default:
                return $"cannot {words[0]} [{number}]";
        }
        return null;
    }

    async Task<string> Back()
    {
        if (MopupService.Instance.PopupStack.Count > 0)
        {
            await MopupService.Instance.PopAsync();
            return null;
        }
        var page = host.CurrentPage;
        if (page.SendBackButtonPressed())
            return null;
        if (host.Window.Navigation.ModalStack.Count > 0)
            await host.Window.Navigation.PopModalAsync();
        else if (host.Shell.Navigation.NavigationStack.Count > 1)
            await host.Shell.GoToAsync("..");
        else
            return "nothing to go back from";
        return null;
    }

    static T Find<T>(Element element) where T : Element =>
        element as T ?? ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().Select(Find<T>).FirstOrDefault(e => e != null);
}
