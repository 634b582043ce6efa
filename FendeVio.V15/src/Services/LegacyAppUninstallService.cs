/*
 * Finds a previously installed bundle by its upgrade code under the machine-wide Uninstall
 * registry keys, both the native and the Wow6432Node view, and runs its uninstaller elevated and
 * quietly, waiting until it finishes. RunUninstallBootstrapper picks the code from the product
 * name and passes each root key to ArpUninstall. It stops at the first false result and tells the
 * user with a message box. rc is passed by reference and carries either the uninstaller's exit
 * code or -1.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace FendeVio.Services
{
    class LegacyAppUninstallService
    {
        private const string INSIDERS_UPGRADE_CODE = "{D02246E6-05C1-4026-9E56-37366368C289}";
        private const string STABLE_UPGRADE_CODE = "{9F7E3A53-EB91-4929-A2B3-083A66032275}";

        public static int RunUninstallBootstrapper(ILog logger, string product)
        {
            string logFile = Path.Combine(System.Reflection.Assembly.GetExecutingAssembly().Location, "bundle-uninstall.log");

            string[] UninstallKeyPaths = new string[]
            {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
            };

            int rc = 0;

            string uninstallCode;

            // Only the exact string stable selects the stable code. Any other value, including
            // null, selects the insiders code.
            if (product == "stable")
            {
                uninstallCode = STABLE_UPGRADE_CODE;
            } else
            {
                uninstallCode = INSIDERS_UPGRADE_CODE;
            }

            logger.Debug("Looking for '" + uninstallCode + "'");

            // A non-zero exit code from the uninstaller still counts as success here. Only a
            // missing uninstall string or a failed start leads to the message box.
            foreach (string keyPath in UninstallKeyPaths)
            {

                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    if (rk != null)
                    {

                        if (!ArpUninstall(logger, logFile, uninstallCode, rk, ref rc))
                        {
                            logger.Debug(string.Format("Uninstaller failed. rc={0}", rc));
                            System.Windows.MessageBox.Show($"FendeVio ({product}) is ready, however it failed to remove the last version. An administrator may need to remove it for you via the Windows Control Panel.");
                            return rc;
                        }
                    }
                }
            }
            
            logger.Debug("'" + uninstallCode + " not detected.'");

            return rc;
        }

        /// <summary>
        /// Returns true when no subkey matches or the uninstaller ran. Returns false when the
        /// matching entry has no QuietUninstallString or the process could not be started.
        /// </summary>
        public static bool ArpUninstall(ILog sw, string logFileName, string upgradeCode, RegistryKey uninstallKey, ref int rc)
        {
            bool foundUninstaller = false;
            string[] keyNames = uninstallKey.GetSubKeyNames();

            string uninstCmd = null;

            foreach (string keyName in keyNames)
            {
                using (RegistryKey rkSubKey = uninstallKey.OpenSubKey(keyName))
                {

                    if (rkSubKey != null)
                    {
                                                
                        // BundleUpgradeCode is read as a multi-string array. An absent value
                        // returns the empty-string default, and a value of another type is not a
                        // string array, so both become null through as and are skipped. Only the
                        // first element is compared.
                        string[] ugc = rkSubKey.GetValue("BundleUpgradeCode", string.Empty) as string[];
                        if (ugc == null || ugc.Length == 0) { continue; }

                        string sugc = ugc[0];

                        if (sugc == null || sugc == string.Empty) { continue; }

                        sugc = sugc.Trim();
                        sw.Debug("Checking '" + rkSubKey.ToString() + "'. Has UpgradeCode of '" + sugc + "'");

                        // The comparison ignores case, so braces and hex digits match in either
                        // case.
                        if (string.Compare(upgradeCode, sugc, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            sw.Info("Product found");

                            uninstCmd = rkSubKey.GetValue("QuietUninstallString", string.Empty) as string;

                            if (string.IsNullOrEmpty(uninstCmd))
                            {
                                sw.Warn("Product does not specify an uninstall string. Skipping.");
                                rc = -1;
                                return false;
                            }

                            // The search stops at the first matching subkey.
                            break;
                        }
                    }
                }
            }

            if (uninstCmd == null)
            {
                return true;
            }

            sw.Info("Uninstall string: '" + uninstCmd + "'");

            System.Diagnostics.ProcessStartInfo psi = null;

            // Takes the text up to and including the second quote, searching from index 2, and
            // expects the command to start with a quoted path. For example, "C:\P\setup.exe" /x
            // gives "C:\P\setup.exe", and the quotes are trimmed below.
            string exePath = uninstCmd.Substring(0, uninstCmd.IndexOf("\"", 2) + 1);

            sw.Debug($"Running: {exePath} /uninstall /quiet");
            // The arguments in the registry string are replaced with /uninstall /quiet. The runas
            // verb requests elevation, which needs UseShellExecute to be true.
            psi = new ProcessStartInfo(exePath.Trim(new char[] { '"' }))
            {
                UseShellExecute = true,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Normal,
                Arguments = $"/uninstall /quiet",
                CreateNoWindow = false

            };

            using (Process proc = new Process())
            {
                proc.StartInfo = psi;

                bool started;
                try
                {
                    started = proc.Start();
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    sw.Error(ex.Message);
                    started = false;
                }

                if (!started)
                {
                    sw.Error("Failed to start uninstaller.");

                    // An rc that is already non-zero is kept, and -1 is used only in place of 0.
                    if (rc == 0)
                        rc = -1;

                    return false;
                }

                // Blocks until the uninstaller exits. Its exit code is then logged and returned
                // through rc.
                proc.WaitForExit();
                sw.Error($"Exit Code: '{proc.ExitCode}'");

                rc = proc.ExitCode;
            }

            return true;
        }
    }
}
