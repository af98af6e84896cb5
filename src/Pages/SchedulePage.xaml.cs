using EvriRex.PageModels;

namespace EvriRex.Pages;

/// <summary>
/// The model loads the rows when Shell hands it the "Employee" parameter.
/// </summary>
public partial class SchedulePage : ContentPage
{
    public SchedulePage(SchedulePageModel model)
    {
        InitializeComponent();
        BindingContext = model;
        Model = model;
    }

    public SchedulePageModel Model { get; }
}
