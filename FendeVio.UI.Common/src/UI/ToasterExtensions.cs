/*
 * Shows a success toast that, when clicked, opens the exported file's location through the given
 * file service.
 */
using System.Runtime.InteropServices;
using System.Windows;
using CalvaVex.MVVM.IO;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Messages;
using FendeVio.UI.Common.Popups;

namespace FendeVio.UI.Common.UI
{
    public static class ToasterExtensions
    {
        public static void ShowSuccessfulExportWithOpenFileLocationAction(this Notifier toaster, string filePath, IFileService fileService)
        {
            // UnfreezeOnMouseLeave lets the toast resume its countdown once the pointer leaves.
            // filePath is captured and used only when the toast is clicked.
            toaster.ShowSuccess("Data exported successfully.\r\nCLICK TO OPEN LOCATION", new MessageOptions
            {
                UnfreezeOnMouseLeave = true,
                NotificationClickAction = _ => { fileService.OpenFileLocation(filePath); }
            });
        }
    }
}
