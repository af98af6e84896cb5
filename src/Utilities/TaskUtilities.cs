using EvriRex.Services;

namespace EvriRex.Utilities
{
    public static class TaskUtilities
    {
        /// <summary>
        /// Runs the task without awaiting it; a failure goes to the handler instead of being lost.
        /// </summary>
        public static async void FireAndForgetSafeAsync(this Task task, IErrorHandler handler = null)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                handler?.HandleError(ex);
            }
        }
    }
}
