using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Estimating.Tests.V15Root;

namespace V15Host
{
    /// <summary>
    /// Usage: V15Host.exe [--close-after SECONDS]. Shows the job's optimised stock list and final parts until the window
    /// is closed (or for the given seconds).
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // Before any class that names WPF types is compiled.
            NoWpf.Install();
            int closeAfter = args.Length == 2 && args[0] == "--close-after" ? int.Parse(args[1]) : 0;
            int code = Host.Run(closeAfter);
            // Mono can stall at shutdown once WinForms has run: leave at once.
            Environment.Exit(code);
            return code;
        }
    }
}
