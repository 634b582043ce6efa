/*
 * Code-behind that loads the parts window layout and calls OnViewLoaded on its view model after
 * the control is loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Parts
{
    public partial class PartsWindowView : UserControl
    {
        public PartsWindowView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded( object sender, RoutedEventArgs e )
        {
            // A data context of any other type, or none, is ignored.
            if( DataContext is PartsWindowViewModel viewModel )
                viewModel.OnViewLoaded();
        }
    }
}
