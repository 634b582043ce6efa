using System.Windows.Controls;
using FendeVio.Modules.Main.Controls;

namespace FendeVio.Modules.Main.UI.DoorFrames
{
    public partial class EditDoorFrameView : UserControl
    {
        public EditDoorFrameView()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Handler for a tab's new-part request; the event args go unchanged to the view model's
        /// command as its parameter.
        /// </summary>
        private void TabItem_AddingNewPart(object sender, AddingNewPartEventArgs e)
        {
            if (DataContext == null) return;
            
            // A direct cast, so a DataContext of any other type throws InvalidCastException.
            EditDoorFrameViewModel viewModel = (EditDoorFrameViewModel)DataContext;
            
            if (viewModel.CreateNewPartCommand != null && viewModel.CreateNewPartCommand.CanExecute(e))
                viewModel.CreateNewPartCommand.Execute(e);
        }
    }
}
