/*
 * Shows a page whose XAML bindings resolve against the page model passed to its constructor.
 */
namespace EvriRex.Pages;

public partial class NewEmployeePage : ContentPage
{
	public NewEmployeePage(EvriRex.PageModels.NewEmployeePageModel model)
	{
		InitializeComponent();
        BindingContext = model;
    }

}
