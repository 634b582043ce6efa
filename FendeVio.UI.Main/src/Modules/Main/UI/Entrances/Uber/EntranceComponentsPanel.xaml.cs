using System.Windows;
using System.Windows.Controls;
using FendeVio.Modules.Main.UI.FramingSystems;

namespace FendeVio.Modules.Main.UI.Entrances.Uber
{
    public partial class EntranceComponentsPanel : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; the view model is bound from outside.
        /// </summary>
        public EntranceComponentsPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the assembly lists' add, delete and edit events to the panel's commands, with the
        /// event args as their parameter.
        /// </summary>
        private void AssemblyList_Event(object sender, RoutedEventArgs e)
        {
            if (DataContext is EntranceComponentsViewModelBase viewModel)
                AssemblyListQuickView.ForwardToCommand(e, viewModel.AddingNewAssemblyCommand, viewModel.AssemblyDeletedCommand,
                    viewModel.EditAssemblyCommand, null, null);
        }
    }
}
