using System;
using System.Collections.Generic;

namespace Estimating.Tests.V15Root
{
    /// <summary>
    /// Runs the composition-root checks and prints "PASS name" / "FAIL name: why" lines, then
    /// "N passed, N failed"; the exit code is the number failed.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            NoWpf.Install();
            int passed = 0, failed = 0;
            // Arguments: the check group (root, licence), and the licence server's address (the root's refusal check runs only with it).
            var checks = args.Length > 0 && args[0] == "licence"
                ? LicenseManagerChecks.All(args[1])
                : ContainerChecks.All(args.Length > 1 ? args[1] : null);
            foreach (KeyValuePair<string, Action> check in checks)
            {
                try
                {
                    check.Value();
                    passed++;
                    Console.WriteLine("PASS " + check.Key);
                }
                catch (Exception ex)
                {
                    failed++;
                    Console.WriteLine("FAIL " + check.Key + ": " + ex);
                }
            }
            Console.WriteLine(passed + " passed, " + failed + " failed");
            Console.Out.Flush();
            // Mono can stall at shutdown once WinForms or a dispatcher has run: leave at once.
            Environment.Exit(failed);
            return failed;
        }
    }
}
