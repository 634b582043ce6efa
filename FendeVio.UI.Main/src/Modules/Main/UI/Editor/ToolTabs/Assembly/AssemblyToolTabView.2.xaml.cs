/*
 * Code-behind for the assembly grid. A finished, changed cell edit passes the edited row to the
 * view model's SaveCommand, and losing focus can clear the selected row.
 */
using System.Windows;
using System.Windows.Controls;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

using FendeVio.Modules.Main.UI.Editor.ToolTabs;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Assembly
{
    /// <summary>
    /// Interaction logic for AssemblyToolTabView.xaml
    /// </summary>
    public partial class AssemblyToolTabView : UserControl
    {
        public AssemblyToolTabView()
        {
            InitializeComponent();
        }

        private void ElementsGrid_OnCellEditEnded(object sender, GridViewCellEditEndedEventArgs args)
        {
            // A cancelled edit, or one whose old and new data compare equal, needs no save; the
            // cell's data context saved below is the row's UpdateAssemblyWrapper.
            if (args.EditAction == GridViewEditAction.Cancel || args.OldData == args.NewData){
                return;
            }

            if (DataContext == null){
                return;
            }

            ((AssemblyToolTabViewModel) DataContext).SaveCommand.Execute(((FrameworkElement) args.Cell).DataContext);
        }

        private void ElementsGrid_LostFocus(object sender, RoutedEventArgs e)
        {
           if (this.DataContext is AssemblyToolTabViewModel viewModel)
           {
               // The shared rule decides whether this focus loss should drop the selection;
               // setting SelectedAssembly to null makes the view model clear its drawing
               // highlights.
               if (sender is DependencyObject dep && ActiveToolViewModel.ShouldClearSelectionOnLostFocus(dep))
               {
                   viewModel.SelectedAssembly = null;
               }
           }
        }
    }
}
