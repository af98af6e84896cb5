/*
 * Contract that accepts an exception and returns nothing to the caller.
 */
namespace EvriRex.Services
{
    public interface IErrorHandler
    {
        void HandleError(Exception ex);
    }
}
