// Stand-in for VectorDraw's serialization helpers: only the members this tree calls.
using System;
using System.Globalization;
using System.IO;

namespace VectorDraw.Serialize
{
    public static class Activator
    {
        /// <summary>
        /// Looks for a file (a path relative to the program, e.g. "\x64\xFiles64.dll") beside this
        /// assembly and in the program's folder; an empty string when it is in neither.
        /// </summary>
        public static string FindFile(string fileName)
        {
            var relative = fileName.Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
            foreach (var folder in new[] { Path.GetDirectoryName(typeof(Activator).Assembly.Location), AppDomain.CurrentDomain.BaseDirectory })
            {
                if (string.IsNullOrEmpty(folder))
                    continue;
                var candidate = Path.Combine(folder, relative);
                if (File.Exists(candidate))
                    return candidate;
            }
            return string.Empty;
        }

        /// <summary>The number format drawing values are written with: invariant.</summary>
        public static NumberFormatInfo GetNumberFormat() => CultureInfo.InvariantCulture.NumberFormat;
    }
}
