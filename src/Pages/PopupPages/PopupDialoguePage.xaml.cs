using Mopups.Pages;

namespace EvriRex.Pages.PopupPages;

/// <summary>
/// Shows a message, such as a server's answer, with an OK that closes it.
/// </summary>
public partial class PopupDialoguePage : PopupPage
{
	public PopupDialoguePage(string message)
	{
		InitializeComponent();
		lbl_Message.Text = message;
	}

	private async void OnConfirmButtonClicked(object sender, EventArgs e)
	{
		await Mopups.Services.MopupService.Instance.RemovePageAsync(this);
	}
}
