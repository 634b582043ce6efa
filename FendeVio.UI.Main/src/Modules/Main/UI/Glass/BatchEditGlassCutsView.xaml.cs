/*
 * Makes Enter in the batch edit form act as an Apply click. While the button is enabled, the key
 * handler invokes it through its UI Automation invoke pattern, which raises the click and runs its
 * command.
 */
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Input;

namespace FendeVio.Modules.Main.UI.Glass;

public partial class BatchEditGlassCutsView
{
    public BatchEditGlassCutsView()
    {
        InitializeComponent();
    }

    private void AddGlassCutRoot_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            if (ApplyButton.IsEnabled)
            {
                // Simulate click
                (new ButtonAutomationPeer(ApplyButton).GetPattern(PatternInterface.Invoke) as IInvokeProvider).Invoke();
            }
        }
    }
}
