/*
 * Offers an export command that takes an array parameter: element 0 is the grid to export and
 * element 1 is an ExportFormat. Any failure, including a parameter of the wrong shape, is shown to
 * the user in an error box instead of propagating.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Prism.Commands;
using Telerik.Windows.Controls;
using FendeVio.UI.Common.Extensions;
using UserControl = System.Windows.Controls.UserControl;

namespace FendeVio.UI.Common.UI.Export
{
    /// <summary>
    /// Interaction logic for ExportControl.xaml
    /// </summary>
    public partial class ExportControl : UserControl
    {
        public static readonly DependencyProperty RadGridViewProperty =
            DependencyProperty.Register("RadGridView", typeof(RadGridView), typeof(ExportControl),
                new UIPropertyMetadata(null));

        public ExportControl()
        {
            InitializeComponent();
            // Bindings inside LayoutRoot resolve against this control, so they can reach
            // ExportCommand and RadGridView. The control's own DataContext stays inherited from
            // its host.
            LayoutRoot.DataContext = this;
            ExportCommand = new DelegateCommand<object>(ExportAction);
        }

        public RadGridView RadGridView
        {
            get { return (RadGridView)GetValue(RadGridViewProperty); }
            set { SetValue(RadGridViewProperty, value); }
        }

        public ICommand ExportCommand { get; }

        private void ExportAction(object parameters)
        {
            try
            {
                // A non-array parameter throws here; a null grid in slot 0 throws on the call.
                // Both cases end in the message box below.
                var param = (object[])parameters;
                (param[0] as RadGridView).Export((ExportFormat)param[1]);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("An error occurred while exporting the data: " + ex.Message, "Error during export", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
