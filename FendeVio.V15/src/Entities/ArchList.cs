/*
 * A COM-visible list of arch records, usable as an ordinary generic list from .NET.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [ComVisible(true)]
    [Guid("1DAFA2BA-A85E-453A-8582-34F22CE882CA")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ArchList : List<MetaArch>, IArchList
    {
    }
}
