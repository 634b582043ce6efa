using System.Windows.Controls;

namespace FendeVio.Controls.Errors
{
    public partial class ErrorMessageView : UserControl
    {
        public ErrorMessageView()
        {
            InitializeComponent();
        }
    }
}
