/*
 * Shows the registry history: the injected page model serves as both binding context and data
 * source and reloads each time the page appears, while tapping an item selects its record and
 * opens a half-expanded bottom sheet that the close button dismisses.
 */
using EvriRex.Models;
using EvriRex.PageModels;

namespace EvriRex.Pages;

public partial class RegisteryHistoryPage : ContentPage
{
    public RegisteryHistoryPageModel HistoryPageModel { get; }

    public RegisteryHistoryPage(RegisteryHistoryPageModel historyPageModel)
    {
		InitializeComponent();
		BindingContext = historyPageModel;
        HistoryPageModel = historyPageModel;
    }
    protected async override void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so returning to the page refreshes the list.
        await HistoryPageModel.LoadData();
    }

    private void btn_Close_Clicked(object sender, EventArgs e)
    {
        bottomSheet.Close();
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (sender is VerticalStackLayout item)
        {
            // The selection is set before the sheet opens, so the sheet's bindings already show
            // the tapped record.
            HistoryPageModel.SelectedRegisterInfo = (RegisterInfo)item?.BindingContext;
            this.bottomSheet.State = Syncfusion.Maui.Toolkit.BottomSheet.BottomSheetState.HalfExpanded;
            this.bottomSheet.Show();
        }
    }
}
