/*
 * Contract for showing windows and dialogs by URI with navigation parameters, activating an open
 * window, confirming closure of open windows, going back, and persisting window size and position
 * by key.
 */
using System.Windows;

using Prism.Regions;

namespace FendeVio.UI.Common.Prism
{
    /// <summary>
    /// Provides window navigation, activation and size/position persistence for <see cref="WindowManager" />.
    /// </summary>
    public interface IWindowNavigationService
    {
        void Show(WindowManager windowManager, string uri, NavigationParameters parameters);

        object ShowDialog(WindowManager windowManager, string uri, NavigationParameters parameters);

        bool TryActivateExisting(string uri);

        bool ConfirmCloseOpenWindows();

        void GoBack(WindowManager windowManager);

        void LoadSizeAndPosition(string key, Window window, bool centerScreen = false);

        /// <summary>
        /// The argument order is the reverse of LoadSizeAndPosition: window first, then key.
        /// </summary>
        void SaveSizeAndPosition(Window window, string key);
    }
}
