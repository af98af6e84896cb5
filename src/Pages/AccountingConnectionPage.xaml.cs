/*
 * Shows a page bound to the given mode object; a button click passes the page itself to that
 * object to capture and share it.
 */
using EvriRex.PageModels;
using EvriRex.Services;
using Microsoft.Maui.Controls.Shapes;
using ZXing.Net.Maui;

namespace EvriRex.Pages;

public partial class AccountingConnectionPage : ContentPage
{
    public AccountingConnectionPage(AccountingConnectionPageMode pageMode)
    {
        InitializeComponent();

        BindingContext = pageMode;

        // Kept so the click handler reaches the same object the bindings read.
        PageMode = pageMode;
    }

    public AccountingConnectionPageMode PageMode { get; }

    private async void Button_Clicked(object sender, EventArgs e)
    {
        await PageMode.CaptureAndSharePageAsync(this);
    }
}
