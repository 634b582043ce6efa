using System;

namespace FendeVio.UIFramework.Dialogs
{
    /// <summary>
    /// A view model shown in a dialog by <see cref="IFormNavigationService"/>. It gets its parameters
    /// before the window shows, and closes the window by raising RequestClose with the dialog result.
    /// </summary>
    public interface IDialogAware
    {
        string Title { get; }

        event Action<object> RequestClose;

        /// <summary>False keeps the window open when the user or RequestClose asks to close it.</summary>
        bool CanCloseDialog();

        void OnDialogOpening(DialogParameters parameters);
    }

    /// <summary>
    /// A dialog view model told when its window has rendered its content, for work that should run
    /// while the dialog is visible.
    /// </summary>
    public interface IDialogRenderedAware
    {
        void OnDialogRendered();
    }
}
