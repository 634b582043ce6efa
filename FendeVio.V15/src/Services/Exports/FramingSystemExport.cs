/*
 * Export payload pairing a FramingSystem with the shared parts and finishes.
 */
using FendeVio.Entities;

namespace FendeVio.Services.Exports
{
    public class FramingSystemExport : SystemExport
    {
        public FramingSystem FramingSystem { get; set; }
    }
}
