/*
 * Declares per-elevation cost figures (cuts, generated miscellaneous parts and their total),
 * computed from an elevation cache and its job cache and, for parts, the vendor finishes.
 */
using System.Collections.Generic;
using FendeVio.Core.Processing;
using FendeVio.Core.Util;
using FendeVio.Models;

namespace FendeVio.Modules.Reports.Data.PartsPerElevation;

/// <summary>Cost of an elevation's cuts and generated miscellaneous parts.</summary>
public interface IElevationPartsService
{
    decimal GetTotalPartsCostForAElevation(ElevationDataCache elevation, JobDataCache job, List<Finish> vendorFinishes);
    decimal GetTotalCostOfGeneratedMiscPartsForElevation(ElevationDataCache elevation, JobDataCache job, List<Finish> vendorFinishes);
    decimal GetTotalCostOfCutsForElevation(ElevationDataCache elevation, JobDataCache job);
    /// <summary>
    /// Returns the generated miscellaneous part items themselves, using a part lookup keyed by part
    /// number that the caller supplies.
    /// </summary>
    List<ExpandedMiscPartListItem> GetGeneratedMiscPartsFromAElevation(ElevationDataCache elevation, JobDataCache job,
        Dictionary<string, Part> partsByPartNumber, List<Finish> vendorFinishes);
}
