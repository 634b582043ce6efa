/*
 * Code-behind for the part type editor. Enter presses the Add button through its automation Invoke
 * pattern while the button is enabled, and a finished grid row edit is passed to the view model to
 * trim and save. A selection change scrolls the newly selected row into view.
 */
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace FendeVio.Modules.Main.UI.Parts
{
    public partial class AddPartTypeView
    {
        public AddPartTypeView()
        {
            InitializeComponent();
        }

        private void AddPartTypeRoot_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (AddButton.IsEnabled)
                {
                    ButtonAutomationPeer buttonAutomationPeer = new ButtonAutomationPeer(AddButton);
                    var provider = buttonAutomationPeer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                    provider.Invoke();
                }
            }
        }

        /// <summary>
        /// Without a DataContext there is no view model to save through, so the edit stays only in
        /// the grid.
        /// </summary>
        private void RadGridView_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
        {
            if (DataContext == null) return;

            var editedItem = (PartTypeRowWrapper)e.EditedItem;
            ((AddPartTypeViewModel)DataContext).EditPartTypeCommandExecute(editedItem);
        }

        private void RadGridView_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            RadGridView.ScrollIntoViewAsync(RadGridView.SelectedItem, null);
        }
    }
}
