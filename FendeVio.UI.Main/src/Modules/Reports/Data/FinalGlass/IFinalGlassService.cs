/*
 * Final glass data from a job cache: list items, to-order items in a chosen location format, and
 * total glass cost.
 */
using System.Collections.Generic;
using FendeVio.Core.Processing;

namespace FendeVio.Modules.Reports.Data.FinalGlass;

public interface IFinalGlassService
{
	IEnumerable<FinalGlassReportListItem> GetFinalGlassListItems(JobDataCache job);

	IEnumerable<FinalGlassReportListItem> GetFinalGlassToOrderItems(
		JobDataCache job,
		GlassLocationFormat locationFormat);

	decimal GetGlassCost(JobDataCache job);
}
