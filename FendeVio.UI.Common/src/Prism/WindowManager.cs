using Prism.Regions;

namespace FendeVio.UI.Common.Prism
{
    /// <summary>
    /// A view's handle on the window it lives in: opens further windows owned by it, closes it, and
    /// carries the data a dialog returns. One manager per window, made by the
    /// <see cref="IWindowNavigationService"/>.
    /// </summary>
    public class WindowManager : IWindowManager
    {
        /// <summary>The navigation parameter a request object travels under.</summary>
        public const string RequestParameterName = "request";

        private readonly IWindowNavigationService _windowNavigationService;

        public WindowManager(IWindowNavigationService windowNavigationService)
        {
            _windowNavigationService = windowNavigationService;
        }

        /// <summary>The data handed to <see cref="GoBack(object)"/>; ShowDialog returns it.</summary>
        public object ReturnData { get; set; }

        public object ShowDialog(string uri)
        {
            return ShowDialog(uri, new NavigationParameters());
        }

        public object ShowDialog(string uri, NavigationParameters parameters)
        {
            return _windowNavigationService.ShowDialog(this, uri, parameters ?? new NavigationParameters());
        }

        public object ShowDialog(string uri, object request)
        {
            return ShowDialog(uri, new NavigationParameters { { RequestParameterName, request } });
        }

        public void Show(string uri)
        {
            Show(uri, new NavigationParameters());
        }

        public void Show(string uri, NavigationParameters parameters)
        {
            _windowNavigationService.Show(this, uri, parameters ?? new NavigationParameters());
        }

        public bool ShowSingleInstance(string uri)
        {
            return ShowSingleInstance(uri, new NavigationParameters());
        }

        public bool ShowSingleInstance(string uri, NavigationParameters parameters)
        {
            if (_windowNavigationService.TryActivateExisting(uri))
            {
                return true;
            }

            Show(uri, parameters);
            return false;
        }

        public void GoBack(object returnData)
        {
            ReturnData = returnData;
            GoBack();
        }

        public void GoBack()
        {
            _windowNavigationService.GoBack(this);
        }
    }
}
