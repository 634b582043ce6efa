using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace FendeVio.UI.Main.Account
{
    /// <summary>
    /// Signs the user out of the web session the sign-in window's browser holds: ends the
    /// browser session, dropping its session cookies, so the next sign-in asks for the email and
    /// password again.
    /// </summary>
    public class SignOutWindow
    {
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        public Task Invoke()
        {
            if (OperatingSystem.IsWindows())
            {
                InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
            }

            return Task.CompletedTask;
        }
    }
}
