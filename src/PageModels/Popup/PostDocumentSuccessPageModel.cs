using EvriRex.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace EvriRex.PageModels.Popup;

/// <summary>
/// The outcome of one posted work card, as PostDocumentSuccessPage shows it.
/// </summary>
public partial class PostDocumentSuccessPageModel : ObservableObject
{
    [ObservableProperty] private bool _isSuccess;
    [ObservableProperty] private WorkAttendenceRecord _workAttendenceRecord;
}
