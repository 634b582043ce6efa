/*
 * Makes Enter in the glass cut editor act as a Save click. While the button is enabled, the key
 * handler invokes it through its UI Automation invoke pattern, which raises the click and runs its
 * command.
 */
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Input;

namespace FendeVio.Modules.Main.UI.Glass
{
    public partial class EditGlassCutView
    {
        public EditGlassCutView()
        {
            InitializeComponent();
        }

        private void AddGlassCutRoot_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (SaveButton.IsEnabled)
                {
                    // Simulate click
                    (new ButtonAutomationPeer(SaveButton).GetPattern(PatternInterface.Invoke) as IInvokeProvider).Invoke();
                }
            }
        }
    }
}
