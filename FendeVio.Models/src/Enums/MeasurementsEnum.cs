using System;
using System.ComponentModel.DataAnnotations;

namespace FendeVio.Models.Enums;

/// <summary>
/// Specifies the types of measurment used to convert units of lenght.
/// </summary>
[Obsolete("Use Vendor.IsMetric")]
public enum MeasurementsEnum
{
    /// <summary>
    /// Uses inches
    /// </summary>
    [Display(Name = "\"")]
    Inch,
    /// <summary>
    /// Uses milimeters
    /// </summary>
    [Display(Name = "mm")]
    Milimeter
}
