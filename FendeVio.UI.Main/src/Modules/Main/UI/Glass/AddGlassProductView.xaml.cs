/*
 * Pressing Enter anywhere in the control clicks the Save button, invoking it through its UI
 * automation invoke pattern so the same path as a mouse click runs.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;

namespace FendeVio.Modules.Main.UI.Glass
{
    /// <summary>
    /// Interaction logic for AddGlassProductView.xaml
    /// </summary>
    public partial class AddGlassProductView : UserControl
    {
        public AddGlassProductView()
        {
            InitializeComponent();
        }

        private void AddGlassRoot_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // A disabled button is left alone, so Enter does nothing while saving is off.
                if (SaveButton.IsEnabled)
                {
                    var peer = new ButtonAutomationPeer(SaveButton);
                    var invokeProv = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                    invokeProv.Invoke();
                }
            }
        }
    }
}
