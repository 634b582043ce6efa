using FendeVio.UI.Common.Prism;
using Prism.Events;
using Prism.Regions;

namespace FendeVio.Modules.Main.UI.Parts
{
    /// <summary>
    /// Opens the parts window for callers that hold no window manager of their own: a window already
    /// open is activated and takes the request through <see cref="RequestOpenPartsWindowEvent"/>, a new
    /// one takes it as its navigation parameter "request".
    /// </summary>
    public static class PartsWindowNavigation
    {
        public static void Open(IWindowNavigationService windowNavigationService, IEventAggregator eventAggregator,
            RequestOpenPartsWindowEventArgs request)
        {
            var windowManager = new WindowManager(windowNavigationService);
            var parameters = new NavigationParameters { { WindowManager.RequestParameterName, request } };
            if (windowManager.ShowSingleInstance(nameof(PartsWindowView), parameters))
            {
                eventAggregator.GetEvent<RequestOpenPartsWindowEvent>().Publish(request);
            }
        }
    }
}
