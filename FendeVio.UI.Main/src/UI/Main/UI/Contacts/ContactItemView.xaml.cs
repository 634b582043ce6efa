/*
 * Lets the user pick a JPEG or PNG logo for the contact on the bound ContactItemViewModel. Files
 * under 400 KB are loaded and stored on its Contact.Logo; larger files raise an error toast. The
 * delete button clears the image control's source.
 */
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Drawing;
using Microsoft.Win32;
using ToastNotifications.Messages;
using FendeVio.Data;

namespace FendeVio.UI.Main.UI.Contacts
{
    /// <summary>
    /// Interaction logic for ContactItemView.xaml
    /// </summary>
    public partial class ContactItemView : UserControl
    {
        public ContactItemView()
        {
            InitializeComponent();
        }

        private void BtnUpload_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Select a logo";
            dlg.Filter = "All supported graphics|*.jpg;*.jpeg;*.png;|JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg|PNG (*.png)|*.png";
            if(dlg.ShowDialog() == true)
            {
                FileInfo fileInfo = new FileInfo(dlg.FileName);
                long bytes = fileInfo.Length;
                var context = (ContactItemViewModel)this.DataContext;


                // The limit is strict: 400 * 1024 = 409,600 bytes, so a file of exactly 409,600
                // bytes is rejected and falls through to the error toast.
                if (bytes < 400 * 1024)
                {
                    var img = System.Drawing.Image.FromFile(dlg.FileName);
                    context.Contact.Logo = Helpers.ToBitmapImage(Helpers.ResizeImage(img, img.Width, img.Height));
                    return;
                }

                // QuickToaster may be null, in which case an oversized file is silently ignored.
                context.QuickToaster?.ShowError("The selected image is larger than 400 KB. Please scale, compress or choose another image.");

            }
        }

        private void BtnDeleteLogo_Click(object sender, RoutedEventArgs e)
        {
            ImgLogo.Source = null;
        }
    }
}
