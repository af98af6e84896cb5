/*
 * Shows exception messages as modal alerts on the current shell, started without waiting so the
 * caller returns immediately.
 */
using EvriRex.Utilities;

namespace EvriRex.Services;

public class ModalErrorHandler: IErrorHandler
{
    private SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

    public void HandleError(Exception ex)
    {
        DisplayAlert(ex).FireAndForgetSafeAsync();
    }

    private async Task DisplayAlert(Exception ex)
    {
        try
        {
            // There is one permit, so concurrent errors show their alerts one after another.
            await _semaphore.WaitAsync();

            if (Shell.Current is not null)
            {
                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }
        }
        finally
        {
            _semaphore.Release();
        }

    }
}
