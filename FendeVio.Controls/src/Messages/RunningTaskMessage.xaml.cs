using System.Windows.Controls;

namespace FendeVio.Controls.Messages
{
    public partial class RunningTaskMessage : UserControl
    {
        public RunningTaskMessage()
        {
            InitializeComponent();
        }
    }
}
