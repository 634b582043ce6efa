/*
 * Shows a file picker and a directory picker with a title; the starting directory defaults to
 * null, and each returns a string.
 */
using System.Runtime.InteropServices;

namespace FendeVio.Services.IO
{
    [Guid("1E643E80-DDDE-483F-8F1E-92FF8C8897A1")]
    [ComVisible(true)]
    public interface IOpenFileDialogService
    {
        string ShowOpenFileDialog(string title, string filter, string startingDirectory = null);
        string ShowOpenDirectoryDialog(string title, string startingDirectory = null);
    }
}
