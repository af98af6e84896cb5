using CommunityToolkit.Mvvm.ComponentModel;

namespace EvriRex.PageModels.Popup;

/// <summary>
/// Named by the placeholder TaskProcessingPage; nothing shows that popup, so it holds nothing.
/// </summary>
public partial class TaskProcessingPageModel : ObservableObject
{
}
