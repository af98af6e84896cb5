/*
 * Binds the page to TaskListPageModel and reloads the first page of tasks each time the page
 * appears. A tap toggles a task's cancelled state, and the next page is fetched when the list
 * nears its end.
 */
using EvriRex.Models;
using EvriRex.PageModels;

namespace EvriRex.Pages;

public partial class TaskListPage : ContentPage
{
    /// <summary>
    /// Keeps the threshold event from loading again while a page is still loading, which would
    /// request the same offset twice.
    /// </summary>
    bool isbusy = false;

    public TaskListPage(TaskListPageModel taskListPageModel)
    {
        InitializeComponent();
        BindingContext = taskListPageModel;
        TaskListPageModel = taskListPageModel;
    }

    public TaskListPageModel TaskListPageModel { get; }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await TaskListPageModel.LoadData();
    }

    async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (sender is Border border && border.BindingContext is SchedulingTask task)
            await TaskListPageModel.CancelOrRestoreTask(task);
    }

    async void TasksCollectionView_RemainingItemsThresholdReached(object sender, EventArgs e)
    {
        if (isbusy) return;
        isbusy = true;
        await TaskListPageModel.LoadMoreData();
        isbusy = false;
    }
}
