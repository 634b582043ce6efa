/*
 * Code-behind for the add part form. When a view model that reports asynchronous loading raises
 * DataLoaded, focus moves to the part number box. Enter invokes the Save button through its
 * automation peer while that button is enabled.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Input;
using CalvaVex.MVVM;

namespace FendeVio.Modules.Main.UI.Parts
{
    public partial class AddPartView
    {
        public AddPartView()
        {
            InitializeComponent();

            // Subscribes only if the DataContext already implements IViewWithAsyncDataLoad at this
            // point in construction; otherwise no focus is set on load.
            if (DataContext is IViewWithAsyncDataLoad viewWithAsyncDataLoad)
            {
                viewWithAsyncDataLoad.DataLoaded += OnDataLoaded;
            }
        }

        private void OnDataLoaded(object sender, EventArgs e)
        {
            PartNumberTextBox.Focus();
        }

        private void AddPartRoot_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (SaveButton.IsEnabled)
                {
                    ButtonAutomationPeer buttonAutomationPeer = new(SaveButton);
                    var provider = buttonAutomationPeer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                    provider?.Invoke();
                }
            }
        }
    }
}
