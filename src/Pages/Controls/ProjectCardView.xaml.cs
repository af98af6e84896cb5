/*
 * Border-derived card control whose constructor builds its XAML-declared visual tree.
 */
using EvriRex.PageModels;
using EvriRex;
using Syncfusion.Maui.Toolkit.Shimmer;

namespace EvriRex.Pages.Controls;
public partial class ProjectCardView : Border
{
	/// <summary>
	/// InitializeComponent must run before named child elements are accessed.
	/// </summary>
	public ProjectCardView() => InitializeComponent();
}
