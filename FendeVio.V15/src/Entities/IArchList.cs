/*
 * COM-visible indexed list of MetaArch items, with a count and a settable indexer.
 */
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [Guid("30C6041D-9C37-4DF6-9455-AE6E09EAD15E")]
    [ComVisible(true)]
    public interface IArchList
    {
        int Count { get; }

        MetaArch this[int index] { get; set; }
    }
}
