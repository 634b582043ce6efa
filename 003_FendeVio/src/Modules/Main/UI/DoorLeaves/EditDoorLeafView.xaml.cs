using System.Windows;
using FendeVio.Modules.Main.Controls;

namespace FendeVio.Modules.Main.UI.DoorLeaves
{
    public partial class EditDoorLeafView
    {
        public EditDoorLeafView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A tab item fires the event below when it needs a new part.
        /// Forward it to the view model's matching command.
        /// </summary>
        private void TabItem_AddingNewPart(object sender, AddingNewPartEventArgs e)
        {
            if (DataContext == null) return;
            // A direct cast: a DataContext of any other type throws InvalidCastException here
            // rather than skipping the request.
            var viewModel = (EditDoorLeafViewModel)DataContext;
            // The event args are passed as the command parameter to both CanExecute and Execute.
            if (viewModel.CreateNewPartCommand != null && viewModel.CreateNewPartCommand.CanExecute(e))
                viewModel.CreateNewPartCommand.Execute(e);
        }
    }
}
