// Stand-in for Mopups (not served here): only the members this app calls.
namespace Mopups.Pages;

/// <summary>A page shown over the app by <see cref="Mopups.Services.MopupService"/>.</summary>
public class PopupPage : ContentPage
{
    public bool CloseWhenBackgroundIsClicked { get; set; }
}
