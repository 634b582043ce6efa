/*
 * Toast body for a CustomNotification: the constructor loads the XAML and binds it to the
 * notification, and closing first records "do not show again" when that box is ticked.
 */
using System.Windows;
using ToastNotifications.Core;

namespace FendeVio.UI.Common.UI
{
    /// <summary>
    /// Interaction logic for CustomDisplayPart.xaml
    /// </summary>
    public partial class CustomDisplayPart : NotificationDisplayPart
    {
        public CustomDisplayPart(CustomNotification customNotification)
        {
            InitializeComponent();
            Bind(customNotification);
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            CustomNotification cn = DataContext as CustomNotification;
            // If DataContext is not a CustomNotification, the setting step is skipped but the
            // toast still closes.
            if (cn != null && cn.DoNotShowTipCheckbox)
            {
                cn.DoNotShowTipAgain();
            }
            Notification.Close();
        }
    }
}
