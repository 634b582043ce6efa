// Stand-in for VectorDraw Professional: only the members this tree calls.
using System.IO;
using Microsoft.Win32;
using VectorDraw.Professional.vdObjects;

namespace VectorDraw.Professional.Utilities
{
    public static class vdGlobals
    {
        /// <summary>A value under SOFTWARE\VectorDraw\UserValues of the given registry root; the default when absent.</summary>
        public static string getuservalue(RegistryKey root, string name, string defaultValue)
        {
            try
            {
                using (var key = root.OpenSubKey(@"SOFTWARE\VectorDraw\UserValues"))
                    return key?.GetValue(name) as string ?? defaultValue;
            }
            catch (System.Exception)
            {
                return defaultValue;
            }
        }

        public static string GetFileNameWithoutExtension(string path) => Path.GetFileNameWithoutExtension(path);
    }

    /// <summary>SketchUp import: there is no reader here, so nothing opens (non-zero result).</summary>
    public class vdskupOpen
    {
        public int Open(string fileName, vdDocument document) => -1;
    }

    /// <summary>SketchUp export: there is no writer here, so nothing is written (non-zero result).</summary>
    public static class skpRender
    {
        public static int Export(string fileName, vdDocument document) => -1;
    }
}
