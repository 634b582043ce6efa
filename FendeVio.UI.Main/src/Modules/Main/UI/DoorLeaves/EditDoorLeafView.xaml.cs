using System.Windows;
using FendeVio.Modules.Main.Controls;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Modules.Main.UI.FramingSystems;

namespace FendeVio.Modules.Main.UI.DoorLeaves
{
    public partial class EditDoorLeafView
    {
        public EditDoorLeafView()
        {
            InitializeComponent();
        }

        private void AssemblyList_Event(object sender, RoutedEventArgs e)
        {
            if (DataContext is EditDoorLeafViewModel viewModel)
                AssemblyListQuickView.ForwardToCommand(e, viewModel.AddingNewAssemblyCommand, viewModel.AssemblyDeletedCommand,
                    viewModel.EditAssemblyCommand, viewModel.CopyAssemblyCommand, viewModel.PasteAssemblyCommand);
        }

        /// <summary>
        /// The assembly whose row took focus becomes the one a new part is created for.
        /// </summary>
        private void AssemblyList_GotFocus(object sender, RoutedEventArgs e)
        {
            if (DataContext is EditDoorLeafViewModel viewModel && (e.OriginalSource as FrameworkElement)?.DataContext is DoorLeafAssemblyViewModel assembly)
                viewModel.AssemblyGotFocusCommand.Execute(assembly);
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
