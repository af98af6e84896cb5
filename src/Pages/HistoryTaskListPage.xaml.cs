/*
 * Code-behind for the history list page: it binds the injected page model, posts a tapped record
 * only while its IsExcuted flag is false, and asks the model for more rows as the list nears its
 * end.
 */
using EvriRex.PageModels;
using EvriRex.Models;

namespace EvriRex.Pages;

public partial class HistoryTaskListPage : ContentPage
{
    bool isbusy = false;
    public HistoryTaskListPage(HistoryTaskListPageModel historyTaskListPageModel)
    {
        InitializeComponent();

        BindingContext = historyTaskListPageModel;
        HistoryTaskListPageModel = historyTaskListPageModel;

    }

    public HistoryTaskListPageModel HistoryTaskListPageModel { get; }

    async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // Only a Border bound to a WorkAttendenceRecord is handled; other senders are ignored.
        if (sender is Border border && border.BindingContext is WorkAttendenceRecord workrecord)
        {
            if (!workrecord.IsExcuted)
                await HistoryTaskListPageModel.PostDocument(workrecord);
        }
    }

    async void HistoryCollectionView_RemainingItemsThresholdReached(object sender, EventArgs e)
    {
        // Skips the event if it fires again while LoadMoreData is still being awaited, so loads
        // never overlap.
        if (isbusy) return;
        isbusy = true;
        await HistoryTaskListPageModel.LoadMoreData();
        isbusy = false;
    }
}
