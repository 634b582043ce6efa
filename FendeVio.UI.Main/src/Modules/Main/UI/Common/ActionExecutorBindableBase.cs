using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Prism.Mvvm;

namespace FendeVio.Modules.Main.UI.Common
{
    /// <summary>
    /// A view model that runs its save and reprocess work through <see cref="ExecuteAsyncAction"/>:
    /// the work is flagged while it runs, and an exception it raises is reported instead of
    /// escaping, so the caller's navigation and busy reset after it always run.
    /// </summary>
    public abstract class ActionExecutorBindableBase : BindableBase
    {
        private bool _isExecutingAction;

        public bool IsExecutingAction
        {
            get => _isExecutingAction;
            private set => SetProperty(ref _isExecutingAction, value);
        }

        protected async Task ExecuteAsyncAction(Func<Task> action)
        {
            IsExecutingAction = true;
            DisableControlsOnAsyncActionExecute();
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                OnActionFailed(ex);
            }
            finally
            {
                IsExecutingAction = false;
                EnableControlsAfterAsyncActionExecute();
            }
        }

        /// <summary>Disables the controls that start the work while it runs.</summary>
        public abstract void DisableControlsOnAsyncActionExecute();

        /// <summary>Enables them again after the work ends, failed or not.</summary>
        public abstract void EnableControlsAfterAsyncActionExecute();

        /// <summary>Reports an exception the action raised.</summary>
        protected virtual void OnActionFailed(Exception exception)
        {
            Trace.TraceError(exception.ToString());
        }
    }
}
