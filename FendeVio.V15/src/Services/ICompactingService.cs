/*
 * COM-visible contract with one method that takes the path of a file to compact.
 */
using System.Runtime.InteropServices;

namespace FendeVio.Services
{
    [Guid("D48E97C5-F47B-44B8-918D-B8D968556362")]
    [ComVisible(true)]
    public interface ICompactingService
    {
        void Compact(string filePath);
    }
}
