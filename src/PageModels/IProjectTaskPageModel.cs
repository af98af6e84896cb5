/*
 * Contract for a page model: an async command that takes a ProjectTask, plus a read-only busy
 * flag.
 */
using EvriRex.Models;
using CommunityToolkit.Mvvm.Input;

namespace EvriRex.PageModels
{
    public interface IProjectTaskPageModel
    {
        IAsyncRelayCommand<ProjectTask> NavigateToTaskCommand { get; }
        bool IsBusy { get; }
    }
}
