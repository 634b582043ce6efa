/*
 * Lets callers signal that a command's CanExecute result may have changed.
 */
namespace FendeVio.UI.Common.Helpers
{
    public interface IRaiseCanExecuteChanged
    {
        void RaiseCanExecuteChanged();
    }
}
