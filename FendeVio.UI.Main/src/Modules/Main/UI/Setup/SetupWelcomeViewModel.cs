/*
 * Moves the setup wizard from the welcome step to ThisCloudBasedSoftwareView when Next runs.
 */
using Prism.Commands;
using Prism.Regions;
using System.Windows.Input;

namespace FendeVio.Modules.Main.UI.Setup
{
    public class SetupWelcomeViewModel
    {
        private readonly IRegionManager regionManager;

        private ICommand _nextCommand;
        public ICommand NextCommand
        {
            get { return _nextCommand ?? (_nextCommand = new DelegateCommand(NextCommandExecute)); }
        }

        public SetupWelcomeViewModel(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }

        private void NextCommandExecute()
        {
            // Navigation targets the "SetupWizardRegion" region, and the view is named through
            // nameof so that renaming the view type keeps this call in step.
            regionManager.RequestNavigate("SetupWizardRegion", nameof(ThisCloudBasedSoftwareView));
        }
    }
}
