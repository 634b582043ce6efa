/*
 * Code-behind for the vendor edit view that lets the user pick a logo image, scaled to 140 by 70
 * for the preview, or clear it.
 */
using System.Windows.Controls;
using FendeVio.Data;
using Microsoft.Win32;

namespace FendeVio.Modules.Main.UI.Vendors
{
    /// <summary>
    /// Interaction logic for EditVendorView.xaml
    /// </summary>
    public partial class EditVendorView : UserControl
    {
        public EditVendorView()
        {
            InitializeComponent();
        }

        private void BtnUpload_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = "Select a logo",
                Filter = "All supported graphics|*.jpg;*.jpeg;*.png;*.svg|JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg|PNG (*.png)|*.png|SVG (*.svg)|*.svg"
            };
            // ShowDialog returns a nullable bool, so a cancelled or closed dialog does nothing.
            if (openFileDialog.ShowDialog() == true)
            {
                System.Drawing.Image originalImg;
                try
                {
                    originalImg = System.Drawing.Image.FromFile(openFileDialog.FileName);
                }
                catch (System.OutOfMemoryException)
                {
                    // System.Drawing reports an unreadable image format this way (e.g. SVG).
                    System.Windows.MessageBox.Show("The selected file could not be read as an image.", "Select a logo");
                    return;
                }
                // The loaded image is resized and converted to a WPF bitmap before it is shown.
                // Only the preview control's Source is changed here.
                ImgLogo.Source = Helpers.ToBitmapImage(Helpers.ResizeImage(originalImg, 140, 70));
            }
        }

        private void BtnDeleteLogo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clearing the Source removes the shown logo. Nothing else is touched here.
            ImgLogo.Source = null;
        }
    }
}
