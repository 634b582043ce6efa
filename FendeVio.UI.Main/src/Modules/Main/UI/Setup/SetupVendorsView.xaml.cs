/*
 * Code-behind for a WPF user control whose constructor only builds the layout declared in its
 * XAML.
 */
using Telerik.Windows.Controls;
using FendeVio.Api.Models;
using FendeVio.Core.Infrastructure;

namespace FendeVio.Modules.Main.UI.Setup
{
    public partial class SetupVendorsView : System.Windows.Controls.UserControl
    {
        public SetupVendorsView()
        {
            InitializeComponent();
        }
    }
}
