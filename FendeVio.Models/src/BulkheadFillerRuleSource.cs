/*
 * Where bulkhead filler rules come from, each option labelled by its Description attribute.
 */
using System.ComponentModel;

namespace FendeVio.Models;

public enum BulkheadFillerRuleSource
{
    [Description("Use Door Frame (Legacy) Setting")]
    DoorFrame,
    
    [Description("Continue Side Lite Filler")]
    ContinueSideLiteFiller,
    
    [Description("Use Flat Filler Along Walls")]
    FlatFiller,
    
    [Description("Use Framing System Setting")]
    FramingSystem,
}
