/*
 * Filler choice along a bulkhead. The values are explicit, so reordering members leaves the stored
 * numbers unchanged.
 */
using System.ComponentModel;

namespace FendeVio.Models
{
    public enum FillerAlongBulkheadSettings
    {
        [Description("Flat Filler")]
        FlatFiller = 0,     // Default
        [Description("Continue Side Lite Filler")]
        ContinueSideLiteFiller = 1,
        [Description("No Filler")]
        NoFiller = 2,
    }
}
