/*
 * Handles the wizard step between the welcome screen and vendor selection. Its only action is
 * NextCommand, which navigates SetupWizardRegion to SetupVendorsView.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;

namespace FendeVio.Modules.Main.UI.Setup
{
    public class ThisCloudBasedSoftwareViewModel : BindableBase
    {
        private readonly IRegionManager _regionManager;

        private readonly IApiClient _apiClient;
        private readonly IErrorLogger _errorLogger;
        private readonly IEventAggregator _eventAggregator;

        public ThisCloudBasedSoftwareViewModel(
            IRegionManager regionManager,
            IApiClient apiClient,
            IErrorLogger errorLogger,
            IEventAggregator eventAggregator)
        {
            _regionManager = regionManager;
            _apiClient = apiClient;
            _errorLogger = errorLogger;
            _eventAggregator = eventAggregator;
        }

        private DelegateCommand _nextCommand;
        public DelegateCommand NextCommand
        {
            get { return _nextCommand ?? (_nextCommand = new DelegateCommand(NextCommandExecute)); }
        }
        private void NextCommandExecute()
        {
            // The target is given as a string, so it must match the name under which
            // SetupVendorsView is registered for navigation.
            _regionManager.RequestNavigate("SetupWizardRegion", "SetupVendorsView");
        }
    }
}
