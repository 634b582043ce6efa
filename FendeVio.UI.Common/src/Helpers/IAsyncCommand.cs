/*
 * Command with awaitable ExecuteAsync taking T, CanExecute, the wrapped ICommand and change
 * notification.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace FendeVio.UI.Common.Helpers
{
    public interface IAsyncCommand<in T>: IRaiseCanExecuteChanged
    {
        Task ExecuteAsync(T obj);
        bool CanExecute(object obj);
        ICommand Command { get; }
    }
}
