/*
 * Holds no state or behavior for the setup wizard shell.
 */
namespace FendeVio.Modules.Main.UI.Setup
{
    public class SetupWizardViewModel
    {
        public SetupWizardViewModel()
        {
        }
    }
}
