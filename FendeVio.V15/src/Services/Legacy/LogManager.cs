/*
 * COM-visible logging entry point. Intialize loads log4net settings from a log4net.config next to
 * the assembly, and GetLogger wraps log4net loggers in Logger objects that log according to
 * whatever configuration was loaded. OpenConsole and CloseConsole attach and release a Win32
 * console, so Console output has somewhere visible to go.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using log4net;
using log4net.Config;
using log4net.Util;
using Microsoft.Win32.SafeHandles;

namespace FendeVio.Services.Legacy
{
    [ComVisible(true)]
    [Guid("cfb7c207-0160-41c0-8ad9-b9a9bc6b0f1d")]
    public class LogManager
    {
        private const int STD_OUTPUT_HANDLE = -11; // per WinBase.h
        private const int MY_CODE_PAGE = 437;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr GetStdHandle(int nStdHandle);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool AllocConsole();

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool FreeConsole();

        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        public void Intialize()
        {
            // Initialize log4net by locating the log4net file
            // in the same folder as this assembly
            var configFile = Path.Combine(Path.GetDirectoryName(typeof(Logger).Assembly.Location), "log4net.config");

            // Without the config file, log4net stays unconfigured and nothing is reported to the
            // user.
            if (!File.Exists(configFile)) return;

            XmlConfigurator.Configure(new FileInfo(configFile));

            // When configuration fails, each of log4net's configuration messages is shown in its
            // own message box.
            if (!log4net.LogManager.GetRepository().Configured)
            {
                foreach (LogLog message in log4net.LogManager.GetRepository().ConfigurationMessages)
                {
                    MessageBox.Show("Logging config error: " + message.Message);
                }
            }
        }

        public void OpenConsole()
        {
            bool consoleShowing = GetConsoleWindow() != IntPtr.Zero;
            // AllocConsole fails when the process already has a console, so an existing console is
            // reused and Console output is left as it is.
            if (consoleShowing) return;

            AllocConsole();
            IntPtr stdHandle = GetStdHandle(STD_OUTPUT_HANDLE);
            // The new console's output handle is wrapped in a writable stream with code page 437
            // and AutoFlush, then set as Console.Out so each write appears at once. The
            // SafeFileHandle owns the handle.
            SafeFileHandle safeFileHandle = new SafeFileHandle(stdHandle, true);
            FileStream fileStream = new FileStream(safeFileHandle, FileAccess.Write);
            Encoding encoding = Encoding.GetEncoding(MY_CODE_PAGE);
            StreamWriter standardOutput = new StreamWriter(fileStream, encoding) { AutoFlush = true };
            Console.SetOut(standardOutput);

            Console.OpenStandardOutput();

        }

        public void CloseConsole()
        {
            bool consoleShowing = GetConsoleWindow() != IntPtr.Zero;
            // FreeConsole is called only while a console window exists.
            if (consoleShowing) FreeConsole();
        }

        public Logger GetLogger(string name)
        {
            // Each call wraps a new Logger around log4net's logger for that name.
            return new Logger(log4net.LogManager.GetLogger(name));
        }

    }
}
