/*
 * Replaces each slash, backslash, double quote, colon, angle bracket, equals sign, comma, pipe,
 * question mark and asterisk with an underscore; "a/b:c?" becomes "a_b_c_".
 */
using System.Runtime.InteropServices;

namespace FendeVio.Core.Services
{
    [Guid("E3A465BB-7424-4131-9375-5D1A7EB3912B")]
    public class TestClass
    {
        public string Test(string fileName)
        {
            return fileName
            .Replace("/", "_")
            .Replace("\\", "_")
            .Replace("\"", "_")
            .Replace("\"", "_")
            .Replace(":", "_")
            .Replace("<", "_")
            .Replace("=", "_")
            .Replace(">", "_")
            .Replace(",", "_")
            .Replace("|", "_")
            .Replace("?", "_")
            .Replace("*", "_");
        }
    }
}
