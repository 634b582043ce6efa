using System;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [ComVisible(true)]
    [Guid("F263E3D6-E82F-4A7C-9FFB-4EA901D6A25D")]
    public interface ISpliceCommand
    {
        /// <summary>
        /// Position is a length along the member and independent of Index.
        /// </summary>
        double Position { get; set; }
        /// <summary>
        /// We use double here because the GetLabel function uses $Inventory["output"] / 2 as an offset split.
        /// Could be 31.5 or 19.5, so we could not use int here.
        /// </summary>
        double Index { get; set; }
    }
}
