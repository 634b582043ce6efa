/*
 * Report pre-checks: a job-errors prompt result and an optional company contact.
 */
using FendeVio.Models;

namespace FendeVio.Modules.Main.Services;

public interface IReportReadinessService
{
	bool JobHasErrorsPrompt();

	Task<Contact?> EnsureMyCompanyContactAsync();
}
