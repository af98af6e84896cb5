/*
 * Shows a Mopups popup where the user picks sign in (0), sign out (1) or cancel (-1). Each button
 * stores its value and pops the popup, and OnDisappearing then completes PopupDismissedTask with
 * that value. The task source is created in OnAppearing, so callers must read PopupDismissedTask
 * only after the popup has appeared.
 */
using Mopups.Pages;
using Mopups.Services;
using System.Threading.Tasks;

namespace EvriRex.Pages.PopupPages;

public partial class SelectActionTypePage : PopupPage
{
    private TaskCompletionSource<int> _taskCompletionSource;

    public Task<int> PopupDismissedTask => _taskCompletionSource.Task;

    /// <summary>
    /// Starts at -1, so a dismissal before any button press reports the same value as Cancel.
    /// </summary>
    public int ActionType { get; set; } = -1;

    public SelectActionTypePage()
    {
        InitializeComponent();
    }

    private void btn_SignIn_Clicked(object sender, EventArgs e)
    {
        ActionType = 0;
        MopupService.Instance.PopAsync(true);
    }

    private void btn_SignOut_Clicked(object sender, EventArgs e)
    {
        ActionType = 1;
        MopupService.Instance.PopAsync(true);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // A new source on each appearance gives a reopened popup a fresh, uncompleted task.
        _taskCompletionSource = new TaskCompletionSource<int>();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        _taskCompletionSource.SetResult(ActionType);
    }

    private void btn_Cancel_Clicked(object sender, EventArgs e)
    {
        ActionType = -1;

        MopupService.Instance.PopAsync(true);
    }
}
