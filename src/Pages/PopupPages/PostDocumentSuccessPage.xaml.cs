/*
 * Popup page that binds the supplied page model and removes itself from the popup stack when
 * confirm is clicked.
 */
using Mopups.Pages;

namespace EvriRex.Pages.PopupPages;

public partial class PostDocumentSuccessPage : PopupPage
{
	public PostDocumentSuccessPage(PageModels.Popup.PostDocumentSuccessPageModel model)
	{
		InitializeComponent();
		BindingContext = model;
	}

	private async void OnConfirmButtonClicked(object sender, EventArgs e)
	{
		// Passing true animates the dismissal.
		await Mopups.Services.MopupService.Instance.RemovePageAsync(this, true);
	}
}
