/*
 * Runs the test program in one of three modes, chosen by the first argument. Two display modes
 * open windows. The default mode runs every check and exits with 0 only when none failed. In the
 * default mode it starts the local quote service as a child process, points the environment
 * variables the quote code reads at that service, runs the online-quote checks and kills the
 * service. It then runs the WinForms control checks, which need no service. StartService is shared
 * with ShowForm, and each check is a name paired with an action whose exception counts as a
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Estimating.Tests.Mono
{
    /// <summary>
    /// Runs the online-quote tests against the stand-in service and prints "N passed, N failed".
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// WinForms expects its UI thread to be a single-threaded apartment, and every mode here
        /// opens WinForms windows on this thread.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // Mono can stall at shutdown once WinForms has run: leave at once.
            if (args.Length > 0 && args[0] == "--show-v15")
            {
                // The optional second argument is the number of seconds before each window is
                // closed; 0, the default, leaves closing to the user, and a non-numeric value
                // makes int.Parse throw.
                Environment.Exit(V15WinForms.ShowControls.Run(args.Length > 1 ? int.Parse(args[1]) : 0));
            }
            // Environment.Exit ends the process with the chosen mode's result as its exit code;
            // any first argument other than the two display flags runs the tests.
            Environment.Exit(args.Length > 0 && args[0] == "--show-form"
                ? ShowForm.Run(args.Length > 1 ? int.Parse(args[1]) : 0)
                : RunTests());
            return 0;
        }

        private static int RunTests()
        {
            // Declared outside the try so the finally block can kill the service even when
            // starting it or a later step throws.
            Process service = null;
            int passed = 0, failed = 0;
            try
            {
                string baseUrl = StartService(out service);
                // The quote code reads its service addresses from these variables, so they are set
                // before any test runs; all three are paths under the one local base URL.
                Environment.SetEnvironmentVariable("CustomerRetriever_URL_CALVOBEX", baseUrl + "/apps/secure/commitquotetest/customerretriever.asmx");
                Environment.SetEnvironmentVariable("CommitQuote_URL_CALVOBEX", baseUrl + "/apps/secure/commitquotetest/commitquote.asmx");
                Environment.SetEnvironmentVariable("CreditCard_URL", baseUrl + "/apps/secure/commitquotetest/creditcard.asmx");

                foreach (KeyValuePair<string, Action> test in OnlineQuoteTests.All(baseUrl))
                {
                    try
                    {
                        test.Value();
                        passed++;
                        Console.WriteLine("PASS " + test.Key);
                    }
                    catch (Exception ex)
                    {
                        // A failing test is counted and reported with its message only, and the
                        // loop goes on to the next test.
                        failed++;
                        Console.WriteLine("FAIL " + test.Key + ": " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when StartService or building the test list throws; this counts as one
                // failure, and no online test runs.
                failed++;
                Console.WriteLine("FAIL starting the stand-in service: " + ex.Message);
            }
            finally
            {
                // Only a service still running is killed, and waiting up to 5 seconds lets it exit
                // before the WinForms tests start.
                if (service != null && !service.HasExited)
                {
                    service.Kill();
                    service.WaitForExit(5000);
                }
            }

            // The v15 WinForms controls (FendeVio.UI) and forms, filled from jobs the tests build.
            foreach (KeyValuePair<string, Action> test in V15WinForms.StockListControlTests.All().Concat(V15WinForms.FinalPartsListControlTests.All()).Concat(V15WinForms.CoverPageTests.All()).Concat(V15WinForms.SizeSelectionTests.All()))
            {
                try
                {
                    test.Value();
                    passed++;
                    Console.WriteLine("PASS " + test.Key);
                }
                catch (Exception ex)
                {
                    failed++;
                    // Here the whole exception, stack trace included, is printed rather than only
                    // its message.
                    Console.WriteLine("FAIL " + test.Key + ": " + ex);
                }
            }

            Console.WriteLine(passed + " passed, " + failed + " failed");
            // The exit code is 0 only when no test failed, counting a failed service start as a
            // failure.
            return failed == 0 ? 0 : 1;
        }

        /// <summary>
        /// Starts stubs/OnlineQuotesService (built beside this program) on a free 127.0.0.1 port and
        /// waits until it answers.
        /// </summary>
        internal static string StartService(out Process service)
        {
            string dll = FindServiceDll();
            // The port is picked here and handed to the service by its --urls argument, together
            // with the loopback address.
            int port = FreePort();
            string baseUrl = "http://127.0.0.1:" + port;

            // The DLL runs under the dotnet host; its path is quoted so spaces survive, and its
            // own folder is the working directory.
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + dll + "\" --urls " + baseUrl);
            start.WorkingDirectory = Path.GetDirectoryName(dll);
            start.UseShellExecute = false;
            // Both streams are redirected and read asynchronously so the child does not block
            // writing to a full pipe; standard output is dropped and standard error is echoed with
            // a [service] prefix.
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            service = Process.Start(start);
            service.OutputDataReceived += delegate { };
            service.ErrorDataReceived += delegate(object s, DataReceivedEventArgs e) { if (e.Data != null) Console.Error.WriteLine("[service] " + e.Data); };
            service.BeginOutputReadLine();
            service.BeginErrorReadLine();

            // Polls the root URL every 250 ms for up to 60 seconds, and the first request that
            // gets a successful response ends the wait.
            DateTime until = DateTime.UtcNow.AddSeconds(60);
            while (DateTime.UtcNow < until)
            {
                // A service that has exited will never answer, so this fails at once with its exit
                // code instead of waiting out the timeout.
                if (service.HasExited) throw new InvalidOperationException("the service exited with code " + service.ExitCode);
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadString(baseUrl + "/");
                    }
                    return baseUrl;
                }
                catch (WebException)
                {
                    // A refused connection and an error status both arrive as WebException and
                    // mean "try again"; any other exception is not caught and ends the start.
                    Thread.Sleep(250);
                }
            }
            throw new TimeoutException("the service did not answer on " + baseUrl);
        }

        private static string FindServiceDll()
        {
            // ONLINE_QUOTES_SERVICE_DLL, when set, replaces the search, and a relative path is
            // resolved against the current directory.
            string fromEnv = Environment.GetEnvironmentVariable("ONLINE_QUOTES_SERVICE_DLL");
            if (!string.IsNullOrEmpty(fromEnv)) return Path.GetFullPath(fromEnv);

            // Otherwise walks up from the program's folder towards the file-system root and takes
            // the first ancestor whose stubs/OnlineQuotesService/bin holds a net10.0 build,
            // preferring Debug over Release.
            for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string bin = Path.Combine(dir.FullName, "stubs", "OnlineQuotesService", "bin");
                if (!Directory.Exists(bin)) continue;
                foreach (string config in new[] { "Debug", "Release" })
                {
                    string dll = Path.Combine(bin, config, "net10.0", "OnlineQuotesService.dll");
                    if (File.Exists(dll)) return dll;
                }
            }
            throw new FileNotFoundException("OnlineQuotesService.dll not found: build stubs/OnlineQuotesService first");
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the operating system choose an unused loopback port, which is
            // read back and then released for the service to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
