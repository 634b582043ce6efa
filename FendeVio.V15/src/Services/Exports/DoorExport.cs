/*
 * Data carried in an exported door file: one door alongside the shared export fields.
 */
using FendeVio.Entities;

namespace FendeVio.Services.Exports
{
    public class DoorExport : SystemExport
    {
        public Door Door { get; set; }
    }
}
