/*
 * Page that shows employees through an injected page model, which is both its binding context and
 * the target of every row button. The model refreshes each time the page appears, and delete asks
 * for localized confirmation before calling the model.
 */
using EvriRex.Models;
using EvriRex.PageModels;

namespace EvriRex.Pages;

public partial class EmployeesListPage : ContentPage
{
	public EmployeesListPage(EmployeesListPageModel model)
	{
		InitializeComponent();
		BindingContext = model;
		// Keeping the model typed lets the handlers call it without casting BindingContext.
		Model = model;
	}

	public EmployeesListPageModel Model { get; }
	protected override async void OnAppearing()
	{
		base.OnAppearing();

		await Model.Appearing();
	}
	private async void DeleteButton_Clicked(object sender, EventArgs e)
	{
		// Each row's button carries its Employee as binding context, and any other sender or
		// context is silently ignored.
		var button = sender as Button;
		if (button == null) return;
		var item = button.BindingContext as Employee;
		if (item == null) return;

		// The localized description acts as a format string with the full name in slot {0}.
		var confirm = await DisplayAlert(LocalizationResourceManager.Instance["ConfirmDelete"].ToString(), string.Format(LocalizationResourceManager.Instance["ConfirmDeleteDesc"].ToString() ?? "{0}", item.Name + " " + item.Sirname), LocalizationResourceManager.Instance["Yes"].ToString(), LocalizationResourceManager.Instance["Cancel"].ToString());

		if (!confirm) return;

		await Model.Delete(item);
	}

	private async void ScheduleEditButton_Clicked(object sender, EventArgs e)
	{
		var button = sender as Button;
		if (button == null) return;
		var item = button.BindingContext as Employee;
		if (item == null) return;

		await Model.EditSchedule(item);
	}
	private async void EditButton_Clicked(object sender, EventArgs e)
	{
		var button = sender as Button;
		if (button == null) return;
		var item = button.BindingContext as Employee;
		if (item == null) return;

		await Model.EditEmployee(item);
	}


}
