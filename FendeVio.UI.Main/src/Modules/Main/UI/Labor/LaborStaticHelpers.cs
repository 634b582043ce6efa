/*
 * Prices one elevation's labor at cost: each category's minutes become hours, are multiplied by
 * the job's matching hourly rate, and the sum is scaled by the elevation's quantity.
 */
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Core.Util;
using FendeVio.Models;
using JobLaborConfiguration = FendeVio.Models.LaborSettings;

namespace FendeVio.Modules.Main.UI.Labor;

public static class LaborStaticHelpers
{
    /// <summary>
    /// Entrance minutes are folded into the fabrication and install buckets before pricing.
    /// Example: 90 fab plus 30 entrance fab minutes at a fab rate of 50 is 2 hours, or 100, and
    /// quantity 3 gives 300.
    /// </summary>
    public static decimal LaborAtCostFigure(ElevationDataCache elevation, Job job)
    {
        ElevationLaborSummary laborSummary = elevation.LaborSummary;
        JobLaborConfiguration laborConfig = job.LaborConfiguration;

        double fabricationMinutes = laborSummary.FabMinutes + laborSummary.EntranceFabMinutes;
        double installMinutes = laborSummary.InstallMinutes + laborSummary.EntranceInstallMinutes;
        double glazingMinutes = laborSummary.GlazingMinutes;
        double miscMinutes = laborSummary.MiscMinutes;

        decimal fabFigure = ((decimal)fabricationMinutes / 60) * laborConfig.FabLaborRate;
        decimal installFigure = ((decimal)installMinutes / 60) * laborConfig.InstallLaborRate;
        decimal glazingFigure = ((decimal)glazingMinutes / 60) * laborConfig.GlazingLaborRate;
        decimal miscFigure = ((decimal)miscMinutes / 60) * laborConfig.MiscLaborRate;

        decimal r = fabFigure + installFigure + glazingFigure + miscFigure;
        return r * elevation.Model.Quantity;
    }
}
