/*
 * Wraps a set of .NET calls as instance methods for callers that obtain this class through
 * IContainer.CreateVbHelper. The calls cover starting a process, path and directory helpers,
 * version parsing and comparison, culture-dependent formatting, and reading an ADODB connection
 * property. The methods keep no state, so they can be called in any order.
 */
using System;
using System.Runtime.InteropServices;
using IO = System.IO;
using ADODB;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;

namespace FendeVio.Core.Legacy
{
    public class VbHelper
    {
        public void StartProcess(string command, string args = null)
        {
            // Null args selects the single-argument overload, so the command is started with no
            // argument string.
            if (args == null)
            {
                Process.Start(command);
            }
            else
            {
                Process.Start(command, args);
            }
        }

        public string GetFileNameWithoutExtension(string filePath)
        {
            return IO.Path.GetFileNameWithoutExtension(filePath);
        }

        public void CreateDirectory(string directoryPath)
        {
            IO.Directory.CreateDirectory(directoryPath);
        }

        public string GetDirectoryName(string fileOrDirectoryPath)
        {
            return IO.Path.GetDirectoryName(fileOrDirectoryPath);
        }

        public string CombineSubPaths(string path1, string path2, string path3 = null, string path4 = null)
        {
            // Overload selection: path4 is only considered when path3 is non-null, so
            // ("a","b",null,"d") gives "a\b". As with Path.Combine generally, a rooted later part
            // discards the parts before it.
            if (path3 == null)
            {
                return IO.Path.Combine(path1, path2);
            }
            if (path4 == null)
            {
                return IO.Path.Combine(path1, path2, path3);
            }

            return IO.Path.Combine(path1, path2, path3, path4);
        }

        public string GetDatabaseFilePath(Connection connection)
        {
            // Reads the ADODB connection property named "Data Source Name" and casts its value to
            // string.
            return (string)connection.Properties["Data Source Name"].Value;
        }

        public string GetAssemblyDirectory()
        {
            return IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Throws on a malformed string. "2.3" parses with Build set to -1.
        /// </summary>
        public Version ToVersion(string version)
        {
            return new Version(version);
        }

        public bool IsSameBuild(Version v1, Version v2)
        {
            return ((v1.Major == v2.Major) && 
                    (v1.Minor == v2.Minor) &&
                    (v1.Build == v2.Build));
        }

        /// <summary>
        /// Build is ignored as well, so 2.3.1 and 2.3.9 match.
        /// </summary>
        public bool IsSameMinorVersion(Version v1, Version v2)
        {
            return ((v1.Major == v2.Major) &&
                    (v1.Minor == v2.Minor));
        }

        public CurrencyCultureInfo GetCurrencyFormat()
        {
            return new CurrencyCultureInfo();
        }

        /// <summary>
        /// The MarshalAs attribute lets COM pass a Currency value in as a decimal. The "c" format
        /// follows the thread culture, so 1234.5 gives "$1,234.50" under en-US.
        /// </summary>
        public string FormatCurrency([MarshalAs(UnmanagedType.Currency)] decimal val)
        {
            return val.ToString("c");
        }

        /// <summary>
        /// The output always uses "." as the decimal point, so 1.5 gives "1.5" even under de-DE.
        /// </summary>
        public string ToInvariantCultureString(double val)
        {
            return val.ToString(CultureInfo.InvariantCulture);
        }
    }
}
