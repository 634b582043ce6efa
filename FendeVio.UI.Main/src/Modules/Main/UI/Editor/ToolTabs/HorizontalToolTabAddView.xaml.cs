/*
 * Code-behind for adding a horizontal. It focuses the height box on load and again whenever the
 * wrapper's Position is reset to 0. The Add button runs the view model's AddHorizontalCommand, but
 * only if CanExecute allows it. The DataContext must be a HorizontalToolTabAddViewModel, otherwise
 * the casts throw.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    /// <summary>
    /// Interaction logic for HorizontalToolTabAddView.xaml
    /// </summary>
    public partial class HorizontalToolTabAddView : UserControl
    {
        private HorizontalPositionWrapper _wrapper;

        public HorizontalToolTabAddView()
        {
            InitializeComponent();
        }

        private void HorizontalToolTabAddView_OnLoaded(object sender, RoutedEventArgs e)
        {
            HeightBox.Focus();
            var viewmodel = (HorizontalToolTabAddViewModel)DataContext;
            _wrapper = viewmodel.HorizontalWrapper;

            // The subscription is made only if the view model already holds a wrapper when the
            // view loads.
            if (_wrapper != null)
            {
                _wrapper.PropertyChanged += HorizontalWrapper_PropertyChanged;
            }
        }

        private void HorizontalWrapper_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_wrapper.Position) && _wrapper?.Position == 0)
            {
                // The focus call is queued at Background priority so that it runs after the
                // pending dispatcher work for the current property change.
                Dispatcher.BeginInvoke(new System.Func<bool>(() => HeightBox.Focus()), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (HorizontalToolTabAddViewModel)DataContext;

            if (viewModel.AddHorizontalCommand.CanExecute())
            {
                viewModel.AddHorizontalCommand.Execute();
            }
        }
    }
}
