using System.Diagnostics;
using System.Windows;

namespace FendeVio.Modules.Main.UI.Editor
{
    /// <summary>Starts the program again and shuts this instance down (after sign-out, a GPU or rendering change).</summary>
    public static class ApplicationRestart
    {
        public static void Restart()
        {
            Process.Start(Process.GetCurrentProcess().MainModule.FileName);
            Application.Current.Shutdown();
        }
    }
}
