/*
 * Code-behind for the door frame editing control that hands UI events to commands on the
 * EditDoorFrameViewModel held in DataContext. Assembly list events, assembly row focus and
 * new-part requests from tab items each reach a matching command.
 */
using System.Windows;
using System.Windows.Controls;
using FendeVio.Modules.Main.Controls;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Modules.Main.UI.FramingSystems;

namespace FendeVio.Modules.Main.UI.DoorFrames
{
    public partial class EditDoorFrameView : UserControl
    {
        public EditDoorFrameView()
        {
            InitializeComponent();
        }
        
        private void AssemblyList_Event(object sender, RoutedEventArgs e)
        {
            // Does nothing unless DataContext is an EditDoorFrameViewModel; otherwise
            // ForwardToCommand gets the event and the five assembly commands.
            if (DataContext is EditDoorFrameViewModel viewModel)
                AssemblyListQuickView.ForwardToCommand(e, viewModel.AddingNewAssemblyCommand, viewModel.AssemblyDeletedCommand,
                    viewModel.EditAssemblyCommand, viewModel.CopyAssemblyCommand, viewModel.PasteAssemblyCommand);
        }

        /// <summary>
        /// The assembly whose row took focus becomes the one a new part is created for.
        /// </summary>
        private void AssemblyList_GotFocus(object sender, RoutedEventArgs e)
        {
            // Runs only when the element that raised the event has a DoorFrameAssemblyViewModel as
            // its own DataContext.
            if (DataContext is EditDoorFrameViewModel viewModel && (e.OriginalSource as FrameworkElement)?.DataContext is DoorFrameAssemblyViewModel assembly)
                viewModel.AssemblyGotFocusCommand.Execute(assembly);
        }

        private void TabItem_AddingNewPart(object sender, AddingNewPartEventArgs e)
        {
            if (DataContext == null) return;
            
            // A DataContext of any other type throws InvalidCastException here instead of being
            // skipped.
            EditDoorFrameViewModel viewModel = (EditDoorFrameViewModel)DataContext;
            
            // The event args go through as the command parameter, so a null command or a false
            // CanExecute drops the request.
            if (viewModel.CreateNewPartCommand != null && viewModel.CreateNewPartCommand.CanExecute(e))
                viewModel.CreateNewPartCommand.Execute(e);
        }
    }
}
