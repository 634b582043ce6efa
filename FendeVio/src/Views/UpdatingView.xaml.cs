/*
 * Splash window shown while an update downloads. UpdateProgress switches it from a checking
 * message to a percentage and the updating image once progress passes 33.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace FendeVio.App.Views;

/// <summary>
/// Interaction logic for UpdatingView.xaml
/// </summary>
public partial class UpdatingView : Window
{
    private BitmapImage _updatingImage;

    public UpdatingView()
    {
        InitializeComponent();
        
        _updatingImage = new BitmapImage(new Uri("pack://application:,,,/FendeVio;component/FendeVioUpdatingSplashScreen.gif"));
    }

    public void UpdateProgress(int progress)
    {
        try
        {
            // Example: 25 shows "Checking for updates...", while 50 swaps in the updating image
            // and shows "Progress: 50%". The reference check means the image is assigned only
            // once.
            if (progress > 33)
            {
                // show the real spinner...
                if (SplashImage.Source != _updatingImage)
                {
                    SplashImage.Source = _updatingImage;
                }
                ProgressMessage.Text = $"Progress: {progress:##0}%";
            }
            else
            {
                ProgressMessage.Text = $"Checking for updates...";
            }
        }
        catch (Exception exc)
        {
            // Errors are shown rather than thrown, so a progress callback cannot break the update
            // flow.
            MessageBox.Show("Error while updating progress: " + exc.Message);
        }
    }

    public void SetStatusMessage(string message)
    {
        try
        {
            ProgressMessage.Text = message;
        }
        catch (Exception exc)
        {
            MessageBox.Show("Error while updating status message: " + exc.Message);
        }
    }
}
