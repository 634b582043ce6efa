using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace FendeVio.App.Views.Help
{
    /// <summary>
    /// Interaction logic for WelcomeWindow.xaml
    /// </summary>
    public partial class WelcomeWindow : Window
    {
        private string _url;

        public WelcomeWindow()
        {
            InitializeComponent();

            Browser.Navigating += OnNavigating;
        }

        /// <summary>
        /// Keeps the welcome page inside the window and hands every other link to the default
        /// browser.
        /// </summary>
        private void OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            // Local file links and the welcome URL itself stay in the embedded browser. Url must
            // be set before navigation starts, because new Uri throws on null.
            if (e.Uri.IsFile || e.Uri == new Uri(Url))
            {
                // This was our internal welcome page. We're good.
                return;
            }

            // This was a link to another page. Cancel this internal navigation and start a process that navigates.
            e.Cancel = true;
            Process.Start(e.Uri.ToString());
        }

        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                // Setting Url navigates right away, and an invalid URI string throws here.
                Browser.Source = new Uri(_url);
            }
        }
    }
}
