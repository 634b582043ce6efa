/*
 * COM-visible service that shows a Win32 open-file dialog or an Ookii Vista folder browser. It
 * returns the chosen path, or null when the user cancels.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using log4net;
using Microsoft.Win32;
using FendeVio.Utilities;
using Ookii.Dialogs.Wpf;
using System.IO;

namespace FendeVio.Services.IO
{
    [ComVisible(true)]
    [Guid("EA802037-29EA-49F4-9B2D-D10BFF98DC70")]
    [ClassInterface(ClassInterfaceType.None)]
    public class OpenFileDialogService : IOpenFileDialogService
    {
        public string ShowOpenFileDialog(string title, string filter, string startingDirectory = null)
        {
            var dialog = new OpenFileDialog();
            dialog.Title = "Select a Title Block";
            // The starting directory is used only when it is given and exists on disk. Otherwise
            // the dialog keeps its own default folder.
            if(startingDirectory != null && Directory.Exists(startingDirectory))
            {
                dialog.InitialDirectory = startingDirectory;
            }
            dialog.Filter = filter;
            var result = dialog.ShowDialog();
            // ShowDialog returns a nullable bool, so only an explicit true counts as a choice.
            // False and null both yield null.
            if (result == true)
            {
                return dialog.FileName;
            }
            else
            {
                return null;
            }
        }

        public string ShowOpenDirectoryDialog(string title, string startingDirectory = null)
        {
            string seletectedPath = null;
            VistaFolderBrowserDialog dialog = new VistaFolderBrowserDialog();
            dialog.SelectedPath = startingDirectory;
            if (dialog.ShowDialog() == true)
            {
                seletectedPath = dialog.SelectedPath;
            }
            // Directory.Exists returns false for null, so a cancelled dialog returns null. A
            // selected path that is not an existing directory also returns null.
            if (!Directory.Exists(seletectedPath))
            {
                return null;
            }
            else
            {
                return seletectedPath;
            }
        }
    }
}
