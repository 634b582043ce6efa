/*
 * Backs the About view by taking the application version from Prism navigation parameters and
 * exposing it as display text.
 */
using CalvaVex.MVVM.IO;
using Prism.Mvvm;
using Prism.Regions;

namespace FendeVio.Modules.Main.UI.Settings
{
    public class AboutViewModel : BindableBase, INavigationAware
    {
        public IFileService FileService { get; }
        public AboutViewModel(IFileService fileService)
        {
            FileService = fileService;
        }

        private string _appVersion;

        public string AppVersion
        {
            get => _appVersion;
            set
            {
                SetProperty(ref _appVersion, value);
                RaisePropertyChanged(nameof(AppVersion));
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var parameters = navigationContext.Parameters;
            // A parameter that is not a System.Version makes ver null, giving the text "v" alone.
            // A Version is shown after a leading v.
            if (parameters["AppVersion"] != null)
            {
                var ver = parameters["AppVersion"] as System.Version;
                AppVersion = $"v{ver}";
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this existing instance for every navigation request
            // to it.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            
        }
    }
}
