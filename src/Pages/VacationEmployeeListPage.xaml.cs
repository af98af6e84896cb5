namespace EvriRex.Pages;

/// <summary>
/// The hidden Vacation section's page; nothing makes that section visible, so it shows nothing.
/// </summary>
public partial class VacationEmployeeListPage : ContentPage
{
	public VacationEmployeeListPage()
	{
		InitializeComponent();
	}
}
