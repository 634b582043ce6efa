/*
 * Data carried in an exported door frame file: one frame alongside the shared export fields.
 */
using FendeVio.Entities;

namespace FendeVio.Services.Exports
{
    public class DoorFrameExport : SystemExport
    {
        public DoorFrame DoorFrame { get; set; }
    }
}
