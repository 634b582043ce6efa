/*
 * Contract for sending a bug report; the second overload lets the caller cancel the submit.
 */
using System.Threading;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public interface IBugReportService
{
    Task SubmitAsync(BugReport bugReport);

    Task SubmitAsync(BugReport bugReport, CancellationToken cancellationToken);
}
